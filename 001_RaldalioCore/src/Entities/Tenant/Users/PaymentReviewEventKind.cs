namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>What happened to a payment information record in review.</summary>
public enum PaymentReviewEventKind
{
    Submitted,
    Approved,
    Returned,
    FinanceDeclined,
    BankChanged,
    ReviewRuleChanged,
}
