using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// Which roles sit in each of a manager's two teams. Presence of the row is the value —
/// the table grows as conditions are added, so the absence-is-the-value rule that governs
/// the permanently-seven role tables does not bind here.
/// </summary>
public class RoleDirectReview
{
    /// <summary>
    /// Presence of the row is the setting.
    /// </summary>
    public int RoleId { get; set; }
    public DateTime SetAt { get; set; }
    public int? SetByUserId { get; set; }
}
