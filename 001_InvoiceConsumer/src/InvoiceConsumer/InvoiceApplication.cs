/*
 * Runs five fixed invoice cases through the calculator interface, checking each total and the JSON
 * form of the first invoice, then checks the event and call counts and that a zero quantity is
 * rejected. Each passing check increments a shared counter, and any failing check throws and ends
 * the run before output. It finishes by printing one JSON object with the counts and all invoices.
 */
using InvoiceExample;

namespace InvoiceApplicationExample;

/// <summary>
/// Consumer assembly for the .NET 8 invoice library.
/// </summary>
public static class InvoiceApplication
{
    private static int _checks;

    /// <summary>
    /// Gets the number of successful invoice calculations performed by Main.
    /// </summary>
    /// <returns>A positive invoice count.</returns>
    public static int ExpectedInvoiceCount() => 5;

    /// <summary>
    /// Runs deterministic consumer checks and prints one JSON payload to stdout.
    /// </summary>
    /// <param name="args">Command-line arguments are intentionally ignored.</param>
    public static void Main(string[] args)
    {
        InvoiceCalculator mutable = new InvoiceCalculator();
        // Calculations go through the interface, while the concrete instance is kept for its
        // Calculated event and CalculationCount.
        IInvoiceCalculator interfaceReference = mutable;
        int events = 0;
        mutable.Calculated += _ => events++;
        var results = new System.Collections.Generic.List<Invoice>();
        // Resets the counter so a repeated Main call starts from zero.
        _checks = 0;

        (decimal unitPrice, int quantity, decimal discountRate, decimal taxRate, decimal total)[] cases =
        {
            (19.95m, 3, 0.10m, 0.13m, 60.86m),
            (10m, 1, 0m, 0m, 10m),
            (0m, 1, 0m, 0.13m, 0m),
            (2.345m, 1, 0m, 0m, 2.35m),
            (100m, 2, 1m, 0.13m, 0m),
        };

        foreach (var test in cases)
        {
            Invoice invoice = interfaceReference.Calculate(
                test.unitPrice, test.quantity, test.discountRate, test.taxRate);
            Check(invoice.Total == test.total, "Known invoice total");
            results.Add(invoice);
        }

        string json = System.Text.Json.JsonSerializer.Serialize(results[0]);
        // First case: 19.95 × 3 gives 59.85, less a 5.99 discount gives 53.86, and 13% of that
        // gives 7.00 tax, for a total of 60.86.
        Check(json.Contains("\"subtotal\":59.85") && json.Contains("\"discount\":5.99")
            && json.Contains("\"tax\":7.00") && json.Contains("\"total\":60.86"), "Explicit JSON field names and values");
        Check(System.Text.Json.JsonSerializer.Deserialize<Invoice>(json)!.Total == 60.86m, "JSON round trip");
        // There are five cases, so this passes only if each calculation raised Calculated once.
        Check(events == ExpectedInvoiceCount(), "Event dispatch");
        Check(mutable.CalculationCount == ExpectedInvoiceCount(), "Mutable state");

        try
        {
            interfaceReference.Calculate(1m, 0, 0m, 0m);
            // Reached only when no exception was thrown; the catch below does not handle a plain
            // Exception, so this ends Main.
            throw new System.Exception("Expected quantity validation");
        }
        catch (System.ArgumentOutOfRangeException ex)
        {
            Check(ex.ParamName == "quantity", "Exception type and parameter");
        }

        System.Console.WriteLine(System.Text.Json.JsonSerializer.Serialize(
            new { checks = _checks, events, mutableCount = mutable.CalculationCount, invoices = results }));
    }

    private static void Check(bool condition, string description)
    {
        if (!condition)
        {
            // The description becomes the exception message, which shows which check failed.
            throw new System.InvalidOperationException(description);
        }
        _checks++;
    }
}
