using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The review list's own rules: which rows still need a look, the cells and decision words of a
/// row, the pay run words, and the groupings the team list offers. The timeline list, the
/// detail holds and the route strip read their titles and pay lines from here.
/// </summary>
public static class ReviewList
{
    /// <summary>The one action a row offers.</summary>
    public enum Act { None, Approve, Change }

    /// <summary>One row's cells. In is empty and Out null where there is nothing to compare.</summary>
    public sealed record Cells(
        string When, string Rostered, string? Age, string Title, string Kind,
        string? Exception, bool ExceptionNoted, string? Said,
        string In, string? Out, bool InWarn, bool OutWarn,
        string? Leg, string? Gap, bool GapWarn, string? Km, bool KmMuted);

    /// <summary>What was decided, or what is suggested, for a row.</summary>
    public sealed record Decision(string Words, string? Line, string Tone, Act Act);

    /// <summary>One pay run's line on the team card.</summary>
    public sealed record RunLine(string? Label, string Tone, string Word, string Line);

    /// <summary>The groupings of the team list, the first the one used when none is kept.</summary>
    public static readonly IReadOnlyList<string> Groupings = ["staff", "day", "type"];

    /// <summary>A row still waiting for a reviewer.</summary>
    public static bool ToCheck(ApptReviewRowDto r) => r.Shift.Card.AwaitsReview;

    /// <summary>A row whose exceptions ask something of the manager.</summary>
    public static bool IsVariance(ApptReviewRowDto r) =>
        r.Shift.Exceptions.Any(e => !ReviewRules.InformsOnly(e.Code));

    /// <summary>Whether the row shows under the status segment ("check", "decided", "all").</summary>
    public static bool Shows(ApptReviewRowDto r, string status) => status switch
    {
        "check" => ToCheck(r),
        "decided" => !ToCheck(r),
        _ => true,
    };

    /// <summary>The kept grouping, or the first when none or an unknown one was kept.</summary>
    public static string Grouping(string? kept) =>
        kept is not null && Groupings.Contains(kept) ? kept : Groupings[0];

    /// <summary>The team list's groups, each in time order: by exception type in the review's
    /// order, by day, or by staff member.</summary>
    public static IEnumerable<List<ApptReviewRowDto>> TeamGroups(IEnumerable<ApptReviewRowDto> rows, string grouping)
    {
        var timed = rows.OrderBy(r => r.Shift.Card.Start).ThenBy(r => r.Shift.Card.Key, StringComparer.Ordinal);
        return grouping switch
        {
            "type" => timed.GroupBy(r => r.Type)
                .OrderBy(g => TypeRank(g.Key)).Select(g => g.ToList()),
            "day" => timed.GroupBy(r => r.Shift.Card.Start.Date).OrderBy(g => g.Key).Select(g => g.ToList()),
            _ => timed.GroupBy(r => r.Shift.Card.WorkerId ?? 0)
                .OrderBy(g => g.First().Shift.Card.WorkerName ?? "", StringComparer.CurrentCultureIgnoreCase)
                .Select(g => g.ToList()),
        };
    }

    static int TypeRank(string? type)
    {
        var i = type is null ? -1 : ReviewRules.TypeOrder.ToList().IndexOf(type);
        return i < 0 ? int.MaxValue : i;
    }

    /// <summary>How many different clients a shift serves.</summary>
    public static int SharedCount(ApptShiftCardDto c) => c.Clients.Select(v => v.ClientId).Distinct().Count();

    /// <summary>The title of a shift shared by several clients: their names, the third and more
    /// counted.</summary>
    public static string SharedTitle(ApptShiftCardDto c)
    {
        var names = c.Clients.Select(v => v.ClientName).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().ToList();
        return names.Count switch
        {
            0 => c.GroupName ?? "Shared shift",
            1 => names[0],
            2 => names[0] + " & " + names[1],
            _ => $"{names[0]}, {names[1]} + {names.Count - 2} more",
        };
    }

    /// <summary>A row's title: the client, the shared title when several, else the group or the
    /// kind.</summary>
    public static string Title(ApptShiftCardDto c, string? kindName) =>
        c.Clients.Count > 0
            ? (SharedCount(c) > 1 ? SharedTitle(c) : c.Clients[0].ClientName)
            : c.GroupName ?? c.MeetingTitle ?? kindName ?? "Shift";

    /// <summary>The cells of one row. <paramref name="withWorker"/> names the worker in the title;
    /// a client sees who holds the shift instead of the figures.</summary>
    public static Cells CellsOf(ApptReviewRowDto r, bool team, bool withWorker, string? kindName,
        DateTime now, ApptPayRunDto? run, bool client)
    {
        var card = r.Shift.Card;
        var title = Title(card, kindName);
        if (withWorker) title = (card.WorkerName ?? "Open shift") + " · " + title;
        var codes = r.Shift.Exceptions.Select(e => e.Code).ToList();
        var exception = r.Shift.Exceptions.Count == 0 ? null
            : string.Join(" · ", r.Shift.Exceptions.Select(e => string.IsNullOrEmpty(e.Text) ? ReviewRules.TypeOf(e.Code) : e.Text));
        var awaits = card.AwaitsReview;

        string inText = "";
        string? outText = null;
        bool inWarn = false, outWarn = false;
        if (r.Shift.Attendance is { } a)
        {
            inText = a.InAt is { } i ? "In " + RosterView.Clock(i) + Metres(a.InMetres) : "No check-in";
            outText = a.OutAt is { } o ? "Out " + RosterView.Clock(o) + Metres(a.OutMetres)
                : card.End > now ? "Still there" : "No check-out";
            inWarn = awaits && (a.InAt is null || codes.Any(c => c is ShiftException.LateIn or ShiftException.FarIn or ShiftException.NoGpsIn));
            outWarn = awaits && card.End <= now && (a.OutAt is null
                || codes.Any(c => c is ShiftException.EarlyOut or ShiftException.LateOut or ShiftException.FarOut or ShiftException.NoGpsOut));
        }
        else if (r.Shift.NeedsCheckIn && card.Start <= now)
        {
            inText = "No check-in";
            outText = card.End > now ? "Still there" : "No check-out";
            inWarn = outWarn = awaits && card.End <= now;
        }

        string? leg = null;
        if (!client && r.LegIn is { } l)
        {
            var from = r.LegFromFinish ? "From the office" : l.FromHome ? "From home"
                : r.LegFrom is { } f ? "From " + f : "Travel";
            leg = from + (l.DriveMinutes is { } m ? $" · {m} min" : "")
                + (l.Km is { } km ? " · " + km.ToString("0.0", RosterView.En) + " km" : "")
                + (l.Estimated ? " (estimated)" : "");
        }

        return new Cells(
            When: card.Start.ToString("ddd d MMM", RosterView.En),
            Rostered: RosterView.Span(card.Start, card.End),
            Age: awaits && card.End <= now ? AgeOf(now - card.End, run) : null,
            Title: title,
            Kind: kindName ?? "Shift",
            Exception: exception,
            ExceptionNoted: codes.Count > 0 && codes.All(ReviewRules.InformsOnly),
            Said: r.StaffNote ?? r.Shift.Attendance?.EarlyReason,
            In: inText, Out: outText, InWarn: inWarn, OutWarn: outWarn,
            Leg: leg,
            Gap: r.GapMinutes is { } g ? RosterView.HoursText(g / 60.0) + " gap" : null,
            GapWarn: r.GapWarn,
            Km: r.KmPaid is { } k ? k.ToString("0.0", RosterView.En) + " km" : null,
            KmMuted: r.KmPaid is 0m);
    }

    static string Metres(int? m) => m is { } v ? (v >= 1000 ? $" · {v / 1000.0:0.0} km away" : $" · {v} m") : "";

    // How long a row has waited; inside a closed period it says so instead
    static string AgeOf(TimeSpan waited, ApptPayRunDto? run) =>
        run is { State: ReviewRules.PayRunState.PayStarted } ? "Period closed"
        : waited.TotalDays >= 1 ? $"{(int)waited.TotalDays}d waiting"
        : waited.TotalHours >= 1 ? $"{(int)waited.TotalHours}h waiting"
        : "Just ended";

    /// <summary>What a row's decision column says and offers: the suggestion to approve, a shift
    /// still to finish, one that needs the reviewer's own change, or what was decided.</summary>
    public static Decision DecisionOf(ApptReviewRowDto r, bool billable, DateTime now)
    {
        var d = r.Shift;
        var card = d.Card;
        if (card.AwaitsReview)
        {
            if (card.End > now)
                return new("Not finished yet", null, "muted", Act.None);
            if (r.Suggestion is { } s)
                return new(s.Label, RosterView.HoursText(s.PaidHours) + " paid"
                    + (s.CutAt is { } cut ? " · cut at " + RosterView.Clock(cut) : ""),
                    "accent", d.CanDecide ? Act.Approve : Act.None);
            return new("Needs a decision", d.Exceptions.Count > 0 ? ReviewRules.TypeOf(d.Exceptions[0].Code) : null,
                "warn", d.CanDecide ? Act.Change : Act.None);
        }
        var words = string.IsNullOrWhiteSpace(d.Decision) ? (card.Auto ? "Approved automatically" : "Approved") : d.Decision;
        var by = d.ApprovedByName is { Length: > 0 } name
            ? name + (d.ApprovedAt is { } at ? " · " + at.ToString("d MMM", RosterView.En) : "")
            : null;
        if (billable && r.InvoiceState is { } inv)
            by = (by is null ? "" : by + " · ") + (inv == VisitInvoiceState.Invoiced ? "Invoiced" : "Not invoiced yet");
        return new(words, by, "muted", d.CanChange && !d.Locked ? Act.Change : Act.None);
    }

    /// <summary>The pay run a time falls in.</summary>
    public static ApptPayRunDto? RunOf(IEnumerable<ApptPayRunDto> runs, DateTime at) =>
        runs.FirstOrDefault(p => at.Date >= p.Start.Date && at.Date <= p.End.Date);

    /// <summary>A pay run state's word.</summary>
    public static string Word(ReviewRules.PayRunState state) => ReviewRules.Words(state);

    /// <summary>A pay run state's tone: "open", "closing", "locked" once pay started, else "future".</summary>
    public static string Tone(ReviewRules.PayRunState state) => state switch
    {
        ReviewRules.PayRunState.Open => "open",
        ReviewRules.PayRunState.Closing => "closing",
        ReviewRules.PayRunState.PayStarted => "locked",
        _ => "future",
    };

    /// <summary>A pay run's factual line: its dates, state and pay day.</summary>
    public static string Line(ApptPayRunDto run) =>
        run.Start.ToString("d MMM", RosterView.En) + " – " + run.End.ToString("d MMM", RosterView.En)
        + " · " + Word(run.State) + " · pay day " + run.PayDay.ToString("ddd d MMM", RosterView.En);

    /// <summary>A pay run's heading in the timeline list: what is still to check, and when a
    /// closed run pays it.</summary>
    public static string HeadingLine(ApptPayRunDto run, int stillToCheck, string? paidLateIn) =>
        stillToCheck == 0 ? "Nothing left to check"
        : run.State == ReviewRules.PayRunState.PayStarted
            ? $"{stillToCheck} still to check · paid late, in {paidLateIn ?? "the next pay run"}"
            : $"{stillToCheck} to check before pay day " + run.PayDay.ToString("ddd d MMM", RosterView.En);

    /// <summary>The team card's line per pay run that the rows fall in; the label shows only when
    /// there is more than one.</summary>
    public static IEnumerable<RunLine> CardRuns(IReadOnlyList<ApptPayRunDto> runs, IEnumerable<ApptReviewRowDto> rows, DateTime now)
    {
        var list = rows.ToList();
        var shown = runs.Where(p => list.Any(r => RunOf([p], r.Shift.Card.Start) is not null)
                                    || (now.Date >= p.Start.Date && now.Date <= p.End.Date)).ToList();
        foreach (var run in shown)
        {
            var still = list.Count(r => ToCheck(r) && RunOf([run], r.Shift.Card.Start) is not null);
            yield return new(shown.Count > 1 ? run.Label : null, Tone(run.State), Word(run.State),
                HeadingLine(run, still, null));
        }
    }

    /// <summary>The undo bar after approving: how many, and how many of them are paid late.</summary>
    public static string ApprovedBar(int approved, int late) =>
        approved + (approved == 1 ? " shift approved" : " shifts approved")
        + (late > 0 ? $" · {late} paid late" : "");

    /// <summary>The key to open after a decision: the next one still to check after the decided
    /// row in screen order, else the nearest before it, else none.</summary>
    public static string? NextToCheck(IReadOnlyList<string> order, string was, IEnumerable<string> toCheck)
    {
        var open = toCheck.ToHashSet(StringComparer.Ordinal);
        open.Remove(was);
        var at = order.ToList().IndexOf(was);
        if (at < 0) return order.FirstOrDefault(open.Contains);
        return order.Skip(at + 1).FirstOrDefault(open.Contains)
               ?? order.Take(at).Reverse().FirstOrDefault(open.Contains);
    }

    /// <summary>A day's or group's figures: shifts, hours and what is still to check; with day
    /// figures, the km paid.</summary>
    public static IEnumerable<string> DayFigures(IReadOnlyList<ApptReviewRowDto> rows, ApptReviewDayFiguresDto? day)
    {
        var hours = rows.Sum(r => RosterView.Hours(r.Shift.Card.Start, r.Shift.Card.End));
        yield return rows.Count + (rows.Count == 1 ? " shift · " : " shifts · ") + RosterView.HoursText(hours);
        var late = rows.Count(ToCheck);
        if (late > 0) yield return late + " to check";
        if (day is not null) yield return day.KmPaid.ToString("0.0", RosterView.En) + " km paid";
    }

    /// <summary>The hold of a shift still to decide after its pay period closed: its head, and the
    /// reviewer's line.</summary>
    public static (string Pay, string Paid)? PayHold(ApptShiftDetailDto d) =>
        d.Card.AwaitsReview && (d.Locked || d.Card.Fenced)
            ? ("Pay period closed", "Decide it now and it is paid late, in "
                + (d.PaidLateIn ?? "the next pay run") + ".")
            : null;

    /// <summary>The line of a change paid after its period closed, or null when none was.</summary>
    public static string? PaidLateLine(ApptShiftDetailDto d) =>
        string.IsNullOrEmpty(d.PaidLateIn) ? null : "Changed after the pay period closed · paid late, in " + d.PaidLateIn;

    /// <summary>What an edit behind the pay fence does to pay.</summary>
    public static string FencePayLine(ApptShiftDetailDto d) =>
        (d.PayRun is { } run ? "Pay period " + run.Label : "Its pay period") + " is closed. A change is paid late, in "
        + (d.PaidLateIn ?? "the next pay run") + ", and approves the shift again.";
}
