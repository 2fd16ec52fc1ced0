using Raldalio.Core.Enums;

namespace Raldalio.Core.Switches;

/// <summary>
/// Whether an organisation's server marks records as changed for the Worker's sweep.
/// </summary>
public static class SweepSwitches
{
    /// <summary>Whether the change check runs at all.</summary>
    public static readonly SwitchKey Enabled = new(
        "sweep.enabled",
        "Every five minutes, the server checks which people's records changed, so offline " +
        "copies can be kept up to date.");

    /// <summary>Whether a run is measured but records nothing.</summary>
    public static readonly SwitchKey Shadow = new(
        "sweep.shadow",
        "The change check only measures how long it takes, and records no changes.");

    /// <summary>Whether the change check is paused.</summary>
    public static readonly SwitchKey Paused = new(
        "sweep.paused",
        "The change check is paused, for example while the database is being changed.");

    /// <summary>Every switch in this group, for a caller that needs one place's list.</summary>
    public static IReadOnlyList<SwitchKey> All { get; } = [Enabled, Shadow, Paused];
}
