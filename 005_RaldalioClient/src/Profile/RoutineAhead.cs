using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Plan;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Profile;

/// <summary>
/// Every time a routine comes due over the next two weeks against the shifts actually on, and the
/// weekly pattern it rests on. All plain data and relative dates, so the routines page, the roster
/// mock, and its tests share it.
///
/// Day: Monday is day one throughout.
/// </summary>
public static class RoutineAhead
{
    public static readonly IReadOnlyList<string> DayHeads = ["Mon", "Tue", "Wed", "Thu", "Fri", "Sat", "Sun"];

    static readonly System.Globalization.CultureInfo En = NzCulture.Nz;

    /// <summary>The times in the <paramref name="roster"/> that fall on <paramref name="days"/> within
    /// the routine's window, in day order, gaps included. Times already over at
    /// <paramref name="now"/> are left out.</summary>
    public static IReadOnlyList<Due> Times(MyPlanPreferredTime when, MyPlanDaysOfWeek days, ApptRoutineRosterDto roster, DateTime now, MyPlanPreferredTime? until = null)
    {
        var found = new List<Due>();
        for (var day = roster.From.Date; day <= roster.To.Date; day = day.AddDays(1))
        {
            if (!RoutineRules.OnDay(days, day)) continue;
            var anytime = when == MyPlanPreferredTime.Any;
            // When Span gives no window, the whole calendar day from midnight to midnight is used.
            var (start, end) = RoutineRules.Span(when, until, day) ?? (day, day.AddDays(1));
            // A time whose window has already ended is dropped. A time that has started but not
            // yet ended is kept.
            if (end <= now) continue;
            // Every shift on that day that overlaps the window, not only the first.
            var on = roster.Shifts.Where(s => s.Start < end && s.End > start).OrderBy(s => s.Start).ToList();
            found.Add(new Due(day, start, end, anytime, on));
        }
        return found;
    }

    /// <summary>One sentence for the row and the mock: "Fri 15 May, early in the morning" or
    /// "Fri 15 May, 6am to 9pm" for a fixed window ("Any time" leads with the day alone).</summary>
    public static string When(Due d, MyPlanPreferredTime when, MyPlanPreferredTime? until = null)
        => d.Day.ToString("ddd d MMM", En)
           + (d.AsNeeded ? "" : ", " + RoutineWindows.Label(when, until));

    /// <summary>The row under the time on the portal and the mock: the worker and the hours of a
    /// single shift ("name, 7am to 3pm"), the workers of several shifts, or "No one rostered" when
    /// no one is.</summary>
    public static string Who(Due d)
    {
        if (d.Gap) return "No one rostered";
        if (d.On.Count == 1)
        {
            var s = d.On[0];
            return $"{s.WorkerName}, {Clock(s.Start)} to {Clock(s.End)}";
        }
        // Several shifts: the same worker named once.
        return string.Join(", ", d.On.Select(s => s.WorkerName).Distinct());
    }

    /// <summary>The chips for the client's page: the next time the routine comes due and who works
    /// it, then the days grouped by who is rostered, then the days with no one.</summary>
    /// <param name="days">The routine's own days; with none set there is a single chip asking for
    /// them.</param>
    public static IReadOnlyList<Chip> Chips(IReadOnlyList<Due> times, MyPlanPreferredTime when, MyPlanDaysOfWeek days, MyPlanPreferredTime? until = null)
    {
        if (days == MyPlanDaysOfWeek.None) return [new("No days set", "Pick the days it is due", Gap: true)];
        if (times.Count == 0) return [new("Nothing due", "Not in the next 2 weeks")];
        // A roster with no shifts on the routine's days at all: one chip that says so.
        if (times.All(t => t.Gap)) return [new("No shifts", "No one works " + DaysWords(times.Select(t => t.Day.DayOfWeek)) + (when == MyPlanPreferredTime.Any ? "" : " " + WindowPhrase(when, until)), Gap: true)];
        var chips = new List<Chip>();
        if (when == MyPlanPreferredTime.Any)
        {
            // A whole day to fill: when the daily need comes due, and everyone who could do it.
            var soonest = times.First(t => !t.Gap);
            // With several shifts, only the earliest one's worker is named, since On is ordered by
            // start.
            chips.Add(new("Next shift: " + soonest.Day.ToString("ddd d MMM", En), soonest.On[0].WorkerName, Next: true));
            chips.Add(new("Any shift", string.Join(", ", times.SelectMany(t => t.On).Select(s => s.WorkerName).Distinct())));
            return chips;
        }
        // Times are in day order, so the first one is the soonest still due.
        var first = times[0];
        chips.Add(new("Next: " + first.Day.ToString("ddd d MMM", En), first.Gap ? "No one rostered" : string.Join(", ", first.On.Select(s => s.WorkerName).Distinct()), Gap: first.Gap, Next: true));
        // Day groups are ordered Monday first, not by date, so the chip order does not depend on
        // which weekday the roster starts on.
        var byDay = times.GroupBy(t => t.Day.DayOfWeek).OrderBy(g => MondayFirst(g.Key)).ToList();
        // The days wholly with no one rostered join one chip.
        var allGap = byDay.Where(g => g.All(t => t.Gap)).Select(g => g.Key).ToList();
        // Days with the same workers share one chip.
        foreach (var group in byDay.Where(g => g.Any(t => !t.Gap)).Select(g => new { g.Key, Who = string.Join(", ", g.SelectMany(t => t.On).Select(s => s.WorkerName).Distinct().Order()) })
                                   .GroupBy(x => x.Who).ToList())
            chips.Add(new(DaysWords(group.Select(x => x.Key)), group.Key));
        if (allGap.Count > 0) chips.Add(new(DaysWords(allGap), "No one " + WindowPhrase(when, until), Gap: true));
        // A partial gap (some of that day's times rostered) is one more line, named by the day.
        foreach (var g in times.Where(t => t.Gap && !allGap.Contains(t.Day.DayOfWeek)))
            chips.Add(new(g.Day.ToString("ddd d MMM", En), "No one rostered", Gap: true));
        return chips;
    }

    /// <summary>The one-sentence gap summary under the chips and the mock, or null when there are no
    /// gaps or nothing but gaps (the chips say those). Counts the gaps and names their days.</summary>
    public static string? GapLine(IReadOnlyList<Due> times)
    {
        var gaps = times.Where(t => t.Gap).ToList();
        // Returns null both when nothing is a gap and when everything is, so an empty list also
        // returns null.
        if (gaps.Count == 0 || gaps.Count == times.Count) return null;
        return $"{gaps.Count} of the {times.Count} times in the next 2 weeks {(gaps.Count == 1 ? "has" : "have")} no one rostered: "
             + string.Join(", ", gaps.Select(g => g.Day.ToString("ddd d MMM", En))) + ".";
    }

    /// <summary>True when there are times due and not one of them has a shift on.</summary>
    public static bool NoShifts(IReadOnlyList<Due> times)
        => times.Count > 0 && times.All(t => t.Gap);

    /// <summary>The times grouped by the Monday of their week, for the days-first grid.</summary>
    public static IReadOnlyList<Week> Weeks(IReadOnlyList<Due> times)
        => times.GroupBy(t => t.Day.AddDays(-MondayFirst(t.Day.DayOfWeek)))
                .Select(g => new Week("Week of " + g.Key.ToString("ddd d MMM", En), g.ToList())).ToList();

    /// <summary>The weekly pattern the roster repeats, in the same terms the client sets the
    /// routine: one row per time of day, one column per day of the week the roster starts in, each
    /// cell listing the repeating shifts in that window and marking the routine's own days and
    /// times.</summary>
    public static IReadOnlyList<Row> Pattern(ApptRoutineRosterDto roster, MyPlanPreferredTime when, MyPlanDaysOfWeek days, MyPlanPreferredTime? until = null)
    {
        var from = roster.From.Date;
        // Only the shifts the next week repeats, each slot once.
        var shifts = Repeating(roster);
        var rows = new List<Row>();
        // The Any row is left out because it has no fixed window to lay shifts against.
        foreach (var (when_, label, note) in PlanRoutineVocabulary.Whens.Where(w => w.Item1 != MyPlanPreferredTime.Any))
        {
            var cells = new List<Cell>();
            for (var i = 0; i < 7; i++)
            {
                // The column's date is the Monday of the roster's first week plus i. With From on
                // a Wednesday, MondayFirst gives 2, so column 0 is the Monday two days before
                // From.
                var day = from.AddDays(-MondayFirst(roster.From.DayOfWeek)).AddDays(i);
                var (start, end) = RoutineRules.Span(when_, day)!.Value;
                // A repeating shift is laid onto this column's date by keeping its time of day and
                // length. A shift that runs past midnight keeps its full length, so it can overlap
                // a window on the next day's side.
                var shifted = shifts.Where(s => MondayFirst(s.Start.DayOfWeek) == i)
                    .Select(s => { var at = day + s.Start.TimeOfDay; return (at, at + (s.End - s.Start), s.WorkerName); })
                    .Where(s => s.Item1 < end && s.Item2 > start)
                    .OrderBy(s => s.Item1).Select(s => (s.WorkerName, Clock(s.Item1) + "–" + Clock(s.Item2))).ToList();
                // A cell is the routine's own only when its weekday is one of the set days and
                // this row's window lies within the routine's when and until.
                var inWindow = RoutineRules.OnDay(days, day) && RoutineWindows.Holds(when, until, when_);
                // Marks a cell that is the routine's own time but has no repeating shift in it.
                var shown = inWindow && shifted.Count == 0;
                cells.Add(new(DayHeads[i] + " " + label + ": " + (shifted.Count == 0 ? "no one" : string.Join(", ", shifted.Select(s => s.Item1 + " " + s.Item2)))
                    + (inWindow ? ", the routine's time" : ""), inWindow, shown, shifted));
            }
            rows.Add(new(label, note, cells));
        }
        return rows;
    }

    /// <summary>Shifts in the first two weeks that the other week does not hold at the same time,
    /// length and worker: one-offs and changes to the weekly pattern. Each is marked when one of the
    /// routine's times rests on it.</summary>
    public static IReadOnlyList<Change> Changes(ApptRoutineRosterDto roster, IReadOnlyList<Due> times)
    {
        var from = roster.From.Date;
        var changes = new List<Change>();
        foreach (var s in roster.Shifts.Where(s => s.Start.Date < from.AddDays(14)).OrderBy(s => s.Start))
        {
            // A shift in the first week is compared with the same time a week later, and a shift
            // in the second week with a week earlier. Shifts before From fall through here and are
            // skipped when their partner lands outside the two weeks.
            var other = s.Start.Date < from.AddDays(7) ? s.Start.AddDays(7) : s.Start.AddDays(-7);
            // The partner date has to fall inside the two weeks shown. Without this, a shift near
            // either edge would be listed as a change only because its partner lies beyond the
            // roster.
            if (other.Date < from || other.Date >= from.AddDays(14)) continue;
            // The partner counts only when it has the same exact start, the same length and the
            // same worker. Any difference in one of these marks the shift as a change.
            if (roster.Shifts.Any(o => SameSlot(o, s, other))) continue;
            // The shift is matched by Contains on the routine's On lists, which hold entries taken
            // straight from roster.Shifts.
            var hits = times.Any(t => t.On.Contains(s));
            changes.Add(new(s.Start.ToString("ddd d MMM", En),
                $"{s.WorkerName}, {Clock(s.Start)} to {Clock(s.End)}. Not on {other.ToString("ddd d MMM", En)}.", hits));
        }
        return changes;
    }

    /// <summary>A time the way the pages say it: "7am", "7:30pm".</summary>
    public static string Clock(DateTime t)
        => (t.Minute == 0 ? t.ToString("%h", En) : t.ToString("h:mm", En)) + (t.Hour < 12 ? "am" : "pm");

    /// <summary>The days in words, Monday first: "Every day" for all seven, a run of three or more
    /// as "Mon to Fri", the rest one by one.</summary>
    public static string DaysWords(IEnumerable<DayOfWeek> days)
    {
        // Duplicates are removed before runs are found. An empty input gives an empty string.
        var order = days.Select(MondayFirst).Distinct().Order().ToList();
        if (order.Count == 7) return "Every day";
        var words = new List<string>();
        var first = 0;
        while (first < order.Count)
        {
            var last = first;
            while (last + 1 < order.Count && order[last + 1] == order[last] + 1) last++;
            // Only runs of three or more days are joined with "to": Mon, Tue, Wed gives "Mon to
            // Wed", while Mon, Tue stays "Mon, Tue".
            if (last - first >= 2)
                words.Add(DayHeads[order[first]] + " to " + DayHeads[order[last]]);
            else
                for (var i = first; i <= last; i++) words.Add(DayHeads[order[i]]);
            first = last + 1;
        }
        return string.Join(", ", words);
    }

    /// <summary>The shifts that repeat week to week with the same day, start time, length and
    /// worker, for the pattern (a one-off shows in the occurrences above, not the pattern below).</summary>
    static List<ApptRoutineCoverDto> Repeating(ApptRoutineRosterDto roster)
    {
        var from = roster.From.Date;
        return roster.Shifts.Where(s => s.Start.Date >= from && s.Start.Date < from.AddDays(7))
            .Where(s => roster.Shifts.Any(o => SameSlot(o, s, s.Start.AddDays(7))))
            .DistinctBy(s => (s.Start.DayOfWeek, s.Start.TimeOfDay, s.End - s.Start, s.WorkerName))
            .ToList();
    }

    static bool SameSlot(ApptRoutineCoverDto o, ApptRoutineCoverDto s, DateTime otherStart)
        => o.Start == otherStart && o.End - o.Start == s.End - s.Start && o.WorkerName == s.WorkerName;

    /// <summary>
    /// Maps DayOfWeek (Sunday = 0) to a Monday-first index: Monday 1 becomes 0, Sunday 0 becomes (0
    /// + 6) % 7 = 6. Every grid column, DayHeads index and week key rests on this.
    /// </summary>
    static int MondayFirst(DayOfWeek d) => ((int)d + 6) % 7;

    static string WindowPhrase(MyPlanPreferredTime when, MyPlanPreferredTime? until = null)
        => RoutineWindows.Normal(when, until) is { } fixedWindow
           && RoutineWindows.Hours(when, fixedWindow) is { } hours
            ? "from " + RoutineWindows.Clock(hours.Item1) + " to " + RoutineWindows.Clock(hours.Item2)
            : when switch
            {
                MyPlanPreferredTime.EarlyMorning => "early in the morning",
                MyPlanPreferredTime.Morning => "in the morning",
                MyPlanPreferredTime.Midday => "at midday",
                MyPlanPreferredTime.Afternoon => "in the afternoon",
                MyPlanPreferredTime.Evening => "in the evening",
                MyPlanPreferredTime.LateNight => "at night",
                _ => "on those days",
            };

    public sealed record Due(DateTime Day, DateTime Start, DateTime End, bool AsNeeded, IReadOnlyList<ApptRoutineCoverDto> On)
    {
        /// <summary>No worker covers this time.</summary>
        public bool Gap => On.Count == 0;
    }
    public sealed record Chip(string Days, string Who, bool Gap = false, bool Next = false);
    public sealed record Cell(string Aria, bool On, bool Gap, IReadOnlyList<(string Who, string Clock)> Shifts);
    public sealed record Row(string Label, string Note, IReadOnlyList<Cell> Cells);
    public sealed record Change(string Date, string What, bool Hits);
    public sealed record Week(string Label, IReadOnlyList<Due> Times);
}
