namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Why an offline sitting was closed.</summary>
public enum SittingCloseReason
{
    Ended,
    ReturnedOnline,
    Expired,
    Revoked,
    NeedsUpdate,
}
