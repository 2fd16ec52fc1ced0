namespace Raldalio.Client.Appointments;

/// <summary>The visit phase values its users name.</summary>
public enum VisitPhase
{
    Planned,
    Confirmed,
    Finished,
    PayPeriodClosed,
    Removed,
    Approved,
    AwaitingReview,
    ApprovedAutomatically,
    Billed,
    Proposed,
    Done,
    Completed,
    CannotCome,
}
