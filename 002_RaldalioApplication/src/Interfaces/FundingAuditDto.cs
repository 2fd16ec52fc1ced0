namespace Raldalio.Application.Interfaces;

/// <summary>
/// Read-side DTO for <c>FundingAudit</c>.
/// </summary>
public class FundingAuditDto
{
    public int Id { get; set; }

    /// <summary><c>AuditLogEntry.ID</c> of the matching audit entry.</summary>
    public Guid AuditEntryId { get; set; }

    public string ClientName { get; set; } = string.Empty;
    /// <summary>
    /// Null when the change is not tied to a service client; ClientName is still an empty string
    /// rather than null.
    /// </summary>
    public int? ServiceClientId { get; set; }
    public string Category { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    public int? EntityId { get; set; }
    /// <summary>
    /// Null for changes that carry no money value.
    /// </summary>
    public decimal? Amount { get; set; }
    public DateTime OccurredAt { get; set; }
    public int? ActorUserId { get; set; }

    /// <summary>
    /// Name of the person who made this change, looked up via <see cref="ActorUserId"/>.
    /// Null when there is no actor or no matching person.
    /// </summary>
    public string? PerformedByName { get; set; }

    public string? Description { get; set; }
}
