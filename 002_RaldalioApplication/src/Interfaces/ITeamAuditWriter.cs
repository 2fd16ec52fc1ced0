namespace Raldalio.Application.Interfaces;

/// <summary>
/// Writes a team's own history record. Only the platform-shared service implements this — it
/// carries the user behind the observation and the limited audit database's connection, because
/// the DML that records a change is rejected before trigger logic runs. That this holds the
/// privileged connection is the point of the type: nothing reachable from an ordinary request
/// scope can write a team's history.
///
/// The history surface is not gated on the viewer's team scope — access is gated on audit display
/// too — so scoping the fetch to what the viewer can see would silently hide change events.
/// Callers needing an authorized cross-team view should scope the users who appear, not the
/// centre's own history.
///
/// Every team change is recorded through this twice: once as an observation of the user's act,
/// once as the change itself. The two must stay one operation.
/// </summary>
public interface ITeamAuditWriter
{
    /// <summary>
    /// Records one team history event on the limited audit database, carrying the tenant
    /// explicitly, and returns its id — the key a team-change entry quotes so the history can be
    /// joined to the user behind it. Throws if the change pass is off — this is THE ONE place
    /// that writes tenant history, so a silent write when off would be a silent loss with no
    /// other trace; the caller decides whether to fail or proceed.
    /// </summary>
    Task<Guid> RecordAsync(TeamAuditRecord record);
}
