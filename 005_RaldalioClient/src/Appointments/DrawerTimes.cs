using System.Globalization;
using Raldalio.Client;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The one drawer's time language, used by the calendar, dots, and appointment create.
/// </summary>
public static class DrawerTimes
{
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    public const int TestShiftMinutes = 2;
    public static readonly TimeSpan TypingPause = TimeSpan.FromMilliseconds(1200);
    
    public sealed record Option(DateTime At, string Label, string? Sub, bool NextDay, bool OnTheHour);

    /// <summary>
    /// Fast save/edit check: a two-minute shift that starts two minutes after the current minute.
    /// </summary>
    public static (DateTime Start, DateTime End) TestShift(DateTime now)
    {
        // Seconds are cut to the current minute first, so the start always falls on a whole
        // minute.
        var start = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, now.Kind).AddMinutes(2);
        return (start, start.AddMinutes(2));
    }

    public static IReadOnlyList<Option> DayList(
        DateTime day, TimeSpan? @from = null, TimeSpan? to = null, int step = 15
    )
    {
        var last = to is { } tt ? day.Date + tt : day.Date.AddDays(1).AddMinutes(-1);
        var first = day.Date + (from ?? TimeSpan.Zero);
        var list = new List<Option>(96);
        // Math.Max keeps a zero or negative step from looping forever.
        for (var t = first; t <= last; t = t.AddMinutes(Math.Max(1, step)))
            list.Add(new Option(t, SeriesRules.Clock(t), null, false, t.Minute == 0));
        return list;
    }

    /// <summary>The day's end times after the start, with the overnight ones marked.</summary>
    public static IReadOnlyList<Option> EndList(
        DateTime start, DateTime first, DateTime last, int step = 15
    )
    {
        var list = new List<Option>();
        var midnight = start.Date.AddDays(1);
        for (var t = first; t <= last; t = t.AddMinutes(Math.Max(1, step)))
        {
            // Ending exactly at midnight does not count as the next day, because the test uses >
            // rather than >=.
            var next = t > midnight;
            list.Add(new Option(t, SeriesRules.Clock(t),
                BookingRules.Length((int)(t - start).TotalMinutes) + (next ? " · next day" : ""), next, t.Minute == 0));
        }
        return list;
    }

    /// <summary>
    /// What the end picker may offer. Same day means "after start" and a whole day at the
    /// most; overnight means at least a slot after the midnight that just started.
    /// "overnight" is unknown while the day is still blank, so both edges are offered.
    /// </summary>
    public static (DateTime First, DateTime Last) EndRange(
        DateTime start, bool? overnight, int stepMinutes = 15
    )
    {
        var step = Math.Max(1, stepMinutes);
        var untilMidnight = (int)(start.Date.AddDays(1) - start).TotalMinutes;
        var first = start.AddMinutes(step);
        // 1440 / step * step is the longest whole-step shift within a day. A 7-minute step gives
        // 1435 minutes, not 1440.
        var last = start.AddMinutes(1440 / step * step);
        // With overnight off, the last end is the last whole step before midnight, but never less
        // than one step, so a start at 23:55 still offers 00:10.
        if (overnight == false) last = start.AddMinutes(Math.Max(step, untilMidnight / step * step));
        // With overnight set, the first end is the first grid slot past midnight. For 22:10 with
        // 15-minute steps, 110 minutes remain, so the first end is 8 × 15 = 120 minutes later, at
        // 00:10.
        if (overnight == true) first = start.AddMinutes((untilMidnight / step + 1) * step);
        // If the range collapses, last is pinned to first, so the picker always has at least one
        // entry.
        return (first, last < first ? first : last);
    }

    public static (string Hour, string Minute, string Half) Parts(DateTime t) =>
        ((t.Hour % 12 == 0 ? 12 : t.Hour % 12).ToString(Invariant),
         t.Minute.ToString("00", Invariant), t.Hour < 12 ? "am" : "pm");

    public static string Spoken(DateTime t) => $"{Parts(t).Hour}:{Parts(t).Minute}{Parts(t).Half}";

    public static DateTime StepHour(DateTime t, int dir) => InDay(t, t.TimeOfDay + TimeSpan.FromHours(Math.Sign(dir)));
    public static DateTime StepMinute(DateTime t, int dir, int stepMinutes) =>
        InDay(t, t.TimeOfDay + TimeSpan.FromMinutes(Math.Sign(dir) * Math.Max(1, stepMinutes)));
    public static DateTime FlipHalf(DateTime t) =>
        InDay(t, t.TimeOfDay + TimeSpan.FromHours(t.Hour < 12 ? 12 : -12));
    public static DateTime SetHalf(DateTime t, bool pm) => (t.Hour >= 12) == pm ? t : FlipHalf(t);

    /// <summary>
    /// Mobile 12-hour entry: two digits of the same 1-12 face as the up and down buttons.
    /// The a and p keys change 12 hours on their own, like the keyboard's half arrows.
    /// </summary>
    public static (DateTime At, string Typed) TypeHour(DateTime t, string typed, char digit)
    {
        if (!char.IsAsciiDigit(digit)) return (t, typed);
        typed += digit;
        var h = int.Parse(typed, Invariant);
        // A third digit, or a value past 12, starts over from the digit just typed. After "1",
        // typing "3" gives the hour 3, not 13.
        if (h > 12 || typed.Length > 2) { typed = $"{digit}"; h = digit - '0'; }
        // A typed "0" is kept as a pending prefix so that "05" can follow, and the time is left
        // alone until then.
        if (h < 1) return (t, typed);
        // The hour stays in the current am or pm half. Typing 12 maps to hour 0 or 12 through the
        // % 12.
        var hour = h % 12 + (t.Hour >= 12 ? 12 : 0);
        return (t.Date.AddHours(hour).AddMinutes(t.Minute), typed);
    }

    public static (DateTime At, string Typed) TypeMinute(DateTime t, string typed, char digit)
    {
        if (!char.IsAsciiDigit(digit)) return (t, typed);
        typed += digit;
        var m = int.Parse(typed, Invariant);
        // Past 59 the entry restarts from the new digit, so typing "7" after "6" gives 7 minutes.
        if (m > 59 || typed.Length > 2) { typed = $"{digit}"; m = digit - '0'; }
        return (t.Date.AddHours(t.Hour).AddMinutes(m), typed);
    }

    /// <summary>
    /// The next end by whole steps, kept on that grid however it was left. From 09:05 the
    /// first press goes to 09:15 and the second to 09:30; pressing back retraces. The step is
    /// the end field's unit (the day's grid, or the minute at higher zoom), not the start's.
    /// </summary>
    public static DateTime StepEnd(
        DateTime start, DateTime end, int dir, DateTime first, DateTime last, int stepMinutes = 15
    )
    {
        var step = Math.Max(1, stepMinutes);
        // Rounding before the division keeps a tick-level difference from dropping a whole minute,
        // which would move the end onto the wrong grid slot.
        var mins = (int)Math.Round((end - start).TotalMinutes);
        var floor = (int)Math.Floor(mins / (double)step) * step;
        // Going back from an off-grid end stops at the floor first, so from 09:05 with a 15-minute
        // step the end goes to 09:00 rather than skipping to 08:45.
        var next = start.AddMinutes(dir > 0 ? floor + step : mins % step != 0 ? floor : floor - step);
        return next < first ? first : next > last ? last : next;
    }

    /// <summary>
    /// A board move of the start. The shift is kept, so moving a block does not shorten it.
    /// </summary>
    public static (DateTime Start, DateTime End) MoveStart(DateTime start, DateTime end, DateTime newStart)
    {
        // If the end is not after the start, the move falls back to a 15-minute length, so a moved
        // block is never empty or reversed.
        var shift = end > start ? end - start : TimeSpan.FromMinutes(15);
        return (newStart, newStart + shift);
    }

    /// <summary>Picking another day moves both edges, so the kept shift comes along.</summary>
    public static (DateTime Start, DateTime End) MoveToDay(DateTime start, DateTime end, DateTime day)
    {
        // The shift is taken in whole days, so the time of day and the length both survive the
        // move.
        var shift = day.Date - start.Date;
        return (start + shift, end + shift);
    }

    public static string LongDate(DateTime d) => d.ToString("dddd d MMMM yyyy", RosterView.En);
    public static string DayWords(DateTime d) => d.ToString("dddd d MMMM", RosterView.En);
    public static string Sub(DateTime start, DateTime end) =>
        DayWords(start) + (end > start ? " · " + SeriesRules.Span(start, end) + " · " + BookingRules.Length((int)(end - start).TotalMinutes) : "");
    public static bool Overnight(DateTime start, DateTime end) => BookingRules.Overnight(start, end);

    private static DateTime InDay(DateTime t, TimeSpan time)
    {
        var span = TimeSpan.FromDays(1);
        // Adding one day before the second modulo lifts a negative time of day back into range, so
        // stepping back from 00:10 by an hour lands on 23:10 of the same date rather than the day
        // before.
        var wrapped = TimeSpan.FromTicks(((time.Ticks % span.Ticks) + span.Ticks) % span.Ticks);
        return t.Date + wrapped;
    }
}
