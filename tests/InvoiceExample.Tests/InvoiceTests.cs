/*
 * Tests the invoice calculator, two ways of serializing an Invoice, and the console output of the
 * consumer program. Each test builds its own calculator, so its counts start at zero. The shared
 * Known invoice is both the expected result of one calculation and the input to the JSON tests.
 */
using System;
using System.IO;
using System.Text.Json;
using InvoiceApplicationExample;
using InvoiceExample;
using Xunit;

namespace InvoiceExample.Tests;

/// <summary>
/// Tests of the invoice library and of the consumer program that runs it.
/// </summary>
public class InvoiceTests
{
    /// <summary>
    /// Worked numbers: 3 × 19.95 = 59.85; a 10% discount of 5.985 rounds to 5.99; 59.85 − 5.99 +
    /// 7.00 tax = 60.86.
    /// </summary>
    private static readonly Invoice Known = new Invoice { Subtotal = 59.85m, Discount = 5.99m, Tax = 7.00m, Total = 60.86m };

    [Fact]
    public void CalculateThroughInterfaceRaisesEventAndCounts()
    {
        var calculator = new InvoiceCalculator();
        IInvoiceCalculator contract = calculator;
        int events = 0;
        // The handler is attached to the concrete class, but the calls go through the interface,
        // so both must reach the same instance.
        calculator.Calculated += _ => events++;

        Assert.Equal(Known, contract.Calculate(19.95m, 3, 0.10m, 0.13m));
        contract.Calculate(10m, 1, 0m, 0m);

        Assert.Equal(2, events);
        Assert.Equal(2, calculator.CalculationCount);
    }

    [Theory]
    [InlineData(-0.01, 1, 0, 0, "unitPrice")]
    [InlineData(1, 0, 0, 0, "quantity")]
    [InlineData(1, 1, -0.01, 0, "discountRate")]
    [InlineData(1, 1, 0, 1.01, "taxRate")]
    public void CalculateRejectsArgumentsOutOfRange(double unitPrice, int quantity, double discountRate, double taxRate, string name)
    {
        var calculator = new InvoiceCalculator();

        var ex = Assert.Throws<ArgumentOutOfRangeException>(() =>
            calculator.Calculate((decimal)unitPrice, quantity, (decimal)discountRate, (decimal)taxRate));

        Assert.Equal(name, ex.ParamName);
        // A rejected call leaves the counter at zero, so validation must run before counting.
        Assert.Equal(0, calculator.CalculationCount);
    }

    [Fact]
    public void CalculateRoundsMidpointAwayFromZero()
    {
        // 2.345 is a midpoint: rounding away from zero gives 2.35, where banker's rounding would
        // give 2.34.
        Assert.Equal(2.35m, new InvoiceCalculator().Calculate(2.345m, 1, 0m, 0m).Total);
    }

    [Fact]
    public void SystemTextJsonUsesExplicitNamesAndRoundTrips()
    {
        string json = JsonSerializer.Serialize(Known);

        // Names are lower-case, and amounts are numbers that keep their scale, as in 7.00.
        Assert.Equal("{\"subtotal\":59.85,\"discount\":5.99,\"tax\":7.00,\"total\":60.86}", json);
        Assert.Equal(Known, JsonSerializer.Deserialize<Invoice>(json));
    }

    [Fact]
    public void SerializeToJsonWritesInvariantStringsIndentedOnlyWhenAsked()
    {
        // SerializeToJson keeps the declared names and writes amounts as strings.
        Assert.Equal("{\"Subtotal\":\"59.85\",\"Discount\":\"5.99\",\"Tax\":\"7.00\",\"Total\":\"60.86\"}",
            Invoice.SerializeToJson(Known));
        Assert.Contains("\n  \"Total\": \"60.86\"", Invoice.SerializeToJson(Known, indented: true));
    }

    [Fact]
    public void ConsumerMainPrintsOnePayload()
    {
        var output = new StringWriter();
        TextWriter original = Console.Out;
        Console.SetOut(output);
        try
        {
            InvoiceApplication.Main(Array.Empty<string>());
        }
        finally
        {
            // Restoring in finally keeps later output on the real console even if Main throws.
            Console.SetOut(original);
        }

        string line = output.ToString().TrimEnd();
        // After the trailing newline is trimmed, any line break left would mean the payload spans
        // several lines.
        Assert.DoesNotContain('\n', line);
        using JsonDocument payload = JsonDocument.Parse(line);
        Assert.Equal(10, payload.RootElement.GetProperty("checks").GetInt32());
        Assert.Equal(5, payload.RootElement.GetProperty("events").GetInt32());
        Assert.Equal(5, payload.RootElement.GetProperty("mutableCount").GetInt32());
        Assert.Equal(5, payload.RootElement.GetProperty("invoices").GetArrayLength());
    }
}
