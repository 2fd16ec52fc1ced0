using System.Globalization;

namespace Raldalio.Core.Funding;

/// <summary>
/// The checks an enterer asserts against a claim they drafted.
/// </summary>
/// <remarks>
/// This is the one list both the form and the review screen show, in the same order, so a check
/// reads the same to the person who asserted it and to the person deciding whether it holds.
/// </remarks>
public static class ClaimReviewChecks
{
    /// <summary>
    /// These keys name each check wherever an assertion is stored, so changing a value orphans
    /// checks already asserted under it.
    /// </summary>
    public const string InvoiceNamesClient = "CLAIM_INVOICE_NAMES_CLIENT";
    public const string AmountMatchesInvoice = "CLAIM_AMOUNT_MATCHES";
    public const string FieldsFilled = "CLAIM_FIELDS_FILLED";
    public const string PurchaseFits = "CLAIM_PURCHASE_FITS";
    public const string ProofAttached = "CLAIM_PROOF_ATTACHED";

    public static IReadOnlyList<ReviewCheck> For(
        string? invoiceNumber, decimal invoiced, string purpose, string serviceCode,
        bool clientPaidFirst)
    {
        // An empty or whitespace invoice number is shown as missing and the check takes no
        // document kind, since there is no invoice to open.
        var invoice = string.IsNullOrWhiteSpace(invoiceNumber)
            ? "No invoice number on the claim"
            : $"Invoice {invoiceNumber}";
        // The amount is formatted for New Zealand whatever the server's culture, so 1234.5 shows
        // as $1,234.50.
        var amount = invoiced.ToString("C2", CultureInfo.GetCultureInfo("en-NZ")) + " including GST";

        var checks = new List<ReviewCheck>
        {
            new(InvoiceNamesClient,
                "The invoice names this client and this service period", invoice,
                string.IsNullOrWhiteSpace(invoiceNumber) ? null : "Invoice"),
            new(AmountMatchesInvoice,
                "The amount claimed matches the invoice", amount),
            new(FieldsFilled,
                "Every field this claim needs is filled", "Purpose, period, service authorisation"),
            new(PurchaseFits,
                "The purchase fits the funding's guidelines", $"{purpose} on {serviceCode}"),
        };
        // Proof of payment is only asked for when the client paid first; otherwise there are four
        // checks and the gate counts four.
        if (clientPaidFirst)
            checks.Add(new(ProofAttached, "Proof of payment is attached",
                "The client paid first — receipt or statement line", "Receipt"));
        return checks;
    }

    /// <summary>What is still owed, in the words the screen shows. </summary>
    public static string GateLine(int asserted, int total) =>
        asserted < total
            ? $"{total - asserted} check{(total - asserted == 1 ? "" : "s")} to go before it can be cleared"
            : "Cleared, it is yours to confirm — and it drops off Funding › Review.";
}
