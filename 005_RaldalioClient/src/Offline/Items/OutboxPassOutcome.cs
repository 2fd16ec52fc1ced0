namespace Raldalio.Client.Offline.Items;

/// <summary>The outbox pass outcome values its users name.</summary>
public enum OutboxPassOutcome
{
    Nothing,
    ViewingAs,
    Barred,
    DailyCapReached,
    AlreadyRunning,
    Later,
    Unreachable,
    NotSignedIn,
    NotReadNow,
    UpdateToSend,
    SignedOut,
    Done,
    CannotTell,
    Unanswered,
    Starting,
    ServerDoesNotTakeNotes,
    DoneForThisRun = Done,
}
