namespace Raldalio.Core.Entities.Tenant;

/// <summary>
/// DB row: the org-level desktop switch. Present only once set, so a user's
/// application shows 'not configured' until then - no default is written.
/// </summary>
public class OrgAccess
{
    /// <summary>
    /// One row per user. A missing row reads as 'not configured', which is a different answer from
    /// DesktopOn false.
    /// </summary>
    public int UserId { get; set; }
    public bool DesktopOn { get; set; }
    public DateTime ChangedAt { get; set; }
    public int? ChangedByUserId { get; set; }
}
