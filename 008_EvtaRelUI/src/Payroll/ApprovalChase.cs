using Raldalio.Core;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// When shifts still to approve are chased: a number of days after the pay period ends, at a
/// time of that day (the organisation's ApprovalsDueDays and ApprovalsDueMinutes).
/// </summary>
public static class ApprovalChase
{
    /// <summary>The days after the pay ends that the setting may name, first and last.</summary>
    public static (int, int) DueDaysRange { get; } = (0, 7);

    /// <summary>Past the moment they were due.</summary>
    public static bool Overdue(DateTime dueAt, DateTime now) => now > dueAt;

    /// <summary>"Tue 4 Mar, 5:00 pm".</summary>
    public static string When(DateTime at) => at.ToString("ddd d MMM", NzCulture.Nz) + ", " + Clock(at);

    /// <summary>"5:00 pm".</summary>
    public static string Clock(DateTime at) => at.ToString("h:mm tt", NzCulture.Nz).ToLowerInvariant();

    /// <summary>"the day after the pay ends".</summary>
    public static string DayWords(int days) => days switch
    {
        0 => "the day the pay ends",
        1 => "the day after the pay ends",
        _ => days + " days after the pay ends",
    };

    /// <summary>"the day after the pay ends, at 5:00 pm".</summary>
    public static string SettingWords(int days, int minutes) =>
        DayWords(days) + ", at " + Clock(DateTime.MinValue.AddMinutes(minutes));
}
