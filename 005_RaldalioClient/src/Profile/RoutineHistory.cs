using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Profile;

/// <summary>
/// Reads a client's routine marks (<see cref="ApptRoutineMarkDto"/>) for
/// the <c>RoutineHistory</c> page: the totals, the recent share, the chart
/// line, the calendar and who prompted each time.
/// </summary>
public static class RoutineHistory
{
    /// <summary>The CSS tone for one time.</summary>
    public static string Tone(ApptRoutineMarkDto mark) => mark.Miss switch
    {
        RoutineMissKind.NotDone => "notdone",
        RoutineMissKind.NotAnswered => "notanswered",
        RoutineMissKind.NoShift => "noshift",
        null => "done",
        _ => "noshift",
    };

    /// <summary>Whether a time was missed, whatever the kind of miss.</summary>
    public static bool Missed(ApptRoutineMarkDto mark) => mark.Miss is not null;

    /// <summary>The reading, counted.</summary>
    public static Totals Count(IReadOnlyCollection<ApptRoutineMarkDto> marks)
    {
        // Due counts every mark, so Done + NotDone + NotAnswered + NoShift equals Due only while
        // those are the only miss kinds.
        return new Totals(
            marks.Count,
            marks.Count(m => m.Miss is null),
            marks.Count(m => m.Miss == RoutineMissKind.NotDone),
            marks.Count(m => m.Miss == RoutineMissKind.NotAnswered),
            marks.Count(m => m.Miss == RoutineMissKind.NoShift));
    }

    /// <summary>The last N times, oldest first.</summary>
    public static IReadOnlyList<ApptRoutineMarkDto> Last(
        IReadOnlyList<ApptRoutineMarkDto> marks, int n = 10)
    {
        // Sorts by Start before trimming so the newest n are kept, whatever order the marks came
        // in.
        return marks.OrderBy(m => m.Start).TakeLast(n).ToList();
    }

    /// <summary>The reading in plain words: 9 of the last 10.</summary>
    public static string LastWords(IReadOnlyList<ApptRoutineMarkDto> marks, int n = 10)
    {
        IReadOnlyList<ApptRoutineMarkDto> last = Last(marks, n);
        return last.Count == 0
            ? "No times answered yet"
            : $"Done {last.Count(m => m.Miss is null)} of the last {last.Count}";
    }

    /// <summary>The last two weeks, for the glance line at the top.</summary>
    public static string WeekWords(IReadOnlyList<ApptRoutineMarkDto> marks, DateTime today)
    {
        // Days back to Monday: DayOfWeek has Sunday as 0, so a Sunday steps back (0 + 6) % 7 = 6
        // days and a Wednesday (3 + 6) % 7 = 2.
        DateTime monday = today.Date.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        // This week has no upper bound, so marks dated after today also count here.
        int thisWeek = marks.Count(m => m.Miss is null && m.Day >= monday);
        int lastWeek = marks.Count(m => m.Miss is null
            && m.Day >= monday.AddDays(-7) && m.Day < monday);
        return $"{thisWeek} this week · {lastWeek} last week";
    }

    /// <summary>
    /// The running share of the last <paramref name="outOf"/> marks that were
    /// done, one point per mark once the window is full, for the dashed line
    /// across the chart. With fewer marks than the window, one point covers
    /// them all.
    /// </summary>
    public static IReadOnlyList<double> Rolling(
        IReadOnlyList<ApptRoutineMarkDto> marks, int outOf)
    {
        List<ApptRoutineMarkDto> sorted = marks.OrderBy(m => m.Start).ToList();
        // A zero or negative outOf is treated as a window of one, so each point is just whether
        // that mark was done.
        int window = Math.Max(1, outOf);
        List<double> rolling = [];
        // Starts at the first index where the window is full, so no partial-window points appear;
        // with fewer marks than the window, i starts at the last index and a single point covers
        // them all. No marks gives an empty list.
        for (var i = Math.Min(window, sorted.Count) - 1; i < sorted.Count; i++)
        {
            // Skip and Take pick the window ending at i, so points follow Start order whatever
            // order the marks arrive in.
            List<ApptRoutineMarkDto> win = sorted.Skip(Math.Max(0, i - window + 1))
                .Take(Math.Min(window, i + 1)).ToList();
            if (win.Count > 0) rolling.Add(win.Count(m => m.Miss is null) / (double)win.Count);
        }
        return rolling;
    }

    /// <summary>
    /// The dashed line as SVG points across the 340-wide chart. A single
    /// point draws across the whole width on its own.
    /// </summary>
    public static string Points(IReadOnlyList<double> rolling) => rolling.Count switch
    {
        0 => "",
        1 => $"0,{Y(rolling[0])} 340,{Y(rolling[0])}",
        _ => string.Join(" ", rolling.Select((p, i) =>
            $"{(i * 340d / (rolling.Count - 1)).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture)},{Y(p)}")),
    };

    /// <summary>The y for a share, graded: 100% is the top, 0% the bottom.</summary>
    public static string Y(double share)
        => (96 - share * 92).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// How many of the client's marks would have been a problem, under the
    /// rule the client's own routines carry. An every-mark routine tells on
    /// each miss. A standard slips when the window of the last
    /// <paramref name="outOf"/> marks holds more than <c>outOf - done</c>
    /// misses; each fall below the standard is one would-be tell, so a run of
    /// slipped windows is told once.
    /// </summary>
    public static int WouldTell(
        IReadOnlyList<ApptRoutineMarkDto> marks,
        MyPlanRoutinePriority priority,
        int? done, int? outOf)
    {
        List<ApptRoutineMarkDto> sorted = marks.OrderBy(m => m.Start).ToList();
        if (priority == MyPlanRoutinePriority.EveryMark)
        {
            return sorted.Count(m => m.Miss is not null);
        }

        // A zero or missing done or outOf means no standard; this mirrors the "Tracked only"
        // branch in WouldTellWords, so the two checks have to stay in step.
        if (outOf is null or <= 0 || done is null or <= 0)
        {
            // No standard in force to judge against; nothing is counted.
            return 0;
        }

        var told = 0;
        var below = false;
        for (var i = 0; i < sorted.Count; i++)
        {
            // Window ending at mark i: the last outOf marks, or all marks so far while fewer than
            // outOf exist. It slips when misses exceed outOf - done; with 8 of 10 set, a third
            // miss in the window slips it.
            bool miss = sorted.Skip(Math.Max(0, i - outOf.Value + 1))
                .Take(Math.Min(outOf.Value, i + 1))
                .Count(m => m.Miss is not null) > outOf.Value - done.Value;
            // Only the step from meeting the standard to slipping counts, so consecutive slipped
            // windows add one tell, and a window that recovers and slips again adds another.
            if (miss && !below) told++;
            below = miss;
        }
        return told;
    }

    /// <summary>
    /// The would-be tell count, in words, under the rule the client's own
    /// routines carry. <paramref name="period"/> is the stretch of marks the
    /// question is about ("this week", "this month", "this quarter").
    /// </summary>
    public static string WouldTellWords(
        IReadOnlyList<ApptRoutineMarkDto> marks,
        MyPlanRoutinePriority priority,
        int? done, int? outOf,
        string period)
    {
        int told = WouldTell(marks, priority, done, outOf);
        string times = told == 1 ? "once" : $"{told} times";
        if (priority == MyPlanRoutinePriority.EveryMark)
        {
            return told == 0
                ? $"Every miss tells. It was not missed {period}."
                : $"Every miss tells: the team leader would have been told {times} {period}.";
        }
        if (outOf is null or <= 0 || done is null or <= 0)
        {
            return "Tracked only: nobody is told when it slips.";
        }
        return told == 0
            ? $"With {done} of its last {outOf} as set, the team leader would not have been told {period}."
            : $"With {done} of its last {outOf} as set, the team leader would have been told {times} {period}.";
    }

    /// <summary>
    /// The last <paramref name="weeks"/> Monday–Sunday weeks, oldest first. A day
    /// with no time recorded is a gap: <c>Day.Mark</c> is null but the day still
    /// sits in <see cref="CalendarWeek.Days"/>, so the page can draw it. Two marks
    /// on one day keep the first, which is all the reading needs.
    /// </summary>
    public static IReadOnlyList<CalendarWeek> Calendar(
        IReadOnlyList<ApptRoutineMarkDto> marks, DateTime today, int weeks,
        MyPlanRoutinePriority priority, int? done, int? outOf)
    {
        System.Globalization.CultureInfo nz = Raldalio.Core.NzCulture.Nz;
        DateTime monday = today.Date.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        Dictionary<DateTime, ApptRoutineMarkDto> byDay =
            marks.GroupBy(m => m.Day.Date).ToDictionary(g => g.Key, g => g.OrderBy(m => m.Start).First());

        // The standard as a share, 8 of 10 giving 0.8; null when either number is missing or not
        // positive, so a standard routine never warns.
        double? standard = outOf is > 0 && done is > 0 ? done.Value / (double)outOf.Value : null;
        var calendar = new List<CalendarWeek>();
        // Counting w down draws the oldest week first, ending with the week that holds today.
        for (var w = weeks - 1; w >= 0; w--)
        {
            DateTime start = monday.AddDays(-7 * w);
            List<Day> days = Enumerable.Range(0, 7).Select(i => start.AddDays(i))
                .Select(d => new Day(d, byDay.GetValueOrDefault(d))).ToList();
            var marked = days.Count(d => d.Mark is not null);
            var met = days.Count(d => d.Mark is { Miss: null });
            // A week with no marks never warns. Every-mark weeks warn on any miss; otherwise the
            // week's own done share is compared with the standard, so 3 of 4 (0.75) warns against
            // 0.8.
            bool warn = marked > 0 && (priority == MyPlanRoutinePriority.EveryMark
                ? met < marked
                : standard is not null && (double)met / marked < standard.Value);
            calendar.Add(new CalendarWeek(
                start.ToString("d MMM", nz),
                days,
                marked == 0 ? "–" : $"{met}/{marked}",
                warn));
        }
        return calendar;
    }

    /// <summary>The (who, words) pairs for the "who prompted" list.</summary>
    public static IReadOnlyList<(string Who, string Words)> ByWho(
        IReadOnlyList<ApptRoutineMarkDto> marks)
    {
        // Marks with no By share the "No shift" group, sorted by size and then by name with an
        // ordinal compare so ties keep a fixed order.
        return marks.GroupBy(m => m.By ?? "No shift")
            .OrderByDescending(g => g.Count()).ThenBy(g => g.Key, StringComparer.Ordinal)
            .Select(g =>
            {
                List<ApptRoutineMarkDto> m = g.ToList();
                // The short "no one on" wording is used only when every mark in the group is
                // NoShift; a mix falls through to the full count.
                if (g.Key == "No shift"
                    && m.All(x => x.Miss == RoutineMissKind.NoShift))
                {
                    return ("No shift", $"{m.Count} {(m.Count == 1 ? "time" : "times")} with no one on");
                }
                string words = $"Done {m.Count(x => x.Miss is null)} of {m.Count}";
                int notDone = m.Count(x => x.Miss == RoutineMissKind.NotDone);
                int notAnswered = m.Count(x => x.Miss == RoutineMissKind.NotAnswered);
                if (notDone > 0) words += $" · {notDone} not done";
                if (notAnswered > 0) words += $" · {notAnswered} not answered";
                return (g.Key, words);
            })
            .ToList();
    }

    /// <summary>The reading at the top of the history.</summary>
    /// <param name="Due">The times recorded.</param>
    /// <param name="Done">Recorded as done.</param>
    /// <param name="NotDone">Recorded as not done.</param>
    /// <param name="NotAnswered">Recorded as not answered.</param>
    /// <param name="NoShift">Recorded outside a shift.</param>
    public sealed record Totals(
        int Due, int Done, int NotDone, int NotAnswered, int NoShift);

    /// <summary>One day of the calendar, with its time where there is one.</summary>
    /// <param name="Date">The day.</param>
    /// <param name="Mark">Its time, when recorded.</param>
    public sealed record Day(DateTime Date, ApptRoutineMarkDto? Mark);

    /// <summary>One Monday–Sunday week of <see cref="Day"/>s.</summary>
    /// <param name="Label">The week's Monday, as it reads on the page.</param>
    /// <param name="Days">Seven days.</param>
    /// <param name="Score">Done of recorded, for large type; <c>–</c> when none.</param>
    /// <param name="Warn">Whether the week fell short of the routine's rule.</param>
    public sealed record CalendarWeek(
        string Label, IReadOnlyList<Day> Days, string Score, bool Warn);
}
