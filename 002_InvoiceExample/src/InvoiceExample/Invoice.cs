using System;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace InvoiceExample;

/// <summary>
/// Estructura inmutable que representa el resultado de calcular una factura.
/// Al ser <c>readonly record struct</c>, las igualdades se comparan por valor.
/// </summary>
public readonly record struct Invoice
{
    [JsonPropertyName("subtotal")]
    public decimal Subtotal { get; init; }
    [JsonPropertyName("discount")]
    public decimal Discount { get; init; }
    [JsonPropertyName("tax")]
    public decimal Tax { get; init; }
    [JsonPropertyName("total")]
    public decimal Total { get; init; }

    /// <summary>
    /// Serializa la instancia a JSON. El método es <c>static</c> y opera sobre la
    /// instancia recibida como parámetro.
    /// </summary>
    /// <param name="invoice">Instancia a serializar.</param>
    /// <param name="indented">Indica si el JSON debe escribirse con sangría.</param>
    /// <returns>Cadena JSON que representa a la factura.</returns>
    public static string SerializeToJson(Invoice invoice, bool indented = false)
    {
        using var stream = new MemoryStream();
        using var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = indented });

        writer.WriteStartObject();
        // Keys come from nameof, so they are "Subtotal", "Discount" and so on. The
        // JsonPropertyName attributes apply only to JsonSerializer, not to this writer. Amounts
        // are written as JSON strings.
        writer.WriteString(nameof(Subtotal), FormatAmount(invoice.Subtotal));
        writer.WriteString(nameof(Discount), FormatAmount(invoice.Discount));
        writer.WriteString(nameof(Tax), FormatAmount(invoice.Tax));
        writer.WriteString(nameof(Total), FormatAmount(invoice.Total));
        writer.WriteEndObject();
        // The writer buffers its output, so without Flush the stream can be empty or partial when
        // read below.
        writer.Flush();

        return System.Text.Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>
    /// Método auxiliar que formatea un decimal para JSON usando un búfer
    /// de longitud fija asignado en el stack.
    /// </summary>
    private static string FormatAmount(decimal value)
    {
        // Longitud máxima posible para un decimal:
        // signo + 29 dígitos + punto decimal = 31 caracteres.
        const int MaxLength = 31;

        Span<char> buffer = stackalloc char[MaxLength];

        // "G" keeps a decimal's scale, so 12.50 stays "12.50". InvariantCulture always uses '.' as
        // the separator.
        if (value.TryFormat(buffer, out int charsWritten, "G", CultureInfo.InvariantCulture))
        {
            return new string(buffer.Slice(0, charsWritten));
        }

        // Reached only when TryFormat finds the buffer too small; this gives the same invariant
        // text but allocates.
        return value.ToString(CultureInfo.InvariantCulture);
    }
}
