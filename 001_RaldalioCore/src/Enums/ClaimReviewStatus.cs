namespace Raldalio.Core.Enums;

/// <summary>Where a claim stands in review; None is not in review.</summary>
public enum ClaimReviewStatus
{
    None,
    PendingReview,
    AwaitingFinance,
    Returned,
    Approved,
    Reviewed,
    Investigation,
    OnHold,
    Passed = Approved,
    Failed = 8,
    InProgress = 9,
    FinanceReview = AwaitingFinance,
    NeedsReview = PendingReview,
    ManualReview = PendingReview,
    NotInReview = None,
    Confirmed = Approved,
    Pending = PendingReview,
    PendingPay = AwaitingFinance,
    Cleared = Approved,
}
