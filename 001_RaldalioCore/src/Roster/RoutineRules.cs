using Raldalio.Core.Enums;
using Raldalio.Core.Plan;

namespace Raldalio.Core.Roster;

/// <summary>
/// The planner's routines: small chores (a pill, a wash, a warm
/// drink) that belong to a time of day. Lays a client's day of them
/// out against the visits that cover it, and says how it reads.
/// </summary>
public static class RoutineRules
{
    /// <summary>
    /// How routines read when nothing about them has been recorded.
    /// </summary>
    public const string NotRecordedYet = "Not recorded yet";

    public sealed record Routine(
        int Id,
        string Name,
        MyPlanPreferredTime When,
        MyPlanDaysOfWeek Days,
        MyPlanRoutinePriority Priority,
        MyPlanPreferredTime? Until = null)
    {
        /// <summary>
        /// Normalised end of the window; routines with equal When and Last share one window.
        /// </summary>
        public MyPlanPreferredTime? Last => RoutineWindows.Normal(When, Until);
    }

    public sealed record Visit(
        string Key,
        string WorkerName,
        DateTime Start,
        DateTime End,
        int? WorkerId = null);

    public sealed record Recorded(
        int RoutineId,
        DateTime? WindowStart,
        RoutineOutcome Outcome,
        RoutineNotDoneReason? Reason,
        string? Note,
        int WorkerId,
        string? ByName,
        DateTime At);

    public sealed record Item(
        Routine Routine,
        RoutineItemState State,
        DateTime? DueBy,
        Visit? By,
        Recorded? Record = null);

    public sealed record Window(
        MyPlanPreferredTime When,
        string Label,
        DateTime? Start,
        DateTime? End,
        RoutineWindowState? State,
        IReadOnlyList<Visit> Cover,
        IReadOnlyList<Item> Items,
        MyPlanPreferredTime? Until = null);

    public sealed record DayCounts(
        int Total,
        int NotCovered,
        int NotRecorded,
        int Done = 0,
        int NotDone = 0);

    /// <summary>The routines a visit faces: how many, how many are still to do, and whether a must-do is open.</summary>
    public sealed record VisitRoutines(
        int Total,
        int DueCount,
        bool MustOpen,
        IReadOnlyList<Item> ToDo);

    /// <summary>One client's windows, for putting several clients together.</summary>
    public sealed record ClientWindows(
        string FirstName,
        IReadOnlyList<Window> Windows);

    public sealed record MergedItem(Item Item, string? Whose);

    /// <summary>
    /// A window shared by several clients, each item saying whose it
    /// is. Its Window keeps the details of the first window in the
    /// group, so it does not belong to any one client's plan.
    /// </summary>
    public sealed record MergedWindow(
        Window Window,
        IReadOnlyList<MergedItem> Items);

    public static (DateTime Start, DateTime End)? Span(
        MyPlanPreferredTime when, DateTime date)
        => Span(when, null, date);

    public static (DateTime Start, DateTime End)? Span(
        MyPlanPreferredTime when, MyPlanPreferredTime? until, DateTime date)
        => RoutineWindows.Hours(when, until) is { } span
            ? (date.Date.AddHours(span.From),
                date.Date.AddHours(span.To))
            : null;

    public static (DateTime Start, DateTime End)? Span(Routine r, DateTime date)
        => Span(r.When, r.Until, date);

    /// <summary>
    /// A null window start is never in a span.
    /// </summary>
    public static bool InSpan(DateTime? windowStart, DateTime start, DateTime end)
        => windowStart is { } s && s >= start && s < end;

    public static bool OnDay(MyPlanDaysOfWeek days, DateTime date)
        => (days & DayOf(date)) != 0;

    /// <summary>
    /// Any value that is none of Monday to Saturday maps to Sunday.
    /// </summary>
    private static MyPlanDaysOfWeek DayOf(DateTime date) => date.DayOfWeek switch
    {
        DayOfWeek.Monday => MyPlanDaysOfWeek.Monday,
        DayOfWeek.Tuesday => MyPlanDaysOfWeek.Tuesday,
        DayOfWeek.Wednesday => MyPlanDaysOfWeek.Wednesday,
        DayOfWeek.Thursday => MyPlanDaysOfWeek.Thursday,
        DayOfWeek.Friday => MyPlanDaysOfWeek.Friday,
        DayOfWeek.Saturday => MyPlanDaysOfWeek.Saturday,
        _ => MyPlanDaysOfWeek.Sunday,
    };

    /// <summary>
    /// Whether a shift does routines: a visit for routines that is
    /// staffed and not missed.
    /// </summary>
    public static bool DoesRoutines(
        WorkCategory? category, bool staffed, bool missed, ShiftState state,
        VisitOutcome? shiftOutcome, VisitOutcome? clientOutcome)
        => ForRoutines(category, state, shiftOutcome, clientOutcome) && staffed && !missed;

    /// <summary>
    /// Whether this is a visit a worker makes, and goes ahead: care or
    /// sitting, not removed, and going ahead for the shift and the
    /// client alike.
    /// </summary>
    public static bool ForRoutines(
        WorkCategory? category, ShiftState state,
        VisitOutcome? shiftOutcome, VisitOutcome? clientOutcome)
        => category is WorkCategory.Support or WorkCategory.Sleepover
            && state != ShiftState.Removed
            && WentAhead(shiftOutcome) && WentAhead(clientOutcome);

    /// <summary>Unset means the visit went ahead as planned.</summary>
    private static bool WentAhead(VisitOutcome? outcome)
        => outcome is null || OutcomeRules.HasCut(outcome);

    /// <summary>
    /// The client's day, laid out in order. Pure: the caller reads the
    /// routines, the visits of the day, and the answers recorded; what
    /// follows turns them into windows.
    /// </summary>
    public static IReadOnlyList<Window> Day(
        DateTime date,
        IEnumerable<Routine> routines,
        IEnumerable<Visit> visits,
        DateTime now,
        IEnumerable<Recorded>? recorded = null)
    {
        var day = date.Date;
        // Priority then Id gives a stable order for the items in each window.
        var today = routines
            .Where(r => OnDay(r.Days, day))
            .OrderBy(r => r.Priority)
            .ThenBy(r => r.Id)
            .ToList();
        var cover = visits.ToList();
        var answers = recorded?.ToList() ?? [];

        var result = new List<Window>();
        // The windows most people plan their day by come first; a
        // routine with no time of its own comes after them.
        foreach (var (when, last) in today
            .Select(r => (r.When, r.Last))
            .Distinct()
            .OrderBy(k => k.When == MyPlanPreferredTime.AsNeeded)
            .ThenBy(k => (int)k.When).ThenBy(k => RoutineWindows.Hours(k.When, k.Last)?.To ?? 0))
        {
            var due = today.Where(r => r.When == when && r.Last == last).ToList();
            var label = RoutineWindows.Label(when, last);
            if (Span(when, last, day) is not { } span)
            {
                result.Add(new Window(when, label, null, null, null, [],
                    due.Select(r => Answered(new Item(r, RoutineItemState.AsNeeded, null, null),
                        answers.Where(a => a.RoutineId == r.Id && a.WindowStart is null && a.At.Date == day)))
                        .ToList()));
                continue;
            }
            // Visits that merely touch an edge, ending at the start or starting at the end, do not
            // cover the window.
            var touching = cover.Where(v => v.Start < span.End && v.End > span.Start)
                .OrderBy(v => v.Start).ToList();
            var (state, dueBy, by) = ItemState(span.Start, span.End, touching, now);
            var items = due.Select(r => Answered(new Item(r, state, dueBy, by),
                answers.Where(a => a.RoutineId == r.Id && InSpan(a.WindowStart, span.Start, span.End))))
                .ToList();
            var closed = now >= span.End;
            var later = now < span.Start;
            var unfilled = items.Any(i => i.State == RoutineItemState.NotCovered);
            // Closed wins over NoVisit, and NoVisit over Later, so a past window never reads as
            // uncovered and a future window with a gap reads NoVisit.
            result.Add(new Window(when, label, span.Start, span.End,
                closed ? RoutineWindowState.Closed : unfilled ? RoutineWindowState.NoVisit
                    : later ? RoutineWindowState.Later : RoutineWindowState.OpenNow,
                touching, items, last));
        }
        return result;
    }

    /// <summary>
    /// The answer that goes with this routine, if anybody gave one:
    /// the earliest Done, or failing that the latest Not done.
    /// </summary>
    private static Item Answered(Item item, IEnumerable<Recorded> answers)
    {
        var list = answers.ToList();
        // A Done wins over any number of Not done answers, whatever their times; among several
        // Done the first one recorded is kept.
        var answer = list.Where(a => a.Outcome == RoutineOutcome.Done).OrderBy(a => a.At).FirstOrDefault()
            ?? list.Where(a => a.Outcome == RoutineOutcome.NotDone).OrderByDescending(a => a.At).FirstOrDefault();
        return answer is null ? item
            : item with { State = answer.Outcome == RoutineOutcome.Done ? RoutineItemState.Done : RoutineItemState.NotDone,
                DueBy = null, Record = answer };
    }

    /// <summary>
    /// Done and Not done come from an answer, not a computation: the
    /// computation ends at NotRecorded.
    /// </summary>
    public static bool IsAnswered(RoutineItemState state)
        => state is RoutineItemState.Done or RoutineItemState.NotDone;

    private static (RoutineItemState State, DateTime? DueBy, Visit? By) ItemState(
        DateTime start, DateTime end, IReadOnlyList<Visit> cover, DateTime now)
    {
        // After the window closes every item without an answer reads NotRecorded, whether or not a
        // visit covered it; By is the earliest touching visit, or null.
        if (now >= end) return (RoutineItemState.NotRecorded, null, cover.FirstOrDefault());
        // Coverage from now on, not from the start: a visit that has
        // already ended no longer covers what is left of the window.
        var from = now > start ? now : start;
        // A visit ending exactly at from does not count, since End must be later than from.
        if (cover.FirstOrDefault(v => v.End > from) is not { } next)
            return (RoutineItemState.NotCovered, null, null);
        // Once the window is open the routine is due by its end;
        // before that it is covered later.
        return now >= start
            ? (RoutineItemState.Due, end, next)
            : (RoutineItemState.Planned, null, next);
    }

    /// <summary>How many of the day's timed routines are in each state.</summary>
    public static DayCounts Counts(IEnumerable<Window> windows)
    {
        // Untimed windows have no state, so as-needed routines are never counted.
        var items = windows.Where(w => w.State is not null)
            .SelectMany(w => w.Items).ToList();
        return new(items.Count,
            items.Count(i => i.State == RoutineItemState.NotCovered),
            items.Count(i => i.State == RoutineItemState.NotRecorded),
            items.Count(i => i.State == RoutineItemState.Done),
            items.Count(i => i.State == RoutineItemState.NotDone));
    }

    /// <summary>
    /// The dates a shift may claim windows on: from the day before it
    /// starts through the day it ends.
    /// </summary>
    public static IEnumerable<DateTime> DaysTouched(DateTime start, DateTime end)
    {
        // A shift from 23:00 Monday to 07:00 Tuesday yields Sunday, Monday and Tuesday, so windows
        // running past midnight from the day before can be claimed.
        for (var day = start.Date.AddDays(-1); day <= end.Date; day = day.AddDays(1))
            yield return day;
    }

    /// <summary>
    /// The timed windows of a day that a visit overlaps, in order.
    /// </summary>
    public static IReadOnlyList<Window> Overlapped(
        IEnumerable<Window> windows, DateTime start, DateTime end)
        => windows.Where(w => w.Start is { } s && w.End is { } e && s < end && e > start)
            .OrderBy(w => w.Start).ToList();

    /// <summary>
    /// The windows with only the visits the viewer may name; the
    /// numbers and the states are not changed, only who the rows name.
    /// </summary>
    public static IReadOnlyList<Window> Told(
        IEnumerable<Window> windows, Func<Visit, bool> mayName)
        => windows.Select(w => w with
        {
            Cover = w.Cover.Where(mayName).ToList(),
            Items = w.Items.Select(i =>
            {
                // An answer on a visit they may name stays with its
                // names; one on a visit they may not keeps its
                // timestamp and count, and whose it was is gone.
                var named = i.By is not { } by || mayName(by) ? i : i with { By = null };
                // The recorded name stays only if a visit the viewer may name was made by the same
                // worker; a record with no matching visit loses its name too.
                if (named.Record is not { } rec || w.Cover.Any(v =>
                    v.WorkerId == rec.WorkerId && mayName(v)))
                    return named;
                return named with { Record = rec with { ByName = null } };
            }).ToList()
        }).ToList();

    /// <summary>
    /// What a visit faces: the routines of the windows it overlaps,
    /// those still to do, and whether a must-do is open. Null where
    /// nothing was due.
    /// </summary>
    public static VisitRoutines? ForVisit(IReadOnlyList<Window> overlapped)
    {
        var items = overlapped.SelectMany(w => w.Items).ToList();
        if (items.Count == 0) return null;
        var toDo = items.Where(i => i.State is RoutineItemState.Planned
            or RoutineItemState.Due).ToList();
        // Must-do items still open now or with no cover count; ones covered later do not.
        var mustOpen = items.Any(i => i.Routine.Priority == MyPlanRoutinePriority.MustDo
            && i.State is RoutineItemState.Due or RoutineItemState.NotCovered);
        return new(items.Count, toDo.Count, mustOpen, toDo);
    }

    /// <summary>
    /// The banner over a day: its words, and whether a must-do needs
    /// attention. A must-do that nobody covers comes before all else.
    /// </summary>
    public static (string Text, bool Needed) Summary(
        IReadOnlyCollection<Item> items)
    {
        if (items.Any(i => i.Routine.Priority == MyPlanRoutinePriority.MustDo
            && i.State == RoutineItemState.NotCovered))
            return ("Must do at risk", true);
        var text = Parts(items.Select(i => i.State));
        var needed = items.Any(i => i.Routine.Priority == MyPlanRoutinePriority.MustDo
            && i.State == RoutineItemState.NotDone);
        // With only NotRecorded items, or none, the banner reads as nothing recorded and never
        // asks for attention, even for must-dos.
        return text is null ? (NotRecordedYet, false) : (Text: text, needed);
    }

    /// <summary>
    /// The counts phrased for the banner, such as "2 to do · 1 done".
    /// One phrase per state; a state with nothing in it is left out.
    /// Not recorded ones are added only when there is something else
    /// to say. Null when there is nothing to say.
    /// </summary>
    public static string? Parts(IEnumerable<RoutineItemState> states)
    {
        var all = states.ToList();
        var parts = new List<string>();
        void Add(int n, string words) { if (n > 0) parts.Add($"{n} {words}"); }
        Add(all.Count(s => s is RoutineItemState.Planned or RoutineItemState.Due), "to do");
        Add(all.Count(s => s == RoutineItemState.NotCovered), "not covered");
        Add(all.Count(s => s == RoutineItemState.Done), "done");
        Add(all.Count(s => s == RoutineItemState.NotDone), "not done");
        // Not recorded alone gives null, which Summary turns into its default text.
        if (parts.Count == 0) return null;
        Add(all.Count(s => s == RoutineItemState.NotRecorded), NotRecordedYet.ToLowerInvariant());
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// Several clients' days as one: windows at the same time become
    /// one window, ordered by when they start, and each item says whose
    /// it is when there is more than one client.
    /// </summary>
    public static IReadOnlyList<MergedWindow> Merge(
        IReadOnlyList<ClientWindows> clients)
    {
        // With a single client no item names its owner.
        var one = clients.Count == 1;
        return clients
            .SelectMany((c, i) => c.Windows.Select(w => (Client: i, Window: w)))
            .GroupBy(x => (x.Window.When, x.Window.Until, x.Window.Start))
            .OrderBy(g => g.Key.Start ?? DateTime.MaxValue)
            .Select(g =>
            {
                var w = g.First().Window;
                // One client with no visit makes the shared window one with no visit.
                var state = g.Any(x => x.Window.State == RoutineWindowState.NoVisit)
                    ? RoutineWindowState.NoVisit : w.State;
                // One visit covering several clients' windows reads as one
                // visit, once.
                var cover = g.SelectMany(x => x.Window.Cover)
                    .DistinctBy(v => v.Key).OrderBy(v => v.Start).ToList();
                // The same routine, in the same state, for several clients
                // becomes one item; a client with it twice keeps two.
                var items = g
                    .SelectMany(x => x.Window.Items.Select(item => (x.Client, Item: item,
                        Name: item.Routine.Name.Trim().ToLowerInvariant())))
                    .GroupBy(x => (x.Client, x.Name, x.Item.Routine.Priority, x.Item.State))
                    .SelectMany(same => same.Select((x, nth) => (x.Client, x.Item, x.Name, Nth: nth)))
                    .GroupBy(x => (x.Name, x.Item.Routine.Priority, x.Item.State, x.Nth))
                    .Select(byName =>
                    {
                        var several = byName.Select(x => x.Client).Distinct().OrderBy(i => i).ToList();
                        // Items in a group share name, priority, state and nth occurrence, so the
                        // first client's item stands for all; its Id and Record are that client's
                        // only.
                        return new MergedItem(byName.First().Item,
                            one ? null
                                : Whose(several.Select(i => clients[i].FirstName).ToList(), clients.Count));
                    })
                    .OrderBy(m => m.Item.Routine.Priority).ToList();
                return new MergedWindow(w with
                {
                    State = state, Cover = cover, Items = items.Select(m => m.Item).ToList()
                }, items);
            }).ToList();
    }

    /// <summary>
    /// Who a routine is of: the names joined with commas, or "all n"
    /// once every one of three or more clients has it.
    /// </summary>
    private static string Whose(IReadOnlyList<string> names, int clients)
        => names.Count == clients && clients >= 3
            ? $"all {clients}"
            : string.Join(", ", names);
}
