using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Dashboard.Charts;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client.Comms;
using Raldalio.Client.Funding;
using Raldalio.Core.Comms;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using Raldalio.Core.Funding;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The cards and rows on the area pages, built from the payloads the pages
/// have already read: the chart cards are prepared here, and the queue and
/// register rows are shaped from what the page has already loaded. None of
/// this does new IO.
/// </summary>
public sealed partial class AreaCardReads
{
    // ===== Client and Communications =====

    /// <summary>
    /// How the week's routine check-ins came in, for the one page-wide team its
    /// chips pick: on time, late and missed, with the headline the share on
    /// time of those that got an answer, and a foot that says where the ticks
    /// came from.
    /// </summary>
    /// <returns>The card when any row is in range.</returns>
    public static CardReading? CheckInsWeekReading(
        IReadOnlyList<CheckInsWeekRowDto> rows, int? teamId)
    {
        // Only rows whose teams fall within the page-wide team choice count. If nothing is left,
        // the card is not shown at all, rather than shown with zeroes.
        var inRange = rows.Where(r => InTeams(r.TeamIds)).ToList();
        if (inRange.Count == 0) return null;
        // The totals add up across every row in range. Rows are never averaged, so a busy team
        // weighs more than a quiet one.
        int on = inRange.Sum(r => r.OnTime), late = inRange.Sum(r => r.Late), miss = inRange.Sum(r => r.Missed),
            fromPhone = inRange.Sum(r => r.ByPhone), byManager = inRange.Sum(r => r.EnteredByManager);
        var cols = new DsChartColumn[]
        {
            new("on", on, HoursTrendBuilder.N(on), Says: "On time"),
            new("late", late, HoursTrendBuilder.N(late), Says: "Late"),
            new("missed", miss, HoursTrendBuilder.N(miss), Says: "Missed")
        };
        // The TV board count is a remainder: total ticks less phone ticks less management desk
        // ticks. For example, 40 on time, 8 late and 2 missed make 50 ticks. With 30 from the
        // phone and 12 from the desk, 8 came from a TV board. Math.Max keeps the remainder at zero
        // or above, so it never prints a negative figure. That could happen if the phone and desk
        // counts together ever exceed the three outcomes.
        string foot =
            "A routine counts as on time when it is started or marked not done within 45 minutes " +
            "of when the client's shift began; later is late. No reply for 45 minutes is missed. " +
            $"Of the ticks, {HoursTrendBuilder.N(fromPhone)} came from the phone, " +
            $"{HoursTrendBuilder.N(byManager)} were marked from the management desk, " +
            $"{HoursTrendBuilder.N(Math.Max(0, on + late + miss - fromPhone - byManager))} from a TV board, " +
            "and the rest date from before the record kept one that tells them apart.";
        // The headline share is on time over on time plus late plus missed, the same sum that
        // bounds the bars. With 40, 8 and 2 it is the share of 40 in 50.
        return new CardReading(
            "Routines done on time, this week",
            "How the day's routine check-ins are coming in",
            TeamLabels(teamId).PlusOrder("Every team"),
            $"{HoursTrendBuilder.Pct(on, on + late + miss)}%", "done on time", "trend",
            new DsLineChart("wk", cols.Where(_ => false),
                (IReadOnlyList<DsLineSeries>)[],
                Ok: true, Tag: "done on time of those got", AltText: "", Foot: foot, Wide: true) with
            {
                Mode = DsLineChartMode.Distribution, Bars = cols,
                BarTag = "got an answer · 100%",
                BarNote = $"{HoursTrendBuilder.Pct(on, on + late + miss)}% on time of those got"
            });
    }

    /// <summary>
    /// Training: how far the organisation is through what it requires, team by
    /// team, each bar split the way the matrix reports it; and underneath, which
    /// courses the team falls short on, worst first, each wearing its completion
    /// share. The shares are <see cref="AreaCardReads.TrainingShare"/>.
    /// </summary>
    public static CardReading? TrainingRequiredReadings(
        IReadOnlyList<TrainingRequiredRowDto> team, IReadOnlyList<TrainingRequiredRowDto> org,
        int? teamId)
    {
        // A team id of 0 is treated as no team, so those rows are checked against the team choice
        // the same way as unassigned rows. The card is dropped only when both the filtered team
        // rows and the organisation rows are empty.
        if (team.Where(r => InTeam(r.TeamId == 0 ? null : r.TeamId)).Count() == 0 && org.Count == 0) return null;
        var byCourse = (IReadOnlyList<TrainingRequiredRowDto> rows) => rows
            .GroupBy(r => r.CourseId)
            .Select(g => new RequiredCourse(
                g.First().CourseName,
                g.Sum(r => r.Complete), g.Sum(r => r.InProgress),
                g.Sum(r => r.Expired), g.Sum(r => r.NotStarted)))
            .Where(c => c.Total > 0)
            .OrderBy(c => c.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
        // The same team-0-as-none rule as the guard above. The two filters must stay alike, or the
        // guard and the course list will disagree.
        var teamCourses = byCourse(team.Where(r => InTeam(r.TeamId == 0 ? null : r.TeamId)).ToList());
        // The gaps: the courses where someone has not started or has expired,
        // the most outstanding first.
        var gaps = teamCourses.Where(c => c.NotStarted > 0 || c.Expired > 0)
            .OrderByDescending(c => c.NotStarted + c.Expired).ThenBy(c => c.Name)
            .ToList();
        // This second guard is still needed after the one above. The grouping drops any course
        // whose four counts add up to zero, so team rows can pass the first check and still leave
        // no courses here.
        if (teamCourses.Count == 0 && org.Count == 0) return null;
        // Every team that any required course has a picture at; the
        // organisation's own line is the last bar.
        var teams = team.GroupBy(r => (r.TeamId, r.TeamName)).ToDictionary(g => g.Key, g => byCourse(g.ToList()));
        // Only teams with at least one course that has assignments get a bar. The bars are sorted
        // by name, ignoring case, in the current culture.
        var cols = new List<DsChartColumn>();
        cols.AddRange(teams
            .Where(p => p.Value.Count > 0)
            .OrderBy(p => p.Key.TeamName, StringComparer.CurrentCultureIgnoreCase)
            .Select(p => TrainingBar(p.Value, Label: p.Key.TeamName)));
        // The organisation bar is added after the sorted team bars, so it is always last when
        // present. The foot text depends on that order.
        if (org.Count > 0) cols.Add(TrainingBar(byCourse(org), Label: "Orgwide", Org: true));
        // The card faces the team the picker names when there is one: its count
        // (how many required courses that team has), its completion, and its
        // origin the team's own page.
        bool teamFilter = teamId is int;
        // Whether a team is picked decides every label below. A team pick is any non-null id,
        // including one the rows do not contain.
        string title = teamFilter ? "Required training in the team" : "Required training across the organisation",
            sub = teamFilter
                ? "Which required courses the team falls short on, of those it must do"
                : "How far the organisation is through what its training rules require",
            scope = teamFilter
                ? $"{TeamLabel(teamId!.Value)}, {HoursTrendBuilder.Plural(teamCourses.Count, "required course", "required courses")}"
                : $"{HoursTrendBuilder.Plural(teams.Count, "team", "teams")} in the period and organisation-wide, {HoursTrendBuilder.Plural(org.Count, "required course", "required courses")}",
            count = teamFilter
                ? teamCourses.Count.ToString()
                : org.Count > 0 ? org.Count.ToString() : cols.Count.ToString(),
            unit = teamFilter
                ? HoursTrendBuilder.Plural(teamCourses.Count, "required course", "required courses")
                : org.Count > 0
                    ? HoursTrendBuilder.Plural(org.Count, "required course", "required courses")
                    : HoursTrendBuilder.Plural(cols.Count, "team", "teams");
        // The headline completion is an average of per-course shares, not a pooled share of all
        // assignments. For example, courses at 90% and 50% average to 70% whatever their sizes.
        // With no courses it shows 0. Without a team pick, the organisation rows are regrouped
        // here the same way as for their bar.
        int own = teamFilter
            ? teamCourses.Count > 0
                ? (int)Math.Round(teamCourses.Average(c => TrainingShare(c.Complete, c.Total)))
                : 0
            : org.Count > 0 && byCourse(org) is var oc && oc.Count > 0
                ? (int)Math.Round(oc.Average(c => TrainingShare(c.Complete, c.Total))) : 0;
        // The line chart gets no samples. The card is drawn entirely from Bars in distribution
        // mode, and its link goes to the team's training tab or the people training tab.
        var card = new CardReading(
            title, sub, scope, count, unit, teamFilter ? "team" : "whole organisation",
            new DsLineChart("training", Array.Empty<DsLineChart.Sample>(), [],
                Ok: true, Tag: $"{own}% complete", AltText: "",
                Foot: "Each bar is the share of required assignments complete in that team; the last, " +
                      "where there is one, is every required course there is, in every team, combined."
                ) { Bars = cols, Mode = DsLineChartMode.Distribution, Says = $"{own}% complete.",
                    Opens = teamFilter ? $"/people/teams/detail?i={teamId}&tab=training" : "/people?tab=training", Height = 150 });
        // When no course has anyone not started or expired, the card goes out without the gap
        // bars, Tell or Fact.
        if (gaps.Count == 0) return card;
        // The gaps, worst first, each bar drawn against all on the course and
        // opening the training matrix.
        int behind = gaps.Sum(c => c.NotStarted + c.Expired);
        // Each gap bar is one course, split into four parts that add up to 100% of that course's
        // total.
        var bars = gaps.Select(c =>
        {
            // This is a percentage of the course's own total. The total is never zero here,
            // because courses with a zero total were filtered out in byCourse.
            double Share(int n) => n * 100.0 / c.Total;
            // The end figure is a whole-number share used for the warning below. The part widths
            // above stay unrounded.
            int done = TrainingShare(c.Complete, c.Total);
            string says = $"{c.Name}: {done}% complete. {Plural(c.Total, "staff member needs it", "staff need it")}: " +
                $"{N(c.Complete)} complete, {N(c.InProgress)} in progress or certificate to come, " +
                $"{N(c.Expired)} expired, {N(c.NotStarted)} not started.";
            return new DsChartBar(c.Name,
                [new("done", Share(c.Complete), N(c.Complete)),
                 new("prog", Share(c.InProgress), N(c.InProgress)),
                 new("expired", Share(c.Expired), N(c.Expired)),
                 new("none", Share(c.NotStarted), N(c.NotStarted))])
            {
                // A course is flagged when fewer than 75% of its assignments are complete.
                Sub = Plural(c.Total, "staff member needs it", "staff need it"), End = $"{done}%", EndSub = "complete",
                Says = says, Opens = "/people?tab=training", Warn = done < 75
            };
        }).ToList();
        (DsChartKey Key, int Count)[] split =
        [
            (new DsChartKey(Key: "done", Label: "Complete"), teamCourses.Sum(c => c.Complete)),
            (new DsChartKey(Key: "prog", Label: "In progress"), teamCourses.Sum(c => c.InProgress)),
            (new DsChartKey(Key: "expired", Label: "Expired"), teamCourses.Sum(c => c.Expired)),
            (new DsChartKey(Key: "none", Label: "Not started"), teamCourses.Sum(c => c.NotStarted))
        ];
        // Tell counts the outstanding assignments, not started plus expired, across the gap
        // courses only. In-progress ones are not counted as short.
        card = card with { Tell = $"{HoursTrendBuilder.Plural(behind, "assignment is", "assignments are")} short across {HoursTrendBuilder.Plural(gaps.Count, "required course", "required courses")}." };
        // The Fact bar sums all four states over every team course, including courses with no
        // gaps. Its end figure repeats the averaged headline share.
        return card with
        {
            Fact = (
                "Courses behind",
                string.Join(" · ", split.Select(p => p.Item1.Label + " " + N(p.Item2))),
                Bar: new DsChartBar("Training",
                    split.Select(p => new DsChartPart(p.Item1.Key, p.Item2, N(p.Item2))).ToList())
                {
                    Sub = $"{Plural(behind, "assignment", "assignments")} not complete on a required course",
                    End = $"{own}%", EndSub = "complete"
                })
        };
    }

    private static DsChartColumn TrainingBar(IReadOnlyList<RequiredCourse> courses, string Label, bool Org = false)
    {
        // Outstanding means not started plus expired. In-progress assignments are neither complete
        // nor outstanding, so the two parts need not add up to the total.
        int total = courses.Sum(c => c.Total), done = courses.Sum(c => c.Complete),
            inProgress = courses.Sum(c => c.InProgress), expired = courses.Sum(c => c.Expired),
            none = courses.Sum(c => c.NotStarted), toDo = none + expired, pct = TrainingShare(done, total);
        string name = Org ? "Organisation-wide" : Label;
        // The column value is the outstanding count, so the bar height shows work left, not work
        // done. The long Says passed here is then replaced by the initializer's Says = name.
        return new DsChartColumn(Label, toDo,
            Says: $"{name}: {HoursTrendBuilder.Plural(courses.Count, "required course", "required courses")}, " +
                $"{pct}% complete of {HoursTrendBuilder.N(total)} assignments: " +
                $"{HoursTrendBuilder.N(done)} complete, {HoursTrendBuilder.N(toDo)} outstanding, " +
                $"{HoursTrendBuilder.N(inProgress)} in progress or certificate to come.")
        {
            Says = name,
            Stats = [new("Complete", HoursTrendBuilder.N(done)), new("Outstanding", HoursTrendBuilder.N(toDo))],
            Parts = [new("done", done, HoursTrendBuilder.N(done), $"{HoursTrendBuilder.N(done)} complete"),
                new("out", toDo, HoursTrendBuilder.N(toDo), $"{HoursTrendBuilder.N(toDo)} outstanding")],
            Opens = Org ? "/people?tab=training" : null
        };
    }

    /// <summary>
    /// What needs doing now: the area's open jobs for the page-wide team,
    /// newest first; empty when there are none.
    /// </summary>
    /// <returns>The rows; empty when there is nothing to do.</returns>
    public static IReadOnlyList<AreaRow> CommsToDoListRows(IReadOnlyList<ToDoListRow> jobs) =>
        jobs.Where(r => InTeams(r.TeamIds))
            .OrderByDescending(r => r.Added).ThenByDescending(r => r.Urgent)
            .Select(r => new AreaRow(CommsToDoListTitle(r), CommsToDoListNote(r), r.Urgent))
            .ToList();

    /// <summary>
    /// What a filed-in form is waiting on, lifted from the same list: the ones
    /// past their date, urgent, or over a week waiting on someone; the longest
    /// waiting first; quiet when nothing is wrong.
    /// </summary>
    public static IReadOnlyList<AreaRow> FormAttentionRows(IReadOnlyList<Raldalio.Application.DTOs.Forms.FormListRowDto> filed) =>
        filed.Where(f => f.Overdue || f.Urgent
                || (f.WaitingSince is { } since && CommsDaysSince(since) >= FormQueue.StaleDays))
            .OrderByDescending(f => f.Overdue).ThenByDescending(f => f.Urgent)
            .ThenBy(f => f.WaitingSince ?? DateTime.MaxValue)
            .Select(f => new AreaRow(CommsFormName(f) + (f.ClientName is { Length: > 0 } c ? " · " + c : ""),
                (f.WaitingOn is { } w ? "Waiting on " + w : f.Status)
                    + (f.WaitingSince is { } s ? " · " + CommsWait(s) : ""),
                f.Overdue || f.Urgent))
            .ToList();

    /// <summary>
    /// Who the filed-in forms are waiting on: one count per named person, the
    /// most waiting first; quiet when nothing is waiting.
    /// </summary>
    public static IReadOnlyList<AreaCount> FormsWaitingCounts(IReadOnlyList<Raldalio.Application.DTOs.Forms.FormListRowDto> filed) =>
        filed.Where(f => f.WaitingOn is { Length: > 0 })
            .GroupBy(f => f.WaitingOn!)
            .OrderByDescending(g => g.Count()).ThenBy(g => g.Key)
            .Select(g => new AreaCount(g.Key, N(g.Count()), false)).ToList();

    /// <summary>
    /// What filled-in forms a manager is being asked to read, with what the
    /// client was graded at on the form itself, the client named up front;
    /// flagged when the form is still open and urgent.
    /// </summary>
    public static IReadOnlyList<AreaRow> FormsToReadRows(IReadOnlyList<Raldalio.Application.DTOs.Forms.FormListRowDto> filed) =>
        FilingComms.FormsNeedingReadRows(filed)
            .Select(f => new AreaRow(
                ((f.Level is { Length: > 0 } l ? l : "Not graded") + " · " + (f.ClientName ?? CommsFormName(f))),
                (f.Reference ?? f.TypeName) + " · filed " + Day(f.SubmittedAt!.Value)
                + " · " + f.Status,
                CommsFormOpen(f) && f.Urgent))
            .ToList();

    /// <summary>
    /// The drafts of new form versions, lifted from the types payload's
    /// <c>DraftAt</c>/<c>DraftBy</c>/<c>DraftVersion</c>, the most recent
    /// first, named by who and when.
    /// </summary>
    public static IReadOnlyList<AreaRow> FormDraftRows(IReadOnlyList<Raldalio.Application.DTOs.Forms.FormTypeSummaryDto> types) =>
        types.Where(t => t.DraftVersion is not null)
            .OrderByDescending(t => t.DraftAt ?? DateTime.MinValue)
            .Select(t => new AreaRow(t.Name,
                $"Version {t.DraftVersion} draft"
                    + (t.DraftBy is { Length: > 0 } b ? " by " + (b == "You" ? "you" : b) : "")
                    + (t.DraftAt is { } at ? " · " + Day(at) : ""),
                false))
            .ToList();

    /// <summary>
    /// The surveys out with someone — lifted from the sendings payload's
    /// <c>Open</c> rows, a survey sent by link reading as answered by link
    /// rather than answered of sent to — soonest closing first.
    /// </summary>
    public static IReadOnlyList<AreaRow> AgetSurveyRows(IReadOnlyList<Raldalio.Application.DTOs.Forms.SurveySendRowDto> sends) =>
        sends.Where(s => s.Open)
            .OrderBy(s => s.DueOn)
            .Select(s => new AreaRow(s.Title + " · " + s.Reference,
                (s.Channel == Raldalio.Core.Forms.SurveyChannel.Link || s.SentTo == 0
                    ? N(s.Answered) + " answered by link"
                    : N(s.Answered) + " of " + N(s.SentTo) + " answered")
                + " · closes " + Day(s.DueOn),
                // Flagged when fewer than half have answered within two days
                // of closing.
                s.SentTo > 0 && s.DueOn.Date <= Today.AddDays(2) && s.Answered * 2 < s.SentTo))
            .ToList();

    /// <summary>
    /// The announcements that need watching: the ones on or scheduled, what is
    /// on first, then the ones waiting for their day, each by its end date —
    /// with a line on where each is: from, until, and how many confirmed a read
    /// when a read has to be confirmed.
    /// </summary>
    public static IReadOnlyList<AreaRow> BroadcastRows(
        IReadOnlyList<Raldalio.Application.DTOs.Comms.CommsBroadcastRowDto> broadcasts)
    {
        // Only announcements that are on now or scheduled are listed. Every other state is
        // dropped.
        bool On(CommsBroadcastRowDto b) => b.State is BroadcastState.Current or BroadcastState.Scheduled;
        // Current announcements sort before scheduled ones. Within each, they sort by end date.
        int Rank(CommsBroadcastRowDto b) => b.State is BroadcastState.Current ? 0 : 1;
        DateTime When(CommsBroadcastRowDto b) => b.UntilDate;
        // The warning is raised only when a current announcement needs reads confirmed, not
        // everyone reached has confirmed, and it ends today or tomorrow. A scheduled announcement
        // never warns.
        bool Warn(CommsBroadcastRowDto b) => b.State == BroadcastState.Current && b.ConfirmRead
            && b.Confirmed < b.Reached && b.UntilDate.Date <= Today.AddDays(1);
        return broadcasts.Where(On).OrderBy(Rank).ThenBy(When)
            .Select(b => new AreaRow(b.Title,
                (b.State == BroadcastState.Scheduled ? "From " + Day(b.FromDate) + " · " : "")
                    + (b.ConfirmRead
                    ? N(b.Confirmed) + " of " + N(b.Reached) + " confirmed"
                        + " · until " + Day(b.UntilDate)
                    : "Until " + Day(b.UntilDate)),
                Warn(b)))
            .ToList();
    }

    /// <summary>
    /// The bulk sends, recent first: by channel, how many people, what was
    /// delivered, what failed and what came back, flagged when any did not get
    /// through.
    /// </summary>
    public static IReadOnlyList<AreaRow> CommsSentRows(
        IReadOnlyList<Raldalio.Application.DTOs.Comms.CommsSendRowDto> sends)
    {
        // Every send is listed, newest first. A send is flagged as soon as one message failed to
        // deliver. The replies part appears only when there is at least one reply.
        return sends.OrderByDescending(s => s.SentAt).Select(s => new AreaRow(
            s.Reference + " " + s.LetterName,
            $"{CommsCentreRules.ChannelWord(s.Channel)} · {Plural(s.People, "person", "people")}"
                + $" · {N(s.Delivered)} delivered · {N(s.NotDelivered)} failed"
                + (s.Replies > 0 ? " · " + Plural(s.Replies, "reply", "replies") : ""),
            s.NotDelivered > 0))
            .ToList();
    }

    /// <summary>
    /// App feedback sent in that the developers have not closed: new answers
    /// first, each named plainly with the stage it is at, flagged when it was
    /// checked and not fixed.
    /// </summary>
    public static IReadOnlyList<AreaRow> FeedbackAskedRows(
        IReadOnlyList<Raldalio.Application.DTOs.Management.FeedbackSentDto> live) =>
        live.Where(r => r.Stage != FeedbackStage.SeenByDeveloper)
            .OrderByDescending(r => r.NewAnswer).ThenByDescending(r => r.SentAt)
            .ThenByDescending(r => r.Stage == FeedbackStage.CheckedNoFix)
            .Select(r => new AreaRow(
                $"#{r.Id} {Raldalio.Client.AppFeedback.FeedbackText.Title(r.Heading, r.Words)}",
                (r.NewAnswer ? "New answer · " : "")
                    + (r.Stage == FeedbackStage.NewHere ? "Not looked at yet"
                        : Raldalio.Client.AppFeedback.FeedbackText.StageLabel(r.Stage, r.Kind, r.DoneInVersion)),
                r.Stage == FeedbackStage.CheckedNoFix))
            .ToList();

    /// <summary>
    /// The relayed reports waiting on a decision: the new ones and the ones the
    /// sender added to, not yet cleared; urgent first, newest first within that.
    /// </summary>
    public static IReadOnlyList<AreaRow> FeedbackReportRows(
        IReadOnlyList<Raldalio.Application.DTOs.Management.FeedbackReportDto> reports, DateTime nowUtc) =>
        reports.Where(r => (r.Stage == FeedbackStage.NewHere || r.TheyAdded) && r.ClearedAt is null)
            .OrderByDescending(r => r.Urgent).ThenByDescending(r => r.SentAt)
            .Select(r => new AreaRow(
                $"#{r.Id} {Raldalio.Client.AppFeedback.FeedbackText.KindLabel(r.Kind)}"
                    + $" · {Raldalio.Client.AppFeedback.FeedbackText.Title(r.Heading, r.Words)}",
                (r.SentByName ?? "Someone") + " · " + Day(NzClock.FromUtc(r.SentAt))
                    + (r.TheyAdded && r.Stage != FeedbackStage.NewHere ? " · they added to it" : ""),
                r.Urgent))
            .ToList();

    // ===== Finance and Funding =====

    /// <summary>
    /// The claim run, lifted from the run history: the last automatic run, with
    /// how many claims it made and the period of shifts it claimed.
    /// </summary>
    public static IReadOnlyList<AreaRow> FundingRunRows(
        IReadOnlyList<Raldalio.Application.DTOs.Funding.GenerationPassDto> runHistory) =>
        runHistory.Where(p => p.Kind == GenerationKind.Auto)
            .OrderByDescending(p => p.CommittedAt).Take(1)
            .Select(p => new AreaRow(
                "Run " + Day(p.CommittedAt) + " · "
                    + Plural(p.ClaimCount, "claim", "claims"),
                $"Shifts {Day(p.PeriodStart)} to {Day(p.PeriodEnd)} · {p.Reference}",
                false))
            .ToList();

    /// <summary>
    /// Payments held for approval on the automatically generated payroll
    /// claims, the longest held first, each flagged with the client, who is
    /// paid and since when it has been held.
    /// </summary>
    public static IReadOnlyList<AreaRow> WaitingApprovalRows(
        IReadOnlyList<Raldalio.Application.DTOs.Funding.FundingClaimRowDto> payerClaims) =>
        payerClaims
            .Where(r => r.Purpose == FundingPurpose.Payroll && r.AutoGenerated)
            .Where(r => r.Payment.State == PaymentQueueState.WaitingOnApproval)
            .OrderBy(r => r.Payment.WaitingSince)
            .Select(r => new AreaRow(
                r.ClientName + " · " + (string.IsNullOrEmpty(r.PayeeName) ? r.PurposeDisplay : r.PayeeName),
                string.Join(" · ", new[] { r.Payment.Caption, "held since " + Day(r.Payment.WaitingSince) }
                    .Where(x => !string.IsNullOrEmpty(x))),
                true))
            .ToList();

    /// <summary>
    /// A funder's requirements, one row per stream with any commitment over
    /// the period: the hours committed, the hours drawn against them, and the
    /// invoice the stream's run produced. Every stream is netted separately.
    /// </summary>
    public static IReadOnlyList<AreaRow> FunderComplianceRows(
        IReadOnlyList<ClassEffective> effectives, FundingStream[] streams,
        DateOnly periodStart, DateOnly periodEnd, DateOnly onDate,
        IReadOnlyList<AreaClaimReach> reaches, IReadOnlyList<GenerationPassDto> runs,
        IReadOnlyList<InvoiceRunDto> allInvoices)
    {
        var today = Today;
        var rows = new List<AreaRow>();
        // Streams are walked by index because the figures and invoices are matched by position.
        // The invoice's StreamIndex must refer to the same order as this array.
        for (int s = 0; s < streams.Length; s++)
        {
            // Committed hours, hours drawn in batches, and reached hours all come from one call.
            // This keeps the row's text and bar on the same numbers.
            var (committed, batchHours, reachHours) = Raldalio.Client.Funding.Compliance.StreamFigures(
                effectives, streams, s, periodStart, periodEnd, onDate, reaches, runs);
            // Streams with no committed hours, including negative totals, produce no row.
            if (committed <= 0) continue;
            string label = Raldalio.Client.Funding.FundingStreamText.Label(streams[s]);
            // The sentence starts with drawn against committed. The ladder then adds the rest,
            // placed according to the stream.
            string said = $"{label}: {Compliance.Hours(batchHours)} drawn against {Compliance.Hours(committed)} the period commits";
            // The same ladder the Finance page draws.
            said += FinanceCompliance.Ladder(committed, batchHours, reachHours,
                $" {Compliance.OpenHoursCaption} still open.").Says(Compliance.PlaceAfter(streams[s]));
            // Only the first invoice for the stream is shown. If there is none, the bar has no
            // claimed caption.
            var invoice = System.Linq.Enumerable.FirstOrDefault(allInvoices, r => r.StreamIndex == s);
            // The row is flagged while drawn hours are below committed hours. Meeting or exceeding
            // the commitment clears the flag.
            rows.Add(new AreaRow(label,
                $"{Compliance.Hours(batchHours)} of {Compliance.Hours(committed)} committed",
                said, batchHours < committed, Opens: Compliance.PageRoute,
                Bar: FinanceCompliance.Bar(label, committed, batchHours, reachHours,
                    $" {Compliance.OpenHoursCaption} still open",
                    invoice is null ? null : $"Claimed, {invoice.StatusLabel.ToLowerInvariant()}",
                    Compliance.PageRoute)));
        }
        return rows;
    }

    /// <summary>
    /// The invoice runs heading for the funder: a run still being drafted,
    /// flagged, then a run taking a funder file that is awaiting approval or
    /// invoiced, in the order it was invoiced.
    /// </summary>
    public static IReadOnlyList<AreaRow> FunderInvoiceRows(
        IReadOnlyList<InvoiceRunDto> invoiceRuns) =>
        invoiceRuns.Where(r => r.Status == InvoiceRunStatus.Generating)
            .OrderBy(r => r.PeriodStart)
            .Select(r => new AreaRow(
                r.StreamLabel + " · " + r.Reference,
                "Drafted · " + Day(r.PeriodStart) + " to " + Day(r.PeriodEnd),
                true))
            .Concat(invoiceRuns
                .Where(r => r.TakesFunderFile && r.Status is InvoiceRunStatus.ApprovalOutstanding
                    or InvoiceRunStatus.Invoiced)
                .OrderBy(r => r.InvoicedAt)
                .Select(r => new AreaRow(
                    r.StreamLabel + " · " + (r.FunderInvoiceNumber ?? r.Reference),
                    r.StatusLabel + (r.InvoicedAt is { } inv ? " · invoiced " + Day(inv) : ""), false)))
            .ToList();

    // ===== Property and the organisation =====

    /// <summary>
    /// Where the property attention piles up, lifted from the payload's own
    /// shape: one count per group, each group wearing its attention count.
    /// </summary>
    public static IReadOnlyList<AreaCount> PropertyAttentionCounts(
        IReadOnlyList<Raldalio.Application.DTOs.Property.PropertyAttentionDto> attention)
    {
        // Groups are ordered by the Order of their first item, so items in one group are expected
        // to share an Order. Group names are lowercased for display, and the count is how many
        // items are in the group.
        var counts = attention
            .GroupBy(a => a.Group)
            .OrderBy(g => g.First().Order)
            .Select(g => new AreaCount(g.Key.ToLowerInvariant(),
                N(g.Count()), false))
            .ToList();
        // Empty input gives an empty list, not null.
        return counts;
    }

    /// <summary>
    /// The register, counted by office.
    /// </summary>
    public static IReadOnlyList<AreaCategory> PropertyCategoryCounts(
        IReadOnlyList<Raldalio.Application.DTOs.Property.PropertyItemRowDto> items) =>
        items.GroupBy(i => i.OfficeId ?? 0)
            .Select(g => new AreaCategory(
                g.Key == 0 ? "No office" : g.First().OfficeName!,
                N(g.Count())))
            .ToList();
}
