using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

/// <summary>
/// A member of a system-written management team. Without a row, a
/// user is on none of them. The system teams' own Core.Entities.Team rows
/// supply the name, the team manager and the archive columns, so the task
/// pages read two tables.
/// </summary>
public class SystemTeamMember
{
    /// <summary>
    /// Which system team, by its stored number; one row per team and user.
    /// </summary>
    public byte Role { get; set; }
    public int UserId { get; set; }
    public DateTime CreatedAt { get; set; }
    public int? CreatedByUserId { get; set; }
}
