namespace Raldalio.Client.Offline;

/// <summary>The offline sitting phase values its users name.</summary>
public enum OfflineSittingPhase
{
    None,
    Locked,
    Unlocked,
    Closing,
    // No sitting: the names the flow, the closed sitting, the refresh loop and the screens give the resting phase.
    SignedOut = None,
    Closed = None,
    Ended = None,
    Suspended = None,
    Off = None,
    NotHeld = None,
    Idle = None,
    Dormant = None,
    Online = None,
    Current = None,
    // The sitting waits for its PIN behind the cover.
    SignInOffer = Locked,
    AwaitingRelay = Locked,
    Offered = Locked,
    Active = Locked,
    // The copy is open offline.
    Open = Unlocked,
    Sitting = Unlocked,
    // Raldalio answers again: the copy stays open until the sitting closes.
    ReturnOffered = Closing,
}
