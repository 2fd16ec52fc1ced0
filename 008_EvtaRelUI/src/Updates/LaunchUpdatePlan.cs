namespace EvtaRel.UI.Updates;

/// <summary>
/// The update a launch would apply: its version, and whether it has already been downloaded.
/// </summary>
public sealed record LaunchUpdatePlan(string Version, bool Downloaded);
