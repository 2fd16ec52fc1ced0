namespace Raldalio.Core.Enums;

public enum PermissionLevel
{
    /// <summary>
    /// Ordered by rising access, with ViewOnly as zero, the default.
    /// </summary>
    ViewOnly = 0,
    Limited = 1,
    FullProxy = 2
}

public enum PlanDomainCoverage
{
    /// <summary>
    /// NotUsed is zero, so an unset domain is not used.
    /// </summary>
    NotUsed = 0,
    Optional = 1,
    Required = 2,
    /// <summary>
    /// Not ruled on yet: a ruling starts here until someone reviews it.
    /// </summary>
    TbcAwaitingReview = 3,
    None = NotUsed,
    HideAlways = NotUsed,
}

public enum PlanJournalFeedbackType
{
    /// <summary>
    /// Returned is zero, so an unset feedback type reads as Returned.
    /// </summary>
    Returned = 0,
    Resubmitted = 1,
    Approved = 2,
    Edited = 3,
    HeldBack = 4
}
