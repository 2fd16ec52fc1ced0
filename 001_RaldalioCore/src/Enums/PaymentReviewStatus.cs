namespace Raldalio.Core.Enums;

public enum PaymentReviewStatus
{
    /// <summary>
    /// PendingReview is zero, so a new payment starts there; the numbers do not follow workflow
    /// order.
    /// </summary>
    PendingReview = 0,
    AwaitingFinance = 1,
    Returned = 2,
    Approved = 3,
    Reverification = 4,
    Pending = PendingReview,
    OnHold = 5,
    Correct = 6,
    NotApplicable = 7,
    Written = 8,
    AccountChanged = 9,
    Questioned = 10,
    Confirmed = Approved,
    FinanceReview = AwaitingFinance,
    NotRequired = NotApplicable,
    PaymentReverificationRequest = Reverification,
}
