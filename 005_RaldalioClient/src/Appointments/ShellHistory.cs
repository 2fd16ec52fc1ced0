using System;

namespace Raldalio.Client.Appointments;

/// <summary>How a finished visit reads: its day and times, in the same day words as the agenda.</summary>
public static class ShellHistory
{
    /// <summary>"Mon 4 Aug · 11:35–12:55"; a visit over a day long names both days, and whole days read as "all day".</summary>
    public static string? When(DateTime? start, DateTime? end)
    {
        if (start is not { } s) return null;
        var day = Day(s);
        // With no end, or an end not after the start, only the start day and clock are shown.
        if (end is not { } e || e <= s) return day + " · " + RosterView.Clock(s);
        // Whole days from midnight are said as days: "Thu 13 Aug – Fri 14 Aug · all day".
        if (s.TimeOfDay == TimeSpan.Zero && (e.TimeOfDay == TimeSpan.Zero || e.TimeOfDay >= new TimeSpan(23, 59, 0)))
        {
            // A midnight end is exclusive, so its last day is the day before. For example, Thu
            // 00:00 to Sat 00:00 reads "Thu – Fri · all day".
            var last = e.TimeOfDay == TimeSpan.Zero ? e.Date.AddDays(-1) : e.Date;
            // A single day, such as Thu 00:00 to Fri 00:00, names one day only.
            return (last <= s.Date ? day : day + " – " + Day(last)) + " · all day";
        }
        // A visit of 24 hours or more that isn't whole days repeats the day on the end.
        if (e - s >= TimeSpan.FromDays(1)) return day + " · " + RosterView.Clock(s) + " – " + Day(e) + " " + RosterView.Clock(e);
        return day + " · " + Span(s, e);
    }

    public static string Span(DateTime s, DateTime e)
    {
        var a = RosterView.Clock(s);
        var b = RosterView.Clock(e);
        // On the same day and in the same half of it, the first clock drops its am/pm and only the end says it.
        return s.Date == e.Date && (s.Hour < 12) == (e.Hour < 12)
            ? a[..^2] + "–" + b
            : a + "–" + b;
    }

    private static string Day(DateTime d) => d.ToString("ddd d MMM", RosterView.En);
}
