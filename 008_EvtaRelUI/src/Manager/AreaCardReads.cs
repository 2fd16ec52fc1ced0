/*
 * Builds the figures for the communications and forms cards: ReadComms maps a card key to the read
 * that produces its AreaFigure, or to null when the key is not one of these cards. The to-do cards
 * start from CommsToDoListAllAsync, split into rows that are the caller's own work and rows
 * waiting on someone else. The forms cards start from the forms list read under one shared key and
 * narrowed to the caller's teams. Each read fills a headline number, a summary line, an alert
 * flag, labelled counts and rows. Small static helpers format names and ages, and compute step
 * sizes, week labels, tick values and percentages.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Client.Forms;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    private const int ThreadsListed = 5;
    private const double AnnualLeaveBuiltUpWeeks = 4d;
    private const int PeopleHistoryLimit = 60;
    private const string NoCaseload = "You have no caseload.";
    private const string ResKindHouseNotes = "House notes";
    private const string ResKindAbsence = "Absence";
    private const string ResKindMoveIn = "Move-in checklist";
    private const string ResKindMaintenance = "Maintenance";
    private const string ResKindHazardReview = "Hazard review";
    private const string ResKindFireSafety = "Fire safety";
    private const string ResStateOverdue = "Overdue";
    private const string RosterNoTeam = "You lead no team on the roster.";

    /// <summary>
    /// Gives null rather than a percentage when planned is zero or negative, so there is no
    /// division by zero. Math.Round rounds halves to even, so 62.5 gives 62.
    /// </summary>
    private static int? HoursTrendPct(double rostered, double planned) =>
        planned > 0 ? (int?)Math.Round(100 * rostered / planned) : null;

    /// <summary>
    /// Rounds a rough step up to 1, 2, 5 or 10 times a power of ten. For 37 the power is 10 and the
    /// fraction 3.7, so the result is 50. For 0.3 the power is 0.1 and the fraction 3, so the
    /// result is 0.5.
    /// </summary>
    private static double HoursTrendStep(double rough)
    {
        // Log10 has no real value at zero or below, so those inputs fall back to a step of 1.
        if (rough <= 0)
        {
            return 1;
        }
        double tenth = Math.Pow(10, Math.Floor(Math.Log10(rough)));
        double fraction = rough / tenth;
        return (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * tenth;
    }

    /// <summary>
    /// Labels the first week, and any week whose month differs from the week before, as day and
    /// short month. Every other week gets only its day number, so 24 Feb, 3 Mar, 10 Mar become "24
    /// Feb", "3 Mar", "10".
    /// </summary>
    private static List<string> RosterWeekLabels(IReadOnlyList<DateTime> weeks) =>
        [.. weeks.Select((w, i) => i == 0 || w.Month != weeks[i - 1].Month ? w.ToString("d MMM") : w.Day.ToString())];

    private static List<double> RosterWeekTicks(double top)
    {
        // Takes the first divisor that leaves at most six ticks, or 25000 when none does. For a
        // top of 40, the divisors 1, 2 and 5 give more than six, and 10 gives four.
        int divisor = (new[] { 1, 2, 5, 10, 25, 50, 100, 250, 500, 1000, 2500, 5000, 10000 }.FirstOrDefault(d => top / d <= 6, 25000));
        // Ticks run from one divisor up to the largest multiple not above top: 10, 20, 30, 40 for
        // a top of 40. A top of zero gives no ticks.
        return [.. Enumerable.Range(1, (int)(top / divisor)).Select(i => (double)(i * divisor))];
    }

    /// <summary>
    /// Floors rather than rounds, so 2 of 3 gives 66, and a total of zero gives 0.
    /// </summary>
    private static int TrainingShare(int n, int total) => total > 0 ? (int)Math.Floor(100.0 * n / total) : 0;

    /// <summary>
    /// Only the matching arm runs, so calling this starts the one read that card needs. Null tells
    /// the caller the key is not a comms or forms card.
    /// </summary>
    private Task<AreaFigure>? ReadComms(string card, IRaldalioApiClient api) => card switch
    {
        "to-do-list-by-kind" => ToDoListByKindAsync(api),
        "to-do-list-ageing" => ToDoListAgeingAsync(api),
        "to-do-list-new" => ToDoListNewAsync(api),
        "to-do-list-with-reviewer" => ToDoListWithReviewerAsync(api),
        "forms-open" => FormsOpenAsync(api),
        "forms-overdue" => MissedAtRiskAsync(api),
        "forms-incidents" => FormsIncidentsAsync(api),
        "forms-hazards" => FormsHazardsAsync(api),
        "forms-staff-injuries" => FormsStaffInjuriesAsync(api),
        "forms-complaints" => FormsComplaintsAsync(api),
        "forms-mine" => FormsMineAsync(api),
        "forms-drafts" => FormsDraftsAsync(api),
        "surveys-open" => SurveysOpenAsync(api),
        "comms-my-broadcasts" => CommsBroadcastsAsync(api),
        "comms-sends" => CommsSendsAsync(api),
        "comms-undeliverable" => CommsUndeliverableAsync(api),
        "comms-booked" => CommsBookedAsync(api),
        "threads" => ThreadsAsync(api),
        "feedback-mine" => FeedbackMineAsync(api),
        "feedback-to-answer" => FeedbackToAnswerAsync(api),
        _ => null,
    };

    private async Task<List<ToDoListRow>> CommsToDoListWorkAsync(IRaldalioApiClient api) =>
        [.. (await CommsToDoListAllAsync(api)).Where(ToDoListRows.IsWork)];

    private static string CommsToDoListTitle(ToDoListRow row) =>
        string.IsNullOrWhiteSpace(row.Client) ? row.What : $"{row.What} · {row.Client}";

    private static string CommsToDoListNote(ToDoListRow row) =>
        string.IsNullOrWhiteSpace(row.Record) ? row.AgeLabel : $"{row.Record} · {row.AgeLabel}";

    /// <summary>
    /// Kinds missing from TileOrder sort after every listed kind. The ThenBy on the key then orders
    /// them by name.
    /// </summary>
    private static int CommsTileIndex(string tile)
    {
        int index = Array.IndexOf(ToDoListRows.TileOrder, tile);
        return index >= 0 ? index : int.MaxValue;
    }

    private async Task<AreaFigure> ToDoListByKindAsync(IRaldalioApiClient api)
    {
        var work = await CommsToDoListWorkAsync(api);
        var subs = ToDoListRows.TileSubs(work, null);
        var kinds = work.GroupBy(ToDoListCardKinds.KindOf).OrderBy(g => CommsTileIndex(g.Key)).ThenBy(g => g.Key).ToList();
        int urgent = work.Count(r => r.Urgent);
        // OrderByDescending is stable, so when kinds tie on size, the one earlier in tile order is
        // named.
        var biggest = kinds.OrderByDescending(g => g.Count()).FirstOrDefault();
        return new AreaFigure(
            N(work.Count),
            biggest == null ? "Nothing waiting for you." : $"In {Plural(kinds.Count, "kind", "kinds")}. Most in {biggest.Key}: {N(biggest.Count())}.",
            urgent > 0)
        {
            Counts = new EquatableArray<AreaCount>([
                new AreaCount("waiting", N(work.Count), false),
                new AreaCount("kinds", N(kinds.Count), false),
                new AreaCount("urgent", N(urgent), urgent > 0)]),
            Rows = [.. kinds.Select(g => new AreaRow(g.Key + " · " + N(g.Count()), subs.GetValueOrDefault(g.Key), g.Any(r => r.Urgent)))],
            Empty = "Nothing waiting for you.",
        };
    }

    private async Task<AreaFigure> ToDoListAgeingAsync(IRaldalioApiClient api)
    {
        var rows = await CommsToDoListWorkAsync(api);
        // Undated rows have no meaningful age, so they stay out of every band. They are reported
        // separately through the undated count below.
        var work = rows.Where(r => r.Dated).ToList();
        // Age bands are inclusive at both ends. This count equals the 7 to 30 band plus the over
        // 30 band.
        int aWeek = work.Count(r => r.AgeDays >= 7);
        // DefaultIfEmpty keeps Max from throwing when no row is dated, so the oldest age reads 0.
        int most = work.Select(r => r.AgeDays).DefaultIfEmpty(0).Max();

        int band(int low, int high)
        {
            return work.Count(r => r.AgeDays >= low && r.AgeDays <= high);
        }
        int month = band(7, 30), far = work.Count(r => r.AgeDays > 30);
        int undated = rows.Count - work.Count;
        return new AreaFigure(
            N(aWeek),
            (work.Count == 0 ? "Nothing dated is waiting for you." : aWeek == 0 ? "Nothing has waited a week or more." : Plural(aWeek, "thing has", "things have") + " waited a week or more.") + (undated > 0 ? " " + Plural(undated, "row", "rows") + " with no date left out." : ""),
            aWeek > 0)
        {
            // The singular label is used only when the oldest row is exactly one day old.
            Counts = new EquatableArray<AreaCount>([
                new AreaCount("a week or more", N(aWeek), aWeek > 0),
                new AreaCount(most == 1 ? "day for the oldest" : "days for the oldest", N(most), false)]),
            Rows = work.Count == 0 ? [] : [
                new AreaRow("Today, or not yet due · " + N(band(0, 0)), null, false),
                new AreaRow("1 to 6 days · " + N(band( 1, 6)), null, false),
                new AreaRow("7 to 30 days · " + N(month), null, month > 0),
                new AreaRow("Over 30 days · " + N(far), null, far > 0)],
            Empty = "Nothing waiting for you.",
        };
    }

    private async Task<AreaFigure> ToDoListWithReviewerAsync(IRaldalioApiClient api)
    {
        // Oldest Since comes first, so the rows that have waited longest head the list.
        var rows = (await CommsToDoListAllAsync(api)).Where(r => !ToDoListRows.IsWork(r)).OrderBy(r => r.Since).ToList();
        // Payments and forms are matched on exact What text. Any other wording lands in the
        // "other" count, which is the remainder.
        int payments = rows.Count(r => r.What == "Payment information awaiting review");
        int forms = rows.Count(r => r.What == "Followed form");
        return new AreaFigure(
            N(rows.Count),
            rows.Count == 0 ? "Nothing you sent is waiting on anyone." : Plural(rows.Count, "thing", "things") + " you sent, with someone else.",
            false)
        {
            Counts = new EquatableArray<AreaCount>([
                new AreaCount("payment information", N(payments), false),
                new AreaCount("forms", N(forms), false),
                new AreaCount("other", N(rows.Count - payments - forms), false)]),
            Rows = [.. rows.Select(r => new AreaRow(CommsToDoListTitle(r), CommsToDoListNote(r), r.Dated && r.AgeDays >= 7))],
            Empty = "Nothing you sent is waiting on anyone.",
        };
    }

    /// <summary>
    /// Every forms card here reads the list under the same "forms-list" key, through
    /// CommsTeamFormsAsync.
    /// </summary>
    private Task<List<FormListRowDto>> CommsFormsAsync(IRaldalioApiClient api) =>
        Shared("forms-list", api.GetFormsAsync);

    private async Task<List<FormListRowDto>> CommsTeamFormsAsync(IRaldalioApiClient api) =>
        [.. (await CommsFormsAsync(api)).Where(f => InTeams(f.TeamIds))];

    private static bool CommsFormOpen(FormListRowDto f) => FormsCentreRules.IsOpen(f);

    private static string CommsWait(DateTime? since) => FormsCentreRules.Age(since, NzClock.Now);

    private static string CommsFormName(FormListRowDto f) =>
        string.IsNullOrEmpty(f.Reference) ? f.TypeName : f.TypeName + " " + f.Reference;

    /// <summary>
    /// Counts whole calendar days between the date parts, so 23:59 yesterday is one day. Future
    /// times clamp to 0, and a null time is also 0.
    /// </summary>
    private static int CommsDaysSince(DateTime? at) => at is { } value ? Math.Max(0, (Today - value.Date).Days) : 0;

    private static string CommsDaysAgo(DateTime? at)
    {
        int days = CommsDaysSince(at);
        // Because a null time counts as 0 days, it reads "today".
        return days switch { 0 => "today", 1 => "1 day ago", _ => N(days) + " days ago" };
    }

    private async Task<AreaFigure> FormsOpenAsync(IRaldalioApiClient api)
    {
        var forms = await CommsTeamFormsAsync(api);
        // Overdue forms come first, then urgent ones, then the longest waiting. A form with
        // neither WaitingSince nor SubmittedAt sorts last through DateTime.MaxValue.
        var open = forms.Where(CommsFormOpen).OrderByDescending(f => f.Overdue).ThenByDescending(f => f.Urgent).ThenBy(f => f.WaitingSince ?? f.SubmittedAt ?? DateTime.MaxValue).ToList();
        int waiting = open.Count(f => f.Overdue);
        int urgent = open.Count(f => f.Urgent);
        // The oldest form named in the summary is picked among overdue forms only. With none
        // overdue, the summary stops after the overdue count.
        var oldest = open.Where(f => f.Overdue).MinBy(f => f.WaitingSince);
        return new AreaFigure(N(open.Count), open.Count == 0 ? "No form is open." : N(waiting) + " overdue" + (oldest == null ? "." : $", oldest waiting {CommsWait(oldest.WaitingSince)} ({CommsFormName(oldest)})."), waiting > 0)
        {
            Counts = new EquatableArray<AreaCount>(
                [
                    new AreaCount("open", N(open.Count), false),
                    new AreaCount("overdue", N(waiting), waiting > 0),
                    new AreaCount("urgent", N(urgent), urgent > 0),
                ]
            ),
            Rows = [.. open.Select(f => new AreaRow(f.Status + " · " + CommsFormName(f), f.SubjectId is not null ? (string.IsNullOrEmpty(f.SubjectName) ? "A person" : f.SubjectName + " · " + CommsWait(f.WaitingSince)) : "This area · " + CommsWait(f.WaitingSince), f.Overdue || f.Urgent))],
            Empty = "No form is open.",
        };
    }

    private async Task<AreaFigure> FormsIncidentsAsync(IRaldalioApiClient api)
    {
        const int days = 30;
        var all = (await CommsTeamFormsAsync(api)).Where(f => f.TypeKey == Raldalio.Core.Forms.SystemForms.Incident).ToList();
        // The current window runs from thirty days before Today through Today, both ends
        // inclusive.
        var since = Today.AddDays(-days);
        var filed = all.Where(f => f.State != Raldalio.Core.Forms.FormRecordState.Draft && completedFor(f, since)).OrderByDescending(f => f.ClosedAt).ToList();
        // A local function can be called before its declaration, so the filter above can use it. A
        // form with no ClosedAt never counts.
        bool completedFor(FormListRowDto f, DateTime from) => f.ClosedAt is { } done && done.Date >= from && done.Date <= Today;
        // Forms in the wider window but outside the current one were closed 31 to 60 days ago. A
        // form closed 45 days ago counts here, while one closed 30 days ago counts as filed.
        int prior = all.Count(f => f.State != Raldalio.Core.Forms.FormRecordState.Draft && completedFor(f, since.AddDays(-days)) && !completedFor(f, since));
        // Counts the filed incidents that FormsCentreRules.IsOpen still reports as open.
        int open = filed.Count(CommsFormOpen);
        // The alert and the highlighted count are raised only when this window has more filed
        // incidents than the one before.
        return new AreaFigure(N(filed.Count), filed.Count == prior ? "The same as the 30 days before (" + N(prior) + ")." : filed.Count > prior ? "Up from " + N(prior) + " in the 30 days before." : "Down from " + N(prior) + " in the 30 days before.", filed.Count > prior)
        {
            Counts = new EquatableArray<AreaCount>(
                [
                    new AreaCount("last 30 days", N(filed.Count), filed.Count > prior),
                    new AreaCount("30 before", N(prior), false),
                    new AreaCount("open", N(open), false),
                ]
            ),
            Rows = [.. filed.Select(f => new AreaRow(CommsFormName(f), (f.SubjectId is not null ? (string.IsNullOrEmpty(f.SubjectName) ? "A person" : f.SubjectName) : "This area") + " · completed " + CommsDaysAgo(f.ClosedAt), false))],
            Empty = "No incident was filed in the last 30 days.",
        };
    }
}
