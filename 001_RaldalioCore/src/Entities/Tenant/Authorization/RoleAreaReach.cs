using System;
using Raldalio.Core.Visibility;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// A per-area reach a role stays in charge of: one row keeps that role's whole
/// user-management reach in the area, so deeper depths are kept by absence (the
/// absence-is-the-value pattern). The alternative to a Reach row, which keeps the
/// full set; only one form is stored for a role at a time. Kept once Directions
/// lapse and on the Custom reach.
/// </summary>
public class RoleAreaReach
{
    /// <summary>
    /// Stored instead of a RoleReach row for the same role, never alongside it.
    /// </summary>
    public int RoleId { get; set; }
    public string Area { get; set; } = string.Empty;
    /// <summary>
    /// How deep the role's reach in this area goes.
    /// </summary>
    public ReachDepth Depth { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
