namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>How opening the offline copy with the PIN went.</summary>
public enum UnlockKind
{
    Unlocked,
    WrongPin,
    LockedOut,
    NotSetUp,
    NoTpm,
    PausedByApp,
    PausedByChip,
    Revoked,
    Erased,
    EraseUnfinished,
    CopyNotOpened,
    Failed,
}
