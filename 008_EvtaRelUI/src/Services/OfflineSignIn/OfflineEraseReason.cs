namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Why the offline copy on this computer is erased.</summary>
public enum OfflineEraseReason
{
    Cleared,
    Removed,
    Withdrawn,
    Barred,
    Expired,
    WrongPins,
    NoDeviceCheck,
    Uninstall,
    OfflineClearedOnUninstall = Uninstall,
    Terminated = Withdrawn,
    LostOrStolen = Barred,
}
