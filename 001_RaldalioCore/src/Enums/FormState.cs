namespace Raldalio.Core.Enums;

/// <summary>
/// Draft is zero, so a new form starts as a draft.
/// </summary>
public enum FormState
{
    Draft = 0,
    Submitted = 1,
    UnderReview = 2,
    Approved = 3,
    Completed = 4,
    Rejected = 5,
    Cancelled = 6,
    /// <summary>
    /// Cancellation has been requested by a client but not yet reviewed by a staff member.
    /// Only valid on FormType.Leave.
    /// </summary>
    PendingCancellation = 7
}
