using Raldalio.Core.Entities.Tenant.Authorization;
using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core.Entities.Tenant.Audit;

/// <summary>
/// Denormalized read-model of team-related audit events, for fast per-team
/// reads. Populated by handlers alongside their unified audit write.
/// </summary>
public class TeamAudit
{
    /// <summary>
    /// One row per team event; Team is required, Actor may be null when no user is recorded.
    /// </summary>
    public int Id { get; set; }
    public int TeamId { get; set; }

    /// <summary>Links to Raldalio.AuditEntry.AuditEntryId (unified audit, with full snapshot).</summary>
    public Guid AuditEntryId { get; set; }

    public string Category { get; set; } = string.Empty;
    public int? ActorUserId { get; set; }
    public DateTime OccurredAt { get; set; }
    public string? DisplayText { get; set; }

    // Navigation properties
    public virtual Team Team { get; set; } = null!;
    public virtual User? Actor { get; set; }
}
