using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// One row says this role is rostered. Presence of the row is the value.
/// </summary>
public class RoleRostered
{
    /// <summary>
    /// One row per role; a role is rostered only while its row exists.
    /// </summary>
    public int RoleId { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
