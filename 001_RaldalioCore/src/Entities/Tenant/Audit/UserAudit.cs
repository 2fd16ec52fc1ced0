using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Audit;

/// <summary>
/// Audit trail for admin actions taken on users.
/// Only admin-level events are stored here; self-service events are not logged.
/// </summary>
public class UserAudit : AuditRecordBase
{
    /// <summary>
    /// The user the action was taken on, as opposed to PerformedByUserId from the base, which is
    /// who took it.
    /// </summary>
    public int UserId { get; set; }
    public UserAuditType AuditType { get; set; }
    public int? RelatedEntityId { get; set; }
    public string? RelatedEntityType { get; set; }
    /// <summary>
    /// Before and after values as text; either may be null, for instance when a value is first set
    /// or cleared.
    /// </summary>
    public string? OldValue { get; set; }
    public string? NewValue { get; set; }
    /// <summary>JSON blob for any additional context (e.g. HourConfigId, support level, provisional flag).</summary>
    public string? Metadata { get; set; }

    // Navigation
    public virtual User User { get; set; } = null!;
}
