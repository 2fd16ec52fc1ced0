using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// The Role side of "Set roles administer": one row says this role's reach is
/// its full Administers set. The per-area reach a role stays in charge of is
/// still its Administers flags; a role with none is an optout. Presence of the
/// row is the full reach. Row presence is the value, the table grows, mirroring
/// the RoleAdministers side.
/// </summary>
public class RoleReach
{
    /// <summary>
    /// One row per role; the row being present is the setting.
    /// </summary>
    public int RoleId { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
