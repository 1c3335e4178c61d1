using System;

namespace InvoiceExample;

/// <summary>
/// Calcula facturas tomando precio unitario, cantidad, tasa de descuento y tasa de impuesto.
/// Las tasas se expresan como decimales entre 0 y 1 (p. ej., 0.10 = 10%).
/// </summary>
public sealed class InvoiceCalculator : IInvoiceCalculator
{
    private int _calculationCount;

    /// <summary>
    /// Número de facturas calculadas por esta instancia (solo lectura).
    /// </summary>
    public int CalculationCount => _calculationCount;

    /// <summary>
    /// Evento que se dispara cada vez que se calcula una factura.
    /// </summary>
    public event Action<Invoice>? Calculated;

    /// <summary>
    /// Calcula el <see cref="Invoice"/> aplicando subtotal, descuento e impuesto.
    /// Los importes se redondean al céntimo (AwayFromZero).
    /// </summary>
    /// <param name="unitPrice">Precio por unidad (no puede ser negativo).</param>
    /// <param name="quantity">Unidades (mínimo 1).</param>
    /// <param name="discountRate">Tasa de descuento entre 0 y 1.</param>
    /// <param name="taxRate">Tasa de impuesto entre 0 y 1.</param>
    /// <returns>Instancia con los importes calculados.</returns>
    public Invoice Calculate(decimal unitPrice, int quantity, decimal discountRate, decimal taxRate)
    {
        if (unitPrice < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(unitPrice));
        }

        if (quantity < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(quantity));
        }

        if (discountRate < 0m || discountRate > 1m)
        {
            throw new ArgumentOutOfRangeException(nameof(discountRate));
        }

        if (taxRate < 0m || taxRate > 1m)
        {
            throw new ArgumentOutOfRangeException(nameof(taxRate));
        }

        // Each amount is rounded before the next step uses it. For example, 19.99 × 3 = 59.97; a
        // 10% discount of 5.997 becomes 6.00; 21% tax on 53.97 is 11.3337, which becomes 11.33;
        // the total is 65.30. Decimal overflow throws OverflowException.
        decimal subtotal = RoundMoney(unitPrice * quantity);
        decimal discount = RoundMoney(subtotal * discountRate);
        decimal tax = RoundMoney((subtotal - discount) * taxRate);
        // A sum of two-decimal amounts, so it needs no further rounding.
        decimal total = subtotal - discount + tax;

        var invoice = new Invoice
        {
            Subtotal = subtotal,
            Discount = discount,
            Tax = tax,
            Total = total,
        };

        // Reached only after validation, so rejected input is never counted and never raises the
        // event. If a handler throws, the exception reaches the caller after the count has already
        // been incremented.
        _calculationCount++;
        Calculated?.Invoke(invoice);

        return invoice;
    }

    /// <summary>
    /// AwayFromZero rounds 0.005 to 0.01, where the default banker's rounding gives 0.00.
    /// </summary>
    private static decimal RoundMoney(decimal value) =>
        decimal.Round(value, 2, MidpointRounding.AwayFromZero);
}
