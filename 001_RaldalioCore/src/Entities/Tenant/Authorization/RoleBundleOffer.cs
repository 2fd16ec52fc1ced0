using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// A bundle a rule OFFERS a role (role-editing-reference Rule C). A seed
/// fixture with no editor. Keyed by the bundle's code, not its id, so an
/// offer made before the bundle existed still binds.
/// </summary>
public class RoleBundleOffer
{
    /// <summary>
    /// Keyed by BundleCode so the offer binds even if the bundle is created later.
    /// </summary>
    public int RoleId { get; set; }
    public string BundleCode { get; set; } = string.Empty;
    public DateTime OfferedAt { get; set; }

    public virtual Role? Role { get; set; }
}
