namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How changing the offline PIN went.</summary>
public enum PinChangeEnding
{
    Changed,
    ChangedPending,
    NotSignedIn,
    ViewingAs,
    PinNotSet,
    Barred,
    CouldNotRead,
}
