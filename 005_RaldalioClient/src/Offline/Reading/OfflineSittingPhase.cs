namespace Raldalio.Client.Offline;

/// <summary>The offline sitting phase values its users name.</summary>
public enum OfflineSittingPhase
{
    None,
    Off,
    Open,
    ReturnOffered,
    Closed,
    NotHeld,
    Current,
    Unlocked,
    Closing,
    Locked,
    Ended,
    SignedOut,
    Suspended,
    Idle,
    SignInOffer,
    AwaitingRelay,
    Sitting,
    Dormant,
    Offered,
    Active,
    Online,
}
