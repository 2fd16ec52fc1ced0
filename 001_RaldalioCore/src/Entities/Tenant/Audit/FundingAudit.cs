using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core.Entities.Tenant.Audit;

/// <summary>
/// Denormalized read-model of funding audit events. Populated by handlers
/// as a side effect of funding handler work (grants, sub-grants, funder
/// modifications, etc.). Separate from the unified Raldalio.Audit.AuditEntry
/// / AuditData tables, which capture all audit activity system-wide with
/// JSONB SnapshotData. This table exists for query performance — funding
/// reports and the per-entity funding audit endpoint read from it directly.
/// </summary>
public class FundingAudit
{
    /// <summary>
    /// Category and EntityType default to empty strings, never null, so filters on them need no
    /// null check.
    /// </summary>
    public int Id { get; set; }

    /// <summary>Links to Raldalio.AuditEntry.AuditEntryId (unified audit, with full snapshot).</summary>
    public Guid AuditEntryId { get; set; }

    public string Category { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    public int? ServiceClientId { get; set; }
    public int? EntityId { get; set; }
    public decimal? Amount { get; set; }
    public int? ActorUserId { get; set; }
    public DateTime OccurredAt { get; set; }
    public string? DisplayText { get; set; }

    // Navigation properties
    public virtual User? ServiceClient { get; set; }
    public virtual User? Actor { get; set; }
}
