using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// Previously: which roles the "Express areas administered" create gate used. No
/// longer part of the edit gate — a role is now editable in every area it already
/// administers, and per-area reach (RoleAreaReach) carries any change. The table
/// and its Roles -> board page are kept, dormant.
/// </summary>
public class RoleBoard
{
    /// <summary>
    /// Kept but no longer read by the role edit gate.
    /// </summary>
    public int RoleId { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
