namespace Raldalio.Application.Interfaces;

/// <summary>
/// One entry in a team's activity log, for the team's own page.
/// </summary>
public class TeamAuditDto
{
    public int Id { get; set; }

    public int TeamId { get; set; }
    public string TeamName { get; set; } = string.Empty;

    /// <summary>
    /// The shared audit entry this team row came from.
    /// </summary>
    public Guid AuditEntryId { get; set; }

    public DateTime OccurredAt { get; set; }

    /// <summary>
    /// The account that made the change, if any.
    /// </summary>
    public int? ActorUserId { get; set; }

    /// <summary>
    /// The actor's display name, null when no account made the change.
    /// </summary>
    public string? PerformedByName { get; set; }

    /// <summary>
    /// Holds the same category string that the team audit record carries.
    /// </summary>
    public string Category { get; set; } = string.Empty;

    /// <summary>The one line of this entry.</summary>
    public string? Description { get; set; }
}
