namespace Raldalio.Core.Enums;

/// <summary>
/// Whether a payee's repeatable payment information may be paid to: Approved once a manager has
/// approved the record, NotApproved while its review is anywhere else.
/// </summary>
public enum RepeatablePaymentStatus
{
    NotApproved = 0,
    Approved = 1,
}
