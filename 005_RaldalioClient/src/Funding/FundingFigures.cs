using Raldalio.Application.DTOs.Funding;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Funding;

/// <summary>
/// Work out the summary line's figures straight off the rows the register shows, because the line
/// describes what the table shows: a filter applied recomputes every figure over what is on screen.
/// </summary>
public static class FundingFigures
{
    /// <summary>
    /// The claims' totals by status, excluding GST, over the rows on screen.
    /// </summary>
    public static IReadOnlyList<FundingFigure> Claims(IEnumerable<FundingClaimRowDto> shown)
    {
        // Each total is excluding GST, so none of these sums can be checked against the GST
        // report's amounts, which include GST.
        decimal paid = 0, pending = 0, future = 0, notInvoiced = 0;

        // A cancelled claim counts nowhere. One on hold is neither paid, future nor pending,
        // but still counts as not invoiced.
        foreach (var c in shown)
        {
            if (c.Status == ServiceClaimStatus.Cancelled) continue;

            decimal a = c.AmountExcludingGst;
            // Paid, then Future, then the rest: a claim lands in at most one of these three, and
            // Hold falls through to nothing.
            if (c.Status == ServiceClaimStatus.Paid) paid += a;
            else if (c.Status == ServiceClaimStatus.Future) future += a;
            else if (c.Status != ServiceClaimStatus.Hold) pending += a;

            // Not invoiced is counted apart from the status chain, so a held or paid claim that
            // was never invoiced still adds here.
            if (c.InvoiceStatus == ClaimInvoiceStatus.NotInvoiced) notInvoiced += a;
        }

        return [
            Money("Paid", paid), Money("Pending", pending, "warn"), Money("Future", future),
            Money("Not invoiced", notInvoiced, "warn"),
        ];
    }

    /// <summary>
    /// Across the authorisations on screen: what is left, and the net variance of those not ended.
    /// A terminated funding shows the remaining alone.
    /// </summary>
    public static IReadOnlyList<FundingFigure> Overview(IEnumerable<FundingAuthorisationRowDto> shown, bool terminated = false)
    {
        // notOwed sums every row's carried-on credit, so a terminated funding can still read as
        // not owed once that credit covers the remaining.
        decimal remaining = 0, variance = 0, notOwed = 0;
        foreach (var a in shown)
        {
            remaining += a.Remaining;
            notOwed += a.CarriedOnBelowZero;
            // An ended authorisation's variance is left out, but its remaining still counts in the
            // total above.
            if (!a.Ended) variance += a.Variance;
        }

        // Both branches build Remaining the same way; only the Net variance figure is dropped when
        // terminated.
        return terminated
            ? [Money("Remaining", remaining, FundingText.Owed(remaining, notOwed) ? "bad" : null)]
            :
            [
                Money("Remaining", remaining, FundingText.Owed(remaining, notOwed) ? "bad" : null),
                new("Net variance", FundingText.Variance(variance, false),
                    variance > 0 ? "bad" : variance < 0 ? "good" : "muted"),
            ];
    }

    /// <summary>
    /// A zero amount is always muted, overriding any tone the caller asked for, so an empty Pending
    /// never shows as a warning.
    /// </summary>
    private static FundingFigure Money(string label, decimal amount, string? tone = null) =>
        new(label, FundingText.Money(amount), amount == 0 ? "muted" : tone);
}
