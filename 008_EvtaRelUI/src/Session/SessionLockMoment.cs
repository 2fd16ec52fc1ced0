namespace EvtaRel.UI.Session;

/// <summary>Where the idle lock of the session stands.</summary>
public enum SessionLockMoment
{
    Active,
    Warning,
    Locked,
    SignedOut,
}
