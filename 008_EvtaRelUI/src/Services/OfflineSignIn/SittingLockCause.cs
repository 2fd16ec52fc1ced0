namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>What locked an offline sitting.</summary>
public enum SittingLockCause
{
    Asked,
    Idle,
    SessionLocked,
    Suspending,
    LidClosed,
}
