using System.Globalization;

namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// The EGL weekly invoice sheet's fixed layout, as data: the provider block,
/// the funder's bill-to block and the GST rate.
/// </summary>
public static class EglInvoiceSheet
{
    public static readonly IReadOnlyList<string> From =
    [
        "Harbourview Support Services Ltd", "1 Example Street, Springfield", "Springfield 0000",
        "Ph: 00-000 0000", "Email: accounts@provider.example", "GST No: 000-000-000",
    ];

    public static readonly IReadOnlyList<string> BillTo =
    [
        "Enabling Good Lives - Waikato", "14 Parkinson Lane", "Te Rapa", "Hamilton 3200",
    ];

    public const decimal GstRate = 0.15m;

    /// <summary>(subtotal, GST, total) for a list of line amounts — sums already
    /// rounded to cents by <see cref="EglInvoiceCalculator"/>, so summing then
    /// rounding again is exact.</summary>
    public static (decimal Subtotal, decimal Gst, decimal Total) Totals(IEnumerable<decimal> amounts)
    {
        // Rounding the subtotal first keeps GST worked from the printed subtotal, not from
        // unrounded parts.
        var subtotal = Math.Round(amounts.Sum(), 2);
        // Math.Round uses banker's rounding by default, so a half cent goes to the even cent; e.g.
        // 100.10 gives GST 15.015, which rounds to 15.02.
        var gst = Math.Round(subtotal * GstRate, 2);
        // Total is subtotal plus the rounded GST, so the three printed figures always add up
        // exactly.
        return (subtotal, gst, subtotal + gst);
    }

    /// <summary>"client - EGL - invoice-number.pdf".</summary>
    public static string FileName(string clientName, string invoiceNumber) => $"{clientName} - EGL - {invoiceNumber}.pdf";

    public static string Period(DateTime start, DateTime end) =>
        $"{start.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)} - {end.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture)}";

    /// <summary>
    /// Invariant culture with a literal "$", so the output does not change with the server's
    /// locale; e.g. 12.5 gives "$12.50".
    /// </summary>
    public static string Money(decimal amount) => amount.ToString("$0.00", CultureInfo.InvariantCulture);
    /// <summary>
    /// Unpadded day but padded month; e.g. 5 March 2024 gives "5/03/2024".
    /// </summary>
    public static string Date(DateTime date) => date.ToString("d/MM/yyyy", CultureInfo.InvariantCulture);
}
