/*
 * Payment review states; the distinct values are zero to five, seven and eight, with six unused,
 * and every other name reuses one of them.
 */
namespace Raldalio.Core.Enums;

public enum PaymentReviewStatus
{
    PendingReview = 0,
    AwaitingFinance = 1,
    Returned = 2,
    Approved = 3,
    Reverification = 4,
    Pending = PendingReview,
    OnHold = 5,
    Correct = Approved,
    NotApplicable = 7,
    Written = 8,
    AccountChanged = Reverification,
    Questioned = AwaitingFinance,
    Confirmed = Approved,
    FinanceReview = AwaitingFinance,
    NotRequired = NotApplicable,
    PaymentReverificationRequest = Reverification,
    AwaitingRecheck = Reverification,
    /// <summary>
    /// AccountReview points at AccountChanged, which is itself Reverification, so its value is
    /// four.
    /// </summary>
    AccountReview = AccountChanged,
    AwaitingReview = PendingReview,
    PendingFinance = AwaitingFinance,
    Rejected = Returned,
    AwaitingGst = AwaitingFinance,
}
