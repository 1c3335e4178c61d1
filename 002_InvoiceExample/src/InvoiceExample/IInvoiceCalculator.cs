namespace InvoiceExample;

/// <summary>
/// Contrato para calcular una factura a partir de su precio base, cantidad y tasas.
/// </summary>
public interface IInvoiceCalculator
{
    /// <summary>
    /// Calcula una factura aplicando descuento e impuesto sobre el subtotal.
    /// </summary>
    /// <param name="unitPrice">Precio por unidad (no puede ser negativo).</param>
    /// <param name="quantity">Número de unidades (mínimo 1).</param>
    /// <param name="discountRate">Tasa de descuento entre 0 y 1 (por ejemplo, 0.10 para 10%).</param>
    /// <param name="taxRate">Tasa de impuesto entre 0 y 1.</param>
    /// <returns>Estructura <see cref="Invoice"/> resultante.</returns>
    Invoice Calculate(decimal unitPrice, int quantity, decimal discountRate, decimal taxRate);
}
