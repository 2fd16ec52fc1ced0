namespace Raldalio.Core.Enums;

/// <summary>
/// Lifecycle states of an objective.
/// Closed stays for back-compat (existing data, `IsReviewDue` filter); NoLongerRelevant/OnHold carry the
/// richer reasons produced by checkpoint outcomes.
/// </summary>
public enum MyPlanObjectiveStatus
{
    /// <summary>
    /// Draft is zero, so a new objective starts as a draft.
    /// </summary>
    Draft = 0,
    Active = 1,
    Achieved = 2,
    NotAchieved = 3,
    OnHold = 4,
    Closed = 5,
    NoLongerRelevant = 6,
    Pending = Draft,
    Cancelled = 7,
    ReviewToBeUpdated = 8,
    Ended = Cancelled,
    /// <summary>Ended with its support rolled over into the next plan.</summary>
    EndedWithROL = 9,
    Completed = Achieved,
    Hold = OnHold,
    ClosedAchieved = Achieved,
    ClosedNotAchieved = NotAchieved,
    ClosedCancelled = Cancelled,
    ClosedRolledOver = EndedWithROL,
    SuspendedBySystem = Cancelled,
}
