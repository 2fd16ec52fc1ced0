using Raldalio.Core.Funding;

namespace Raldalio.Client.Funding;

/// <summary>
/// The claim form's figures, worked from the amount as invoiced.
/// </summary>
public static class FundingCalc
{
    /// <summary>
    /// What comes off funding for an invoiced amount: without its GST where the figure is taken to
    /// include it (<paramref name="guessExcludesGst"/>), and as it stands for a claim that keeps its
    /// GST unsplit.
    /// </summary>
    public static decimal Shown(decimal invoiced, bool guessExcludesGst, bool gstUnsplit) =>
        ClaimRules.ExcludingGst(invoiced, guessExcludesGst && !gstUnsplit);

    /// <summary>The GST inside an invoiced amount (<see cref="ClaimRules.Gst"/>).</summary>
    public static decimal GstPortionOf(decimal invoiced) => ClaimRules.Gst(invoiced, true);

    /// <summary>
    /// Whether an invoice number carries one of the organisation's administration-invoice hints,
    /// compared without regard to case; a blank hint names nothing.
    /// </summary>
    public static bool NamesAnAdministrationInvoice(string reference, IEnumerable<string> hints) =>
        hints?.Any(h => !string.IsNullOrWhiteSpace(h)
            && reference.Contains(h.Trim(), StringComparison.OrdinalIgnoreCase)) == true;
}
