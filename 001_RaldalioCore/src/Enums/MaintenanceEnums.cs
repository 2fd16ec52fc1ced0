namespace Raldalio.Core.Enums;

public enum MaintenanceMode
{
    /// <summary>
    /// Logged-in users see the maintenance page; unauthenticated traffic
    /// that would otherwise land on login falls through to it too. The
    /// default mode because most maintenance windows are about a specific
    /// operational change that staff can wait out gracefully.
    /// </summary>
    Soft = 0,

    /// <summary>
    /// Every request returns 503 immediately, with Retry-After and a
    /// JSON body for SPA / API callers or an HTML page for anyone
    /// hitting an MVC route directly. Use when the database is going
    /// to be unreachable or the app is going to misbehave badly during
    /// the window, and "let click attempts through" would just generate
    /// more misleading error reports.
    /// </summary>
    Hard = 1,
}

/// <summary>
/// Ordered by rising priority from zero.
/// </summary>
public enum MaintenancePriority
{
    Low = 0,
    Medium = 1,
    High = 2,
    Critical = 3,
}

/// <summary>
/// Scheduled is zero, so a new window starts as scheduled.
/// </summary>
public enum MaintenanceStatus
{
    Scheduled = 0,
    Active = 1,
    Completed = 2,
    Cancelled = 3,
}
