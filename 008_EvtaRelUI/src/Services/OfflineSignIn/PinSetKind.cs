namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How setting a PIN went.</summary>
public enum PinSetKind
{
    Set,
    Made = Set,
    Mismatch,
    Refused,
    Failed,
}
