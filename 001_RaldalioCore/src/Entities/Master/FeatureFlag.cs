namespace Raldalio.Core.Entities.Master;

using Raldalio.Core.Enums;

/// <summary>
/// A feature flag that can be toggled globally, per-tenant, or per-user.
/// </summary>
public class FeatureFlag
{
    /// <summary>
    /// Per-tenant and per-user overrides hang off this row.
    /// </summary>
    public int FeatureFlagId { get; set; }

    /// <summary>The application this flag belongs to (NDIS, AdminPortal, etc.).</summary>
    public FeatureFlagScope Scope { get; set; }

    /// <summary>Programmatic key used by code to check this flag (e.g. "GuideLogo").</summary>
    public string FlagKey { get; set; } = string.Empty;

    /// <summary>Display name for the admin portal management UI.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Description of what this flag controls.</summary>
    public string Description { get; set; } = string.Empty;

    /// <summary>Whether the flag is enabled for everyone (overrides tenant/user flags).</summary>
    public bool IsEnabledGlobally { get; set; }

    /// <summary>Optional start of availability window (UTC). If null, available immediately.</summary>
    public DateTime? EnabledFrom { get; set; }

    /// <summary>Optional end of availability window (UTC). If null, no expiry.</summary>
    public DateTime? EnabledUntil { get; set; }

    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public Guid? ModifiedBy { get; set; }

    // Navigation properties
    public virtual ICollection<TenantFeatureFlag> TenantFeatureFlags { get; set; } = [];
    public virtual ICollection<UserFeatureFlag> UserFeatureFlags { get; set; } = [];
}
