namespace Raldalio.Core.Enums;

/// <summary>
/// Decision recorded on a goal progress review.
/// Drives the matching status change on the objective: ContinueAsIs/CarryForward leave the parent goal
/// Active; Adjust re-snapshots a new tier; Achieved transitions to Achieved with completion date;
/// NoLongerRelevant/OnHold/Close transition accordingly.
/// </summary>
public enum MyPlanObjectiveDecision
{
    /// <summary>
    /// ContinueAsIs is zero, so an unset decision leaves the goal as it is.
    /// </summary>
    ContinueAsIs = 0,
    Adjust = 1,
    Achieved = 2,
    NoLongerRelevant = 3,
    OnHold = 4,
    CarryForward = 5,
    Close = 6,
    /// <summary>Target step-down review that decides to hold at the current level.</summary>
    SteppedDown = 7,
    /// <summary>"It didn't work this time" — closes the current attempt unmet; can be reattempted later.</summary>
    NotAchieved = 8,
    Continue = ContinueAsIs,
    Revised = Adjust,
    Discontinued = NoLongerRelevant,
    Cancelled = 9,
    /// <summary>No decision recorded: the goal is left as it is.</summary>
    None = ContinueAsIs,
    End = Close,
    Complete = Achieved,
    Hold = OnHold,
    Amended = Adjust,
    /// <summary>Ends the goal and rolls its support over into the next plan.</summary>
    SupportROL = 10,
    /// <summary>Ends the goal as a goal: the support it names is permanent.</summary>
    Permanent = 11,
    DeclinedByParticipant = Cancelled,
    ChangedWithApproval = Adjust,
    ChangedByPlanManager = Adjust,
    HoldUntilNextReview = OnHold,
    Resume = ContinueAsIs,
    UpdateAndContinue = Adjust,
    CancelNotNeeded = NoLongerRelevant,
    CancelOther = Cancelled,
}
