using System;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// One personal reminder dismissed for one cycle. Several
/// rows while there are several reminders; none once the last is done.
/// </summary>
public class DashboardReminderDismissalsRow
{
    public int Id { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// ReminderKey and CycleKey together identify one dismissal. A new cycle key brings the
    /// reminder back.
    /// </summary>
    public string ReminderKey { get; set; } = "";
    public string CycleKey { get; set; } = "";
    public DateTime DismissedAt { get; set; }
}
