namespace Raldalio.Application.Interfaces;

/// <summary>
/// Whether the history tables were present and complete — read to decide whether re-sending
/// will fix a pending restore rather than only repeating itself.
/// </summary>
public enum ReplayTableState
{
    /// <summary>A look in progress — it answers nothing yet.</summary>
    Starting,

    /// <summary>Both history tables are present and reachable.</summary>
    Present,

    /// <summary>
    /// At least one history table is absent, or could not be read. The restore completes by
    /// applying this node's history — the restore IS the step that creates the tables — so a pass
    /// here passes on, and the request applies.
    /// </summary>
    Missing,
}
