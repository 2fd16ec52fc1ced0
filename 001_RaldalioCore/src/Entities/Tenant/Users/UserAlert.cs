/*
 * An alert entity whose ShouldDisplay combines the active flag with an expiry check against the
 * current UTC time.
 */
using System;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// An alert shown on a service client's record while it is active and
/// not expired.
/// </summary>
public class UserAlert
{
    public int Id { get; set; }

    public int ServiceClientId { get; set; }
    public virtual ServiceClient ServiceClient { get; set; } = null!;

    public AlertType AlertType { get; set; }

    public string Note { get; set; } = string.Empty;

    public string? PlanLabel { get; set; }

    public string? PlanSteps { get; set; }

    public string? StaffDirective { get; set; }

    public bool IsActive { get; set; } = true;

    public int DisplayOrder { get; set; }

    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    public Guid? CreatedBy { get; set; }

    public DateTime? ModifiedAt { get; set; }

    public Guid? ModifiedBy { get; set; }

    public DateTime? ExpiresAt { get; set; }

    /// <summary>
    /// Compares with DateTime.UtcNow, so ExpiresAt must be in UTC; a null ExpiresAt never expires.
    /// </summary>
    public bool IsExpired => ExpiresAt.HasValue && ExpiresAt.Value < DateTime.UtcNow;

    /// <summary>
    /// Evaluated on each read, so an alert stops showing once its expiry passes, without any write.
    /// </summary>
    public bool ShouldDisplay => IsActive && !IsExpired;
}
