/*
 * Three enums: a comment sheet's lifecycle starting at Draft, the event types it records, and
 * whether a payment line is paid or only a comment.
 */
namespace Raldalio.Core.Enums;

public enum DssCommentSheetStatus
{
    Draft = 0,
    Generated = 1,
    Edited = 2,
    Submitted = 3,
    Resubmitted = 4,
    Acknowledged = 5
}

public enum DssEventType
{
    Admission = 0,
    Discharge = 1,
    Death = 2,
    Transfer = 3,
    FundingChange = 4,
    TemporaryAbsence = 5,
    PaymentNotification = 6,
    NoChange = 7,
    CommentSheetItem = 8,
    /// <summary>
    /// Away is TemporaryAbsence's value, five.
    /// </summary>
    Away = TemporaryAbsence,
}

public enum DssPaymentLineKind
{
    Paid = 0,
    Comment = 1
}
