using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// The Role side of "Set roles administer": one row says this role administers
/// every flagged area, so it can edit every role the way Supervising Management
/// always did. Presence of the row is the value, the table grows as conditions
/// are added, so the absence-is-the-value rule that governs the permanently-seven
/// role tables does not bind here.
/// </summary>
public class RoleAdministers
{
    /// <summary>
    /// One row per role; presence means it administers every flagged area.
    /// </summary>
    public int RoleId { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
