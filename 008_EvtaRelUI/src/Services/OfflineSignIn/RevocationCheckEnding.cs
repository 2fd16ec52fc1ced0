namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How the check of the revocation list ended.</summary>
public enum RevocationCheckEnding
{
    Taken,
    Older,
    NoList,
    Refused,
    Unreachable,
    Off,
}
