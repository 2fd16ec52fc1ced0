namespace Raldalio.Client.Appointments;

using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Enums;
using Raldalio.Core.Roster;

/// <summary>
/// The figures for the Routines page of the appointments side panel: the days of the week shown, the day's windows and
/// routines, and what was recorded against them, over the same RoutineRules the roster runs on.
/// </summary>
public static class PanelRoutines
{
    public const string NoneOnDay = "No routines on this day.";

    private static CultureInfo En => RosterView.En;

    /// <summary>The page title – the client's name and the page, like the page title.</summary>
    public static string Title(string clientName) => clientName + " · routines";

    /// <summary>What the page says when the client has no routines at all – the mockup's clRoutinesEmpty.</summary>
    public static string NoRoutines(string firstName) =>
        (firstName.Length > 0 ? firstName : "This client") + " has no routines in their plan.";

    /// <summary>
    /// The day shown: the one chosen if it is in the week shown, else the one today when today is in the week shown, else the
    /// Monday. What ChosenDay does with the page's two days.
    /// </summary>
    public static DateTime DayFor(DateTime? chosen, DateTime anchor, DateTime today)
    {
        DateTime monday = RosterView.WeekStart(anchor);
        // The week runs from the Monday up to but not including the next Monday, and only the date
        // part of a day is compared.
        bool InWeek(DateTime d) => d.Date >= monday && d.Date < monday.AddDays(7);

        // A chosen day outside the week falls back to today, and today outside the week falls back
        // to the Monday, so the day shown always lies in the week of the anchor.
        return chosen is { } c && InWeek(c) ? c.Date : (InWeek(today) ? today.Date : monday);
    }

    /// <summary>
    /// The seven days of the week shown, with what goes on each tip – Checkin's ClPanelRoutineDayTabs, over the six counts the
    /// mockup's per-day figure carries plus how many routines the day has.
    /// </summary>
    public static IReadOnlyList<PanelDayTab> DayTabs(DateTime anchor, DateTime chosen, DateTime today, IReadOnlyList<ApptRoutineDayDto> week)
    {
        DateTime monday = RosterView.WeekStart(anchor);

        // Each tab carries the day's first letter, so Tuesday and Thursday both show "T" and tell
        // apart only by their tips.
        return [.. Enumerable.Range(0, 7).Select(i => monday.AddDays(i)).Select(d => new PanelDayTab(
            d,
            d.ToString("ddd", En).Substring(0, 1),
            DayTip(d, week.FirstOrDefault(w => w.Date.Date == d)),
            d == today.Date,
            d == chosen.Date))];
    }

    /// <summary>The tip on a day, at a glance – the name of the day, and a line of what goes on it (ClPanelRoutineDayTip).</summary>
    public static string DayTip(DateTime day, ApptRoutineDayDto? counts)
    {
        string tip = day.ToString("ddd d MMM", En);
        // A null count and a zero total both leave the tip as the bare date, so a day with no
        // routines never lists zero buckets.
        if (counts is not { Total: > 0 })
        {
            return tip;
        }

        // Each bucket is added only when it is above zero, in a fixed order: for example 3
        // routines with 1 not covered and 2 done reads "Tue 8 Jul · 3 routines · 1 not covered · 2
        // done".
        tip += $" · {counts.Total} {(counts.Total == 1 ? "routine" : "routines")}";
        if (counts.NotCovered > 0)
        {
            tip += $" · {counts.NotCovered} not covered";
        }

        if (counts.Done > 0)
        {
            tip += $" · {counts.Done} done";
        }

        if (counts.NotDone > 0)
        {
            tip += $" · {counts.NotDone} not done";
        }

        if (counts.NotRecorded > 0)
        {
            tip += $" · {counts.NotRecorded} not recorded yet";
        }

        return tip;
    }

    /// <summary>The date under the heading on the Routines page – "Today · Wed 9 Jul", or the day alone (ClRoutinesDateLine).</summary>
    public static string DateLine(DateTime day, DateTime today)
    {
        return (day.Date == today.Date ? "Today · " : "") + day.ToString("ddd d MMM", En);
    }

    /// <summary>
    /// The day's count of answered and unanswered – "2 of 3 answered", "All answered", "None answered yet" – or null when nothing
    /// is timed that day. Windows are worked out against the day shown, and PRN ones stand apart (ClPanelRoutineSummary).
    /// </summary>
    public static string? Summary(IEnumerable<ApptRoutineWindowDto> windows)
    {
        List<ApptRoutineItemDto> items = [.. Timed(windows)];

        // A day whose timed routines give Parts a null result still reads "Not recorded yet", and
        // a day with no timed routines gives null, so the page can leave the line out.
        return items.Count == 0 ? null : RoutineRules.Parts(items.Select(i => i.State)) ?? "Not recorded yet";
    }

    /// <summary>The day's answers in order, for the day tabs' marks – one per timed routine (ClPanelRoutineStrip).</summary>
    public static IReadOnlyList<string> Strip(IEnumerable<ApptRoutineWindowDto> windows)
    {
        return [.. Timed(windows).Select(i => StateKey(i.State))];
    }

    /// <summary>The routines that are worked to a time – the ones the day's count means (ClRoutinesTimed).</summary>
    private static IEnumerable<ApptRoutineItemDto> Timed(IEnumerable<ApptRoutineWindowDto> windows)
    {
        // A window with no start is not worked to a time, and its routines, the PRN ones, count
        // toward neither the summary nor the strip.
        return windows.Where(w => w.Start is not null).SelectMany(w => w.Items);
    }

    /// <summary>The class a routine's row is coloured by (ClPanelRoutine.CssClass).</summary>
    public static string StateKey(RoutineItemState s) => s switch
    {
        RoutineItemState.Done => "done",
        RoutineItemState.NotDone => "notdone",
        RoutineItemState.At_Risk => "risk",
        RoutineItemState.Due => "due",
        RoutineItemState.Not_Recorded => "unrec",
        RoutineItemState.Planned => "planned",
        _ => "prn",
    };

    /// <summary>The mark beside a routine – a tick, a cross, a warning, a dash or an open circle.</summary>
    public static string Glyph(RoutineItemState s) => s switch
    {
        RoutineItemState.Done => "✓",
        RoutineItemState.NotDone => "✕",
        RoutineItemState.At_Risk => "!",
        RoutineItemState.Prn => "–",
        _ => "○",
    };

    /// <summary>The two-word priority on a routine, the page showing it as a word since a glyph did not register (ClPanelRoutine.Pri and PriTitle).</summary>
    public static (string Pri, string PriTitle) Priority(MyPlanRoutinePriority p)
    {
        string word = MyPlanDisplay.Badge(p);
        // The short form is the badge's first word, and the whole badge becomes the hover title.
        return (word.Split(' ')[0], word);
    }

    /// <summary>One routine on a page, its what and who (ClPanelRoutine).</summary>
    public static PanelRoutine Routine(ApptRoutineItemDto i, ApptRoutineWindowDto w)
    {
        (string pri, string priTitle) = Priority(i.Priority);
        return new PanelRoutine(StateKey(i.State), Glyph(i.State), i.Name, pri, priTitle, ByLine(i, w));
    }

    /// <summary>
    /// One window on a page, its heading tag worked out here – "Later", "Open now", "No shift" or "Closed" – and the shifts
    /// that cover it when it is worked to a time (ClPanelRoutineWindow).
    /// </summary>
    public static PanelWindow Window(ApptRoutineWindowDto w)
    {
        (string tag, string tagClass) = w.State switch
        {
            RoutineWindowState.Later => ("Later", "later"),
            RoutineWindowState.Open_Now => ("Open now", "now"),
            RoutineWindowState.No_Cover_Rostered => ("No shift", "gap"),
            RoutineWindowState.Closed => ("Closed", "closed"),
            _ => ((string?)null, (string?)null),
        };

        // Both ends, or the window is not worked to a time – what cover needs and the planner offers it for.
        (DateTime, DateTime)? timed = w.Start is { } s && w.End is { } e ? (s, e) : null;
        // Cover is worded only for windows with both a start and an end; an untimed window gets no
        // cover line, even when it has no shifts.
        string? covers = !timed.HasValue ? null : w.Cover.Count == 0
            ? "No shift that does routines"
            : string.Join(" · ", w.Cover.Select(c => (c.WorkerName.Trim() + " " + RosterView.Span(c.Start, c.End)).Trim()));

        return new PanelWindow(
            w.Label,
            timed.HasValue ? RosterView.Span(timed.Value.Item1, timed.Value.Item2) : null,
            tag,
            tagClass,
            covers,
            w.State == RoutineWindowState.No_Cover_Rostered,
            [.. w.Items.Select(i => Routine(i, w))]);
    }

    /// <summary>The line under a routine's name – what was recorded, who is to do it, or why nobody can (ClPanelRoutine.ByLine).</summary>
    public static string? ByLine(ApptRoutineItemDto i, ApptRoutineWindowDto w)
    {
        // At risk reads differently when shifts cover the window, since the shifts are there but
        // none is left in it, from when nobody covers it at all.
        return i.State switch
        {
            RoutineItemState.Done or RoutineItemState.NotDone => Answer(i, first: true),
            RoutineItemState.Planned when i.By is { } v => Visit(v),
            RoutineItemState.Due => "Due" + (i.DueBy is { } d ? " by " + RosterView.Clock(d) : "")
                + (i.By is { } v ? " · " + Visit(v) : ""),
            RoutineItemState.At_Risk => w.Cover.Count > 0
                ? "No shift left in the window"
                : "Nobody is rostered to do it",
            RoutineItemState.Not_Recorded => i.By is { } v ? "Not recorded yet · " + Visit(v) : "No shift in the window",
            _ => null,
        };
    }

    /// <summary>What was recorded against a routine, and the carer to whom – told on the Checkin surface's line, Pay section and day page (ClPanelRoutineAnswer).</summary>
    public static string? Answer(ApptRoutineItemDto i, bool first)
    {
        // A free-text note is shown only for the Other reason; every other reason uses its set
        // wording, and no reason at all reads "Not done".
        string done = i.State == RoutineItemState.Done ? "Done" :
            (i.Reason == RoutineNotDoneReason.Other && !string.IsNullOrWhiteSpace(i.Note)
                ? "Not done: " + i.Note!.Trim()
                : i.Reason is { } r ? RoutineCheckOut.ReasonWords(r) : "Not done");

        // With first set, only the carer's first name is shown; otherwise the whole name, trimmed.
        string? worker = i.AnsweredBy is { Length: > 0 } n ? (first ? n.Split(' ', StringSplitOptions.RemoveEmptyEntries)[0] : n.Trim()) : null;
        string? at = i.AnsweredAt is { } a ? "at " + RosterView.Clock(a) : null;

        // Name and time are each left out when missing, and with neither the line is the answer
        // alone, with no trailing separator.
        string by = string.Join(" ", new[] { worker, at }.Where(x => x is not null));
        return by.Length == 0 ? done : done + " · " + by;
    }

    private static string Visit(ApptRoutineCoverDto v)
    {
        // A blank worker name leaves the times alone, with no leading space.
        string? name = v.WorkerName.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        string times = RosterView.Span(v.Start, v.End);
        return name is null ? times : name + " " + times;
    }

    /// <summary>The day's figure in the buckets the day shows – how many routines would fail to cover, the input to PlannerForecast.NotCoveredOn.</summary>
    public static int NotCoveredOn(ApptRoutinesDto d)
    {
        // The week's figure for the day is preferred; the count of timed at risk routines is used
        // only when the week holds no entry for that date.
        return d.Week.FirstOrDefault(w => w.Date.Date == d.Date.Date)?.NotCovered
            ?? Timed(d.Windows).Count(i => i.State == RoutineItemState.At_Risk);
    }

    /// <summary>The tip on the count box – how many there are with no shift to do them, for a hover; null at zero (PlannerForecast.CountTip).</summary>
    public static string? CountTip(int notCovered)
    {
        // A zero or negative count gives no tip, so nothing shows on hover.
        return notCovered <= 0 ? null : $"{notCovered} with no shift to do {(notCovered == 1 ? "it" : "them")}";
    }

    /// <summary>
    /// Today's routines as the Today page takes them, or null when there are none to read – the feed carries only the ones due
    /// today, so the null is a client with nothing to read (TodayPage.CardAsync).
    /// </summary>
    public static PanelTodayCard? Today(ApptRoutinesDto d, int most = 6)
    {
        List<ApptRoutineItemDto> items = [.. Timed(d.Windows)];
        if (items.Count == 0)
        {
            return null;
        }

        // The strip keeps every timed routine even though the list is cut to most items; for
        // example, 9 routines with most 6 show 6 rows and "+3 more".
        return new PanelTodayCard(
            Summary(d.Windows),
            items.Any(i => i.State == RoutineItemState.At_Risk) ? "warn" : null,
            [.. items.Select(i => i.State).Select(StateKey)],
            [.. items.Take(most).Select(i => new PanelTodayItem(StateKey(i.State), Glyph(i.State), i.Name))],
            items.Count > most ? $"+{items.Count - most} more" : null);
    }
}
