namespace Raldalio.Application.DTOs.Management;

using Raldalio.Core.Entities;

/// <summary>Management-facing view of a cross-tenant <see cref="AuditLog"/> line
/// for the platform operations console.</summary>
public class ManagementAuditDto
{
    /// <summary>The audit line's internal id.</summary>
    public Guid Id { get; set; }

    public DateTime Timestamp { get; set; }
    /// <summary>
    /// Starts as an empty string rather than null, so readers can use it without a null check.
    /// </summary>
    public string Action { get; set; } = string.Empty;
    /// <summary>
    /// Names the affected record's kind, such as Invoice or User.
    /// </summary>
    public string EntityType { get; set; } = string.Empty;

    /// <summary>The affected record's display key, e.g. <c>INV-000042</c> for an
    /// <c>Invoice</c> or a username for a <c>User</c>.</summary>
    public string EntityIdentifier { get; set; }
    /// <summary>
    /// The affected record's raw id as text, kept beside the display key above; it may be null, so
    /// callers must not assume every line points to a stored record.
    /// </summary>
    public string? EntityId { get; set; }

    /// <summary>The acting user's username.</summary>
    public string? PerformedByName { get; set; }

    /// <summary>The plain-English description of the action, when one was
    /// supplied.</summary>
    public string? Description { get; set; }

    /// <summary><c>true</c> when the action was taken while impersonating someone
    /// else.</summary>
    public bool WasImpersonated { get; set; }

    /// <summary>The person behind the impersonated session, when
    /// <see cref="WasImpersonated"/> is <c>true</c>.</summary>
    public string? RealUserName { get; set; }
}
