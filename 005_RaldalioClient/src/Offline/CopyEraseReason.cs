namespace Raldalio.Client.Offline;

/// <summary>The copy erase reason values its users name.</summary>
public enum CopyEraseReason
{
    WrongPins,
    Expired,
    UserCleared,
    AccountRemoved,
    Withdrawn,
    Barred,
    NoDeviceCheck,
    Uninstall,
}
