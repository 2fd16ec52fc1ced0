namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// A team an announcement is aimed at — only present
/// when the announcement is not to everyone. TeamName is copied at send
/// time, for the same reason the CommsBroadcast row itself is frozen:
/// the record keeps meaning even if the team is changed or deleted later.
/// </summary>
public class CommsBroadcastTeam
{
    public int Id { get; set; }
    public int BroadcastId { get; set; }
    /// <summary>
    /// TeamId may outlive its team, so TeamName is what the record shows.
    /// </summary>
    public int TeamId { get; set; }
    /// <summary>Copied at send time — the record outlives the team.</summary>
    public string TeamName { get; set; } = "";
}
