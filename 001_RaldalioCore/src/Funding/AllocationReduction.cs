/*
 * Checks whether a service authorisation's claims still fit once its allocation is cut and its end
 * moved. Check sums every claim into funding pots at the new allocation. If those are not
 * overspent the answer is Fits; otherwise it sums again with only the claims dated on or before
 * the new end. Where those fit and some claims lie after the end, the answer is FitsIfMoved, else
 * Refused, with refusal words naming the pots and the late claims.
 */
using Raldalio.Core.Entities.Tenant.Services;

namespace Raldalio.Core.Funding;

/// <summary>
/// A claim as a reduced allocation counts it: dated by its start, or by its Date where the start is unset.
/// </summary>
public readonly record struct ReductionClaim(int Id, DateTime ServiceStart, decimal BudgetAmount,
                                             bool AdministrationFee, string Reference)
{
    public static ReductionClaim From(ServiceClaim claim)
    {
        // A year of 1900 or earlier stands for an unset start, such as the default year 1, so the
        // claim's Date is used instead; either way only the day is kept.
        return new ReductionClaim(claim.Id, claim.ClaimStartDate.Year > 1900
                                      ? claim.ClaimStartDate.Date
                                      : claim.Date.Date,
                                  claim.BudgetAmount, claim.AdministrationFee, claim.Reference);
    }
}

public enum ReductionOutcome
{
    /// <summary>The claims it holds fit once reduced.</summary>
    Fits,
    /// <summary>
    /// They only fit without the claims dated after the new end.
    /// </summary>
    FitsIfMoved,
    /// <summary>More than a dated move puts in order.</summary>
    Refused,
    /// <summary>
    /// Accepted shares Fits's value, so an outcome of Fits also equals Accepted.
    /// </summary>
    Accepted = Fits,
}

public sealed record AllocationReductionResult(ReductionOutcome Outcome, FundingPots Pots,
                                               IReadOnlyList<ReductionClaim> AfterEnd, string Refusal);

public static class AllocationReduction
{
    public static AllocationReductionResult Check(decimal newAllocation, decimal adminPercentage,
                                                  DateTime newEnd, IReadOnlyList<ReductionClaim> claims)
    {
        var pots = PotsAt(newAllocation, adminPercentage, claims);
        // Worked out before the overspent test so the late claims come back even when the answer
        // is Fits; a claim on the new end day itself counts as kept.
        var after = claims.Where(c => c.ServiceStart > newEnd.Date).OrderBy(c => c.ServiceStart).ToList();
        if (!pots.IsOverspent)
        {
            return new AllocationReductionResult(ReductionOutcome.Fits, pots, after, null);
        }

        var kept = PotsAt(newAllocation, adminPercentage, claims.Where(c => c.ServiceStart <= newEnd.Date).ToList());
        // FitsIfMoved needs at least one claim after the end; when nothing lies after it, moving
        // cannot help and the answer is Refused.
        var outcome = after.Count > 0 && !kept.IsOverspent ? ReductionOutcome.FitsIfMoved : ReductionOutcome.Refused;
        return new AllocationReductionResult(outcome, pots, after, Refusal(outcome, newAllocation, newEnd, pots, after));
    }

    private static FundingPots PotsAt(decimal allocation, decimal pct, IReadOnlyList<ReductionClaim> claims)
    {
        // Rounded to cents, midpoints away from zero: 1234.50 at 7.5% gives 92.5875, set aside as
        // 92.59.
        var set = Math.Round(allocation * pct / 100m, 2, MidpointRounding.AwayFromZero);
        return new FundingPots
        {
            AnnualAllocation = allocation, AdminPercentage = pct, AdminSetAside = set,
            Spendable = allocation - set,
            SupportSpent = Math.Round(claims.Where(c => !c.AdministrationFee).Sum(c => c.BudgetAmount), 2, MidpointRounding.AwayFromZero),
            AdminSpent = Math.Round(claims.Where(c => c.AdministrationFee).Sum(c => c.BudgetAmount), 2, MidpointRounding.AwayFromZero),
        };
    }

    private static string Refusal(ReductionOutcome outcome, decimal allocation, DateTime newEnd, FundingPots pots,
                                  IReadOnlyList<ReductionClaim> after)
    {
        var lines = new List<string> { "Reduced to " + Money(allocation) + ", this service authorisation's claims no longer fit." };
        // Only a pot more than a dollar below zero gets its own sentence, so a few cents over is
        // not spelled out.
        if (pots.SupportLeft < -1m)
        {
            lines.Add($"Support claimed is {Money(pots.SupportSpent)} against {Money(pots.Spendable)} to spend.");
        }

        if (pots.AdminLeft < -1m)
        {
            lines.Add($"Administration drawn is {Money(pots.AdminSpent)} against {Money(pots.AdminSetAside)} set aside.");
        }

        lines.Add(outcome == ReductionOutcome.FitsIfMoved
                      ? $"It would fit without the {Count(after.Count)} dated after {Long(newEnd)} ({Claims(after)}), " +
                        "which belong on the service authorisation that follows. Move or remove them first, or refer it to an administrator."
                      : "Remove claims from it first, or refer it to an administrator.");
        return string.Join(" ", lines);
    }

    private static string Count(int n)
    {
        // For one claim this gives "the claim dated after …" rather than "the 1 claims".
        return n == 1 ? "claim" : $"{n} claims";
    }

    private static string Claims(IReadOnlyList<ReductionClaim> claims)
    {
        // At most five claims are named, each by its trimmed reference or else "#" and its id,
        // then its day and amount.
        var listed = claims.Take(5).Select(c => $"{(string.IsNullOrWhiteSpace(c.Reference) ? $"#{c.Id}" : c.Reference.Trim())} {Long(c.ServiceStart)} {Money(c.BudgetAmount)}").ToList();
        if (claims.Count > 5)
        {
            listed.Add($"and {claims.Count - 5} more");
        }

        return string.Join(", ", listed);
    }

    private static string Money(decimal dollars)
    {
        // Whole dollars drop the cents: 1200 reads "$1,200", 1200.5 reads "$1,200.50".
        return dollars.ToString(dollars == decimal.Truncate(dollars) ? "$#,##0" : "$#,##0.00", System.Globalization.CultureInfo.InvariantCulture);
    }

    private static string Long(DateTime date)
    {
        return date.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
    }
}
