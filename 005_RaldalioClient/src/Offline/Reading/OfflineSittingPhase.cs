namespace Raldalio.Client.Offline;

/// <summary>The offline sitting phase values its users name.</summary>
public enum OfflineSittingPhase
{
    None,
    Off,
    Open,
    ReturnOffered,
    NotHeld,
    Current,
    Unlocked,
    Closing,
    Locked,
    Ended,
    Suspended,
    Idle,
    SignInOffer,
    AwaitingRelay,
    Sitting,
    Dormant,
    Offered,
    Active,
    Online,
    // No sitting: the names the flow and the closed sitting give the resting phase, None.
    SignedOut = None,
    Closed = None,
}
