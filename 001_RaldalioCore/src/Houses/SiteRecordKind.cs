namespace Raldalio.Core.Houses;

/// <summary>
/// The three records the "have I done checks lately" support bell counts
/// — one grain, so no list, report or notice re-counts one at a time.
/// </summary>
public enum SiteRecordKind : byte
{
    /// <summary>
    /// A fire log entry (the three fire things' register). Counts
    /// toward the support's "have I done checks lately" figure with the rest.
    /// </summary>
    FireLog = 1,
    /// <summary>A hazard identified at the site.</summary>
    Hazard = 2,
    /// <summary>A maintenance task (the support renders the existing site task frame).</summary>
    MaintenanceTask = 3,
    FireSafety = FireLog,
    Maintenance = MaintenanceTask,
}
