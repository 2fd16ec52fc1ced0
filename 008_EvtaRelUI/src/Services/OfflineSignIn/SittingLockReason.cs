namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>What the computer signalled that locks an offline sitting.</summary>
public enum SittingLockReason
{
    SignedOut,
    Suspend,
    Suspending = Suspend,
    LidClosed,
}
