namespace Raldalio.Core.Enums;

/// <summary>
/// The single policy for how long a scheduled-maintenance work is announced ahead — "seven days' notice
/// for low, 48 hours for medium, four hours for high, critical is immediate". This feeds the login
/// countdown strip.
/// </summary>
public static class MaintenanceLeadTime
{
    /// <summary>Announce Low-urgency work this far before it starts.</summary>
    public static readonly TimeSpan Longest = TimeSpan.FromDays(7);

    /// <summary>
    /// Unknown urgencies get the High lead of four hours. TimeSpan.MaxValue for Critical is a
    /// sentinel that IsAnnounceable tests before subtracting.
    /// </summary>
    public static TimeSpan For(MaintenanceUrgency urgency) => urgency switch
    {
        MaintenanceUrgency.Low      => TimeSpan.FromDays(7),
        MaintenanceUrgency.Medium   => TimeSpan.FromHours(48),
        MaintenanceUrgency.High     => TimeSpan.FromHours(4),
        MaintenanceUrgency.Critical => TimeSpan.MaxValue,   // announce any time — the strip simply starts counting down
        _ => TimeSpan.FromHours(4)
    };

    /// <summary>True when a work at <paramref name="scheduledStartUtc"/> falls inside its urgency window at
    /// <paramref name="nowUtc"/> (i.e. it is close enough now to be worth telling people about).</summary>
    public static bool IsAnnounceable(MaintenanceUrgency urgency, DateTime scheduledStartUtc, DateTime nowUtc)
    {
        // Critical is checked before any arithmetic, so it never compares against MaxValue. A
        // start already in the past gives a negative difference, which is always inside the
        // window.
        var lead = For(urgency);
        // Example: Medium, starting 50 hours from now, gives 50h <= 48h, which is false; at 47
        // hours it becomes true.
        return lead == TimeSpan.MaxValue || scheduledStartUtc - nowUtc <= lead;
    }

    /// <summary>
    /// Unknown urgencies read as four hours, which keeps the wording in line with For.
    /// </summary>
    public static string Describe(MaintenanceUrgency urgency) => urgency switch
    {
        MaintenanceUrgency.Low      => "seven days' notice",
        MaintenanceUrgency.Medium   => "48 hours' notice",
        MaintenanceUrgency.High     => "four hours' notice",
        MaintenanceUrgency.Critical => "immediate — no advance notice",
        _ => "four hours' notice"
    };
}
