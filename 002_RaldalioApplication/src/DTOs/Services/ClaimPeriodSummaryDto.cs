using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// Remaining amounts per bucket, as of a given date. The figures are the
/// <see cref="FundingPots"/> arithmetic, which is the same wherever they are asked
/// for: in the register's query and in the claim this summary belongs to.
/// </summary>
public class FundingPotsDto
{
    /// <summary>
    /// The year's grant and admin share these pots are worked from.
    /// </summary>
    public decimal AnnualAllocation { get; set; }
    /// <summary>
    /// A fraction, per the Spendable formula: 0.10 gives Spendable 9,000 out of a 10,000
    /// allocation.
    /// </summary>
    public decimal AdminPercentage { get; set; }

    /// <summary>
    /// AnnualAllocation * (1 - AdminPercentage), called spendable rather than
    /// spent: what the worker actually sees out of an annual grant that has
    /// already had admin cut out of it.
    /// </summary>
    public decimal Spendable { get; set; }

    /// <summary>
    /// Non-admin claims charged this year through the end of this window, not
    /// the charges going back to April: the slider view can read only as far
    /// as the window it's looking at, and that's the part its buckets say.
    /// </summary>
    public decimal SupportSpent { get; set; }

    /// <summary>
    /// Spendable - SupportSpent. Negative means a support claim was raised with
    /// not the full amount requested available: an admin override somewhere
    /// upstream let it through, a manual funding edit happened, or period
    /// detection didn't match what was actually happening.
    /// </summary>
    public decimal SupportLeft { get; set; }

    /// <summary>
    /// The part of a negative start-of-year balance not recovered by the end
    /// of this window. A new grant can make up for support overspend the day
    /// after the rollover, but Spendable and SupportSpent can't show that, so
    /// this is added back into the total shown rather than hidden.
    /// </summary>
    public decimal SupportCarriedOnBelowZero { get; set; }

    /// <summary>
    /// Kept as its own separately funded bucket rather than deducted from
    /// Spendable: the design records no basis for capping it against the support
    /// bucket, and it is funded from its own 10% rather than out of the 90%.
    /// </summary>
    public decimal AdminSetAside { get; set; }

    /// <summary>
    /// Admin-service claims charged this year through the end of this window.
    /// </summary>
    public decimal AdminSpent { get; set; }

    /// <summary>
    /// AdminSetAside - AdminSpent. Goes negative for exactly the same reasons
    /// SupportLeft does, and GST-inclusive accounting can make it negative on
    /// its own: a 15% admin charge counts with its 15% GST while the provider
    /// was quoted 10%, and the spendable view can't see the gap.
    /// </summary>
    public decimal AdminLeft { get; set; }

    /// <summary>
    /// When the support bucket is overspent (SupportLeft and
    /// SupportCarriedOnBelowZero) or the admin bucket is overspent (AdminLeft)
    /// by more than a dollar, and anything else that used to read as "Out of
    /// funds" just because the support bucket was. SupportLeft is negative while
    /// a grant can still make it up, so MoneyFormat.OverspentAmount can't stand
    /// in for this here: it reads zero for anything that isn't negative, and
    /// would stamp "Overspent by $0.00" onto a bucket that's just drawn down
    /// short rather than way over.
    /// </summary>
    public bool IsOverspent => SupportLeft + SupportCarriedOnBelowZero < -1m || AdminLeft < -1m;
}

/// <summary>
/// Everything the claim page needs about one claim period in a single shot, so
/// the client isn't fetching claims and summing their drawdowns separately and
/// (the two can disagree) then comparing against Remaining left separately and
/// (those three sources can disagree about what's left).
/// </summary>
public class ClaimPeriodSummaryDto
{
    /// <summary>
    /// The period document these figures belong to, and its dates.
    /// </summary>
    public int ServiceDocumentId { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// True for the period that contains today.
    /// </summary>
    public bool IsCurrent { get; set; }
    /// <summary>
    /// Starts as an empty object rather than null, so clients can read Pots without checking.
    /// </summary>
    public FundingPotsDto Pots { get; set; } = new();
    /// <summary>
    /// How many claims fall in this period.
    /// </summary>
    public int ClaimCount { get; set; }
}
