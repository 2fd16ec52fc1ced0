namespace Raldalio.Core.Roster;

/// <summary>What a supervision session is about — the client, the worker, or neither.
/// Stored 1-3 — never renumber.</summary>
public enum SupervisionAbout : byte
{
    /// <summary>
    /// These are stored values and must not be renumbered.
    /// </summary>
    Client = 1, Staff = 2, General = 3,
    OwnPerformance = Staff,
    ServiceUser = Client,
}
