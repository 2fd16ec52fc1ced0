using Raldalio.Core.Enums;
using Raldalio.Core.Plan;
using Raldalio.Core.Time;

using System.Globalization;

namespace Raldalio.Core.Roster;

// ---------------------------------------------------------------------------
// RoutineMisses.
//
// The routine worklist at the desk: every occasion a routine fell in a span of
// days whose window has closed, with whether it was handled. An occasion is the
// routine and the day it fell on. A check-out made against a window answers
// for the occasion whose window holds it. An as-needed routine's answer has no
// window and counts for the day it was given on.
//
// A handled answer clears the occasion. Otherwise it is marked as not done
// when any answer was recorded, not answered when a shift covered its window,
// and no shift when none did.
// ---------------------------------------------------------------------------
public static class RoutineMisses
{
    /// <summary>
    /// Whether an answer clears the occasion. A Done counts; so does a
    /// "someone else did it", and, for an as-needed routine, a "not needed".
    /// Everything else leaves the occasion standing.
    /// </summary>
    public static bool Handled(RoutineRules.Recorded a, bool asNeeded) =>
        a.Outcome == RoutineOutcome.Done
        || a.Reason == RoutineNotDoneReason.SomeoneElseDid
        || (asNeeded && a.Reason == RoutineNotDoneReason.NotNeeded);

    /// <summary>
    /// Whether a routine is marked on every day it falls, answered or not:
    /// any routine with a time, and an as-needed routine only when it is a
    /// Must Do.
    /// </summary>
    public static bool DueDaily(RoutineRules.Routine r) =>
        r.When != MyPlanPreferredTime.AsNeeded
        || r.Priority == MyPlanRoutinePriority.MustDo;

    /// <summary>
    /// The occasions in days (from..to) whose window has closed by `now`,
    /// each with its answers and the shifts that covered it. An as-needed
    /// routine that is not due daily is only listed on a day it was answered.
    /// Ordered by window start, then priority, then routine. The days are
    /// taken whole.
    /// </summary>
    public static IReadOnlyList<Mark> Over(
        IReadOnlyList<RoutineRules.Routine> routines,
        IReadOnlyCollection<RoutineRules.Visit> visits,
        IReadOnlyCollection<RoutineRules.Recorded> recorded,
        DateTime from,
        DateTime to,
        DateTime now)
    {
        // Holds every occasion listed, cleared ones too; the name does not limit it to misses.
        var missed = new List<Mark>();
        // Answers are grouped once by routine so each occasion scans only its own routine's
        // answers.
        var byRoutine = recorded.ToLookup(a => a.RoutineId);
        // Whole days are walked from from.Date to to.Date inclusive, so from's and to's times of
        // day are ignored, and a span with to before from lists nothing.
        for (var day = from.Date; day <= to.Date; day = day.AddDays(1))
            foreach (var r in routines.Where(r => RoutineRules.OnDay(r.Days, day)))
            {
                // An as-needed routine's answers carry no window, so they are matched by the day
                // they were given instead of by window.
                var asNeeded = r.When == MyPlanPreferredTime.AsNeeded;
                var (start, end) = RoutineRules.Span(r, day)
                    ?? (day, day.AddDays(1));   // no window: the whole day
                // An occasion is judged only after its window closes. A window ending at 14:00 is
                // skipped while now is 13:59 and listed from 14:00 on, so an open window is never
                // reported as missed.
                if (now < end) continue;        // window not closed yet
                // A window check-out names its window, so membership is the
                // test; one with no window answers for the day it was given.
                var answers = byRoutine[r.Id].Where(a => asNeeded
                    ? a.WindowStart is null && a.At.Date == day
                    : RoutineRules.InSpan(a.WindowStart, start, end)).ToList();
                // Only an answered day lists an optional as-needed routine, so a quiet day never
                // shows as a miss. A Must Do as-needed routine is listed every day, and a day with
                // no answer counts against it.
                if (asNeeded && !DueDaily(r) && answers.Count == 0) continue;

                // An occasion is listed whatever its outcome; MarkOf decides between a clear and
                // each kind of miss.
                missed.Add(MarkOf(r, day, start, end, asNeeded, answers, visits));
            }

        // Priority and routine id break ties between occasions whose windows open at the same
        // moment, so the order stays stable from one run to the next.
        return missed
            .OrderBy(m => m.Start)
            .ThenBy(m => m.Routine.Priority)
            .ThenBy(m => m.Routine.Id)
            .ToList();
    }

    /// <summary>
    /// Builds one occasion. Cover is set on both paths so a visit's view of the occasion survives a
    /// clear.
    /// </summary>
    private static Mark MarkOf(
        RoutineRules.Routine r, DateTime day, DateTime start, DateTime end,
        bool asNeeded, IReadOnlyList<RoutineRules.Recorded> answers,
        IReadOnlyCollection<RoutineRules.Visit> visits)
    {
        // The visits whose time overlaps the occasion's window.
        var cover = visits
            .Where(v => v.Start < end && v.End > start)
            .OrderBy(v => v.Start).ToList();

        // The earliest answer that handled the occasion clears it.
        var cleared = answers.Where(a => Handled(a, asNeeded))
            .OrderBy(a => a.At).FirstOrDefault();
        // A cleared occasion carries no per-shift lines, so AgainstShift and AgainstWorker never
        // list it; Cover is still set so OnShift can show the clearing answer to every covering
        // visit.
        if (cleared is not null) return new Mark(r, day, start, end, asNeeded, null, cleared, Array.Empty<Tagged>()) { Cover = cover };

        // Otherwise the latest answer recorded stands for the occasion.
        var reported = answers.OrderByDescending(a => a.At).FirstOrDefault();
        // The order matters: a recorded answer makes it NotDone even when no shift covered the
        // window, and NoShift is left only when there is neither an answer nor a covering visit.
        var kind = reported is not null ? RoutineMissKind.NotDone
            : cover.Count > 0          ? RoutineMissKind.NotAnswered
            : RoutineMissKind.NoShift;
        // Each covering visit gets its own worker's latest answer. A worker with two covering
        // visits shows the same answer on both, and a visit whose worker gave none carries a null
        // answer.
        var shifts = cover
            .Select(v => new Tagged(v, answers
                .Where(a => a.WorkerId == v.WorkerId)
                .OrderByDescending(a => a.At).FirstOrDefault()))
            .ToList();
        return new Mark(r, day, start, end, asNeeded, kind, reported, shifts) { Cover = cover };
    }

    /// <summary>
    /// The occasions left standing that the given visit covered, each with
    /// that visit's own latest answer.
    /// </summary>
    public static IReadOnlyList<(Mark Mark, Tagged Shift)> AgainstShift(
        IEnumerable<Mark> marks, string key) =>
        marks.Where(m => !m.Hit)
             .SelectMany(m => m.Shifts.Where(s => s.Visit.Key == key).Select(s => (m, s)))
             .ToList();

    /// <summary>
    /// Every occasion the given visit covered, with the answer that stands on
    /// it: the clearing answer when the occasion was handled, otherwise the
    /// visit's own latest answer (null when it gave none).
    /// </summary>
    public static IReadOnlyList<(Mark Mark, RoutineRules.Recorded Answer)> OnShift(
        IEnumerable<Mark> marks, string key) =>
        marks.Where(m => m.Cover.Any(v => v.Key == key))
             .Select(m => (m, m.Hit ? m.Answer : m.Shifts.FirstOrDefault(s => s.Visit.Key == key)?.Answer))
             .ToList();

    /// <summary>
    /// The occasions left standing that a given worker's shifts covered, each
    /// with that shift's own latest answer.
    /// </summary>
    public static IReadOnlyList<(Mark Mark, Tagged Shift)> AgainstWorker(
        IEnumerable<Mark> marks, int workerId) =>
        marks.Where(m => !m.Hit)
             .SelectMany(m => m.Shifts.Where(s => s.Visit.WorkerId == workerId).Select(s => (m, s)))
             .ToList();

    /// <summary>The occasion's state in words.</summary>
    public static string StateWords(Mark m) => m.Miss switch
    {
        null => "Done",
        RoutineMissKind.NotDone => "Not done",
        RoutineMissKind.NotAnswered => "Not answered",
        _ => "No shift",
    };

    /// <summary>A shift's own line.</summary>
    public static string ShiftWords(Tagged t) => Said(t.Answer);

    /// <summary>
    /// A recorded answer in words: the worker's own note for an "Other"
    /// reason when she wrote one, else the reason's words, else plain
    /// "Not done". Null is no answer at check-out.
    /// </summary>
    public static string Said(RoutineRules.Recorded? answer)
    {
        // A null answer means the worker checked out without answering this routine.
        if (answer is not { } a) return "Not answered at check-out";

        // An "Other" reason with a blank note falls through to the reason's own words rather than
        // printing an empty note.
        return a.Reason == RoutineNotDoneReason.Other && !string.IsNullOrWhiteSpace(a.Note)
            ? "Not done: " + a.Note.Trim()
            : a.Reason is { } reason
            ? "Not done: " + RoutineCheckOut.ReasonWords(reason)
            : "Not done";
    }

    /// <summary>
    /// The marks condensed to one line: how many since the first day, on how
    /// many shifts, and by whom. Null for fewer than two.
    /// </summary>
    public static string? Summary(IReadOnlyList<Mark> missed, string kind = "Must do routines")
    {
        // One miss is left to its own line; a summary needs at least two.
        if (missed.Count < 2) return null;

        // Day names and months are always worded in en-NZ, whatever the machine's culture.
        var n = CultureInfo.GetCultureInfo("en-NZ");
        var since = missed.Min(m => m.Day).ToString("ddd d MMM", n);
        var first = $"{missed.Count} {kind} missed since {since}";

        // Shifts come only from uncleared marks, since cleared ones carry none. A visit covering
        // several misses counts once in the shift total, and names keep the order of their first
        // shift's start.
        var chains = missed.SelectMany(m => m.Shifts).OrderBy(s => s.Visit.Start).ToList();
        var units = chains.Select(s => s.Visit.Key).Distinct().Count();
        // No covering shift among the misses, as when every miss is NoShift, so the line ends at
        // the count.
        if (units == 0) return first;

        var workers = chains.Select(s => s.Visit.WorkerName)
                            .Where(x => !string.IsNullOrWhiteSpace(x))
                            .Distinct().ToList();
        var who = $"{first}, on {units} shift{(units == 1 ? "" : "s")}";
        // Beyond three workers only the first two are named. With five names this reads "A, B and
        // 3 more".
        return workers.Count switch
        {
            0 => who,
            1 => who + ": " + workers[0],
            2 => $"{who}: {workers[0]} and {workers[1]}",
            3 => $"{who}: {workers[0]}, {workers[1]} and {workers[2]}",
            _ => $"{who}: {workers[0]}, {workers[1]} and {workers.Count - 2} more",
        };
    }

    /// <summary>
    /// The occasion worded for the page's lines: the day, and the routine's
    /// time label unless it is as-needed.
    /// </summary>
    public static string WhenWords(Mark m)
    {
        var n = CultureInfo.GetCultureInfo("en-NZ");
        var day = m.Day.ToString("ddd d MMM", n);
        return m.AsNeeded ? day : day + ", " + RoutineWindows.Label(m.Routine.When, m.Routine.Until);
    }

    /// <summary>A covering visit with its worker's latest answer for the occasion.</summary>
    public sealed record Tagged(RoutineRules.Visit Visit, RoutineRules.Recorded? Answer);

    /// <summary>
    /// One occasion. A null Miss is a clear: done, "someone else did it", or
    /// (for an as-needed routine only) not needed.
    /// </summary>
    public sealed record Mark(
        RoutineRules.Routine Routine,
        DateTime Day,           // the occasion's local day
        DateTime Start,         // its window's start
        DateTime End,           // and close
        bool AsNeeded,          // its window is the day, not a clock
        RoutineMissKind? Miss,  // null is a clear
        RoutineRules.Recorded? Answer,
        IReadOnlyList<Tagged> Shifts)
    {
        /// <summary>
        /// Hit means the occasion was cleared, not that it was missed.
        /// </summary>
        public bool Hit => Miss is null;

        /// <summary>
        /// The visits whose time overlaps the occasion's window, by start.
        /// </summary>
        public IReadOnlyList<RoutineRules.Visit> Cover { get; init; } = Array.Empty<RoutineRules.Visit>();
    }
}
