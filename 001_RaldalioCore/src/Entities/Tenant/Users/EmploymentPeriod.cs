using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// Employment timeline for a user. A user may have multiple periods over their
/// history - reapplying, redeploying, returning to work after leave. The
/// current position is whichever period has no EndDate, or the most recent one
/// if all have ended.
/// </summary>
public class EmploymentPeriod
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public DateTime? StartDate { get; set; }
    /// <summary>
    /// Null while the period is still open, which marks the current position.
    /// </summary>
    public DateTime? EndDate { get; set; }
    public DateTime? LastWorkingDay { get; set; }
    public string? Reason { get; set; }
    public EmploymentType? EmploymentType { get; set; }
    public int? PositionId { get; set; }
    public string? PositionName { get; set; }
    public int? PrimaryTeamId { get; set; }
    public string? PrimaryTeamName { get; set; }
    public DateTime? TerminatedAt { get; set; }

    /// <summary>
    /// The Users.Id of the person who performed the termination. Null for all other reasons to end the period.
    /// </summary>
    public int? TerminatedById { get; set; }

    public DateTime ClosedAt { get; set; }
    public int? ClosedById { get; set; }

    /// <summary>
    /// Set when a holding moment is released at sign-in. Null while the
    /// hold stands; a new period starts open again either way.
    /// </summary>
    public DateTime? SignInRestoredAt { get;  set; }
    public int? SignInRestoredById { get; set; }

    /// <summary>Whether this period is currently holding the person's sign-in access.</summary>
    public bool IsSignInHeld => !SignInRestoredAt.HasValue;
}
