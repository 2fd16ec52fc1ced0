namespace Raldalio.Core.Enums;

/// <summary>
/// Lifecycle of an NDCA assessment. All fields remain editable after <see cref="Finalized"/> (a Finalized
/// row can be reopened to Draft); finalising snapshots the linked plan and locks the plan-affecting
/// decisions unless cascade-edited.
/// </summary>
public enum MyPlanAssessmentStatus
{
    /// <summary>
    /// Values do not give the workflow order, because Returned is 4 but comes back to editing.
    /// </summary>
    Draft = 0,
    Submitted = 1,
    Reviewed = 2,
    Finalized = 3,
    /// <summary>Returned to be rewritten; re-edit and resubmit.</summary>
    Returned = 4,
    UnderReview = Submitted,
    Finalised = Finalized,
    Completed = Finalized,
    Rejected = Returned,
    Modified = Reviewed,
    /// <summary>A finalised assessment reopened for changes: a draft again, apart from the plan it
    /// finalised.</summary>
    Drifted = 5,
    /// <summary>Waiting for a decision: the submitted version.</summary>
    Pending = Submitted,
    /// <summary>Not yet submitted: the draft.</summary>
    Incomplete = Draft,
    Approved = Reviewed,
    Done = Finalized,
    InReview = Submitted,
    Live = 6,
}
