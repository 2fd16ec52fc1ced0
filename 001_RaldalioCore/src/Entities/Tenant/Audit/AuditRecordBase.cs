/*
 * Shared fields for audit records: when the action happened (defaulting to the UTC time of
 * creation), who performed it if known, its source, an optional operation id, a description and a
 * reason.
 */
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.Interfaces.Audit;

namespace Raldalio.Core.Entities.Tenant.Audit;

public abstract class AuditRecordBase : IAuditRecord
{
    public int Id { get; set; }
    public DateTime OccurredAt { get; set; } = DateTime.UtcNow;
    public int? PerformedByUserId { get; set; }
    public AuditActionSource Source { get; set; }
    public Guid? OperationId { get; set; }
    public string? Description { get; set; }
    public string? Reason { get; set; }

    // Navigation
    public virtual User? PerformedByUser { get; set; }
}
