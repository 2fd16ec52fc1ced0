namespace Raldalio.Client.Admin;

/// <summary>The admin tab values its users name.</summary>
public enum AdminTab
{
    Logins,
    Devices,
    Positions,
    Reference,
    Offline,
    History,
    Modules,
    Settings,
}
