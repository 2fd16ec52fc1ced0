namespace Raldalio.Core.Switches;

/// <summary>Maintenance window switches: the window's own behaviour once it is running.</summary>
public static class MaintenanceSwitches
{
    /// <summary>
    /// Whether a running Hard window refuses the changes sent to the server.
    /// </summary>
    public static readonly SwitchKey RefuseWrites = new(
        "maintenance.refuse-writes",
        "While a Hard maintenance window is running, the server refuses every change " +
        "sent to it, and the app keeps the change until the window is over. Reading, " +
        "signing in and ValraNix platform staff are never refused.");

    /// <summary>Every switch in this group, for a caller that needs one place's list.</summary>
    public static readonly IReadOnlyList<SwitchKey> All = [RefuseWrites];
}
