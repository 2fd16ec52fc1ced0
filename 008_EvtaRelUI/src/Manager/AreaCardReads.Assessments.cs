/*
 * Builds the figures behind manager status cards: a chart of assessments overdue now and due
 * across the next eight weeks, and counts with row lists for assessments due in the fortnight,
 * agreements still being put in place, staff who have written nothing lately and a person's live
 * services. The three caseload readers each start from one SmDashboardAsync result and read Today
 * once, so every count and row in a figure is judged against the same day. ReadResidential maps a
 * residential or visitor card key to its reader and returns null for any other key.
 */
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Core.Agreements;
using Raldalio.Core.Plan;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The reads a status card's figure is made of.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <returns>The chart for an assessment plan: how many are overdue now, and how the rest fall across the
    /// next eight weeks.</returns>
    /// <remarks>
    /// Overdue has no week - a deadline that has passed is a lapse, not a future date - so it leads
    /// as its own column, set off from the weeks by the divider. Every other column is a week.
    /// Within the fortnight a deadline is the assessment's own; past the fortnight it is the day
    /// the service authorisation in force ends.
    /// </remarks>
    private static AreaChart AssessmentsAheadChart(
        IReadOnlyList<SmClientDto> clients,
        IReadOnlyList<SmClientDto> overdue,
        int dueInFortnight, DateTime today, string line)
    {
        // Steps back to the Monday of today's week. DayOfWeek counts Sunday as 0, so adding 6 mod
        // 7 gives days since Monday: Wednesday (3) gives 2, Sunday (0) gives 6.
        var weekStart = today.Date.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        // Exclusive end of the eight weekly columns, measured from that Monday.
        var horizon = weekStart.AddDays(8 * 7);
        // The fortnight runs from today, not from the Monday, so it can end mid-week.
        var windowEnd = today.Date.AddDays(14);

        var outstanding = clients
            .Where(c => ClientSm.DueOutstanding(c)).ToList();
        // Fortnight dates use the assessment's own DeadlineOn with no lower bound, so a date
        // before weekStart counts in falls but lands in no week column.
        var falls = outstanding
            .Where(c => c.DeadlineOn != null)
            .Select(c => c.DeadlineOn!.Value)
            .Where(d => d < windowEnd).ToList();
        // Past the fortnight the published deadline is used, kept only within [windowEnd,
        // horizon); it is read twice, once to filter and once to project.
        var lapsed = outstanding
            .Where(c => ClientSm.PublishedDeadline(c) is { } end && end >= windowEnd && end < horizon)
            .Select(c => ClientSm.PublishedDeadline(c)!.Value).ToList();
        var future = falls.Concat(lapsed).ToList();

        // Max throws on an empty sequence, so no overdue clients gives 0.
        var latest = overdue.Count == 0 ? 0 : overdue.Max(c => ClientSm.DaysOverdue(c, today));
        // Overdue and due key the columns; overdue, soon and later key the whole bar.
        var overdueKey = new DsChartKey("overdue", ResStateOverdue, "bad");
        var dueKey = new DsChartKey("due", "Due that week", "info");
        var soonKey = new DsChartKey("soon", "Due in the fortnight", "warn");
        var laterKey = new DsChartKey("later", "Due later in the eight weeks", "info");

        // Overdue goes first so that Divider = 1 sets it apart from the week columns.
        var columns = new List<DsChartColumn>
        {
            new(ResStateOverdue,
                [new DsChartPart("overdue", overdue.Count)])
            {
                Says = overdue.Count == 0
                    ? "Overdue now: no assessment."
                    : $"Overdue now: {Plural(overdue.Count, "assessment", "assessments")}, the longest {PlanChainRules.Days(latest)} past its deadline.",
                Opens = "/to-do-list",
            },
        };

        var weekCounts = new List<(DateTime Start, int Count)>();
        for (var i = 0; i < 8; i++)
        {
            var from = weekStart.AddDays(7 * i);
            var to = from.AddDays(7);
            // Half-open ranges put a date on a week boundary in the later week only.
            var count = future.Count(d => d >= from && d < to);
            // Week starts and counts are kept to find the busiest week below.
            weekCounts.Add((from, count));
            columns.Add(new DsChartColumn(
                from.ToString("d MMM"),
                [new DsChartPart("due", count)])
            {
                Says = $"Week from {Day(from)}: {Plural(count, "assessment", "assessments")} due.",
                Opens = "/to-do-list",
            });
        }

        // Taken over all nine columns, overdue included, so the axis also fits the overdue bar.
        var max = (int)columns.Max(c => c.Parts.Sum(p => p.Value));
        // Tick spacing grows with the tallest column, e.g. max 12 gives step 5 and ticks at 5 and
        // 10; max 0 gives no ticks at all.
        var step = max <= 5 ? 1 : max <= 10 ? 2 : max <= 25 ? 5 : max <= 50 ? 10 : max <= 125 ? 25 : 50;
        // The nullable cast makes "no week with any due" come back as null rather than a zeroed
        // tuple; ties go to the earliest week.
        var busiest = weekCounts.Where(w => w.Count > 0).OrderByDescending(w => w.Count)
            .ThenBy(w => w.Start).Select(w => ((DateTime Start, int Count)?)w).FirstOrDefault();

        // The fortnight count covers only dated deadlines before windowEnd; the eight-week count
        // adds the published deadlines past it.
        var figure = $"{Plural(falls.Count, "more falls", "more fall")} due in the next fortnight, and {N(future.Count)} in the next eight weeks"
                     + (busiest is { } peak
                         ? $", the most ({N(peak.Count)}) in the week from {Day(peak.Start)}."
                         : ".");

        // The chart's text reads the caller's line, then the figure, then every column's own
        // sentence in order.
        return new AreaChart($"{line} {figure} {string.Join(" ", columns.Select(c => c.Says))}")
        {
            Big = N(overdue.Count), BigWord = "overdue",
            Whole = new DsChartBar("", [
                new DsChartPart("overdue", overdue.Count, N(overdue.Count)),
                new DsChartPart("soon", falls.Count, N(falls.Count)),
                new DsChartPart("later", lapsed.Count, N(lapsed.Count)),
            ])
            {
                // The whole bar splits into overdue, fortnight and later; it warns only when
                // something is overdue. The note reports any gap between dueInFortnight and
                // falls.Count as assessments with no deadline date.
                Says = $"{N(overdue.Count)} overdue, {N(falls.Count)} due in the fortnight, {N(lapsed.Count)} due later in the eight weeks.",
                Warn = overdue.Count > 0,
            },
            WholeKeys = [overdueKey, soonKey, laterKey],
            Heading = "Overdue now, then due in each of the next eight weeks",
            Keys = [overdueKey, dueKey],
            Columns = columns,
            Ticks = max == 0 ? [] : Enumerable.Range(1, max / step).Select(i => (double)(i * step)).ToList(),
            Divider = 1,
            DividerLabel = "Now",
            Note = "Past the fortnight, a deadline is the day the service authorisation in force ends."
                   + (dueInFortnight > falls.Count
                       ? $" {Plural(dueInFortnight - falls.Count, "assessment due in the fortnight has", "assessments due in the fortnight have")} no deadline date, so no week."
                       : ""),
        };
    }

    /// <summary>The count of people in this cardholder's own caseload - each a plan their due date covers in the next fortnight.</summary>
    private async Task<AreaFigure> AssessmentsDueAsync(IRaldalioApiClient api)
    {
        // One dashboard read feeds both the count and the rows.
        var me = await SmDashboardAsync(api);
        var today = Today;
        // Clients with no deadline sort last through DateTime.MaxValue, then by name.
        var due = SmDashboardWords.Outstanding(me.Clients, SmDashboardWords.PlanFilter.AssessmentsDue, today)
            .OrderBy(c => c.DeadlineOn ?? DateTime.MaxValue).ThenBy(c => c.Name).ToList();
        // An empty caseload gets NoCaseload, kept apart from a caseload with nothing due.
        var empty = me.Clients.Count == 0
            ? NoCaseload
            : "No assessment falls due in the next fortnight.";
        // The summary names the first row, with its date when it has one.
        return new AreaFigure(N(due.Count),
            due.FirstOrDefault() is { } next
                ? next.DeadlineOn is { } on ? $"Next due {Day(on)} ({next.Name})." : $"Next due: {next.Name}."
                : empty,
            false)
        {
            // A row is highlighted when its assessment word is "Due today"; the word is worked out
            // twice per row.
            Rows = due.Select(c => new AreaRow(Titled(c), $"{PlanChainRules.Assessment(SmDashboardWords.Facts(c), today).Word}{(c.DeadlineOn is { } deadline ? $" · {Day(deadline)}" : "")}"
                , PlanChainRules.Assessment(SmDashboardWords.Facts(c), today).Word == "Due today")).ToList(),
            Empty = empty,
        };
    }

    /// <summary>The agreements in this cardholder's own caseload still being put in place, by who it waits with.</summary>
    private async Task<AreaFigure> AgreementsToChaseAsync(IRaldalioApiClient api)
    {
        var me = await SmDashboardAsync(api);
        var today = Today;
        var chase = SmDashboardWords.Outstanding(me.Clients, SmDashboardWords.PlanFilter.Agreements, today);
        // Each client is paired with its agreement cell once, so the warn flag and the rows read
        // the same cell.
        var rows = chase.Select(c => (Client: c, Cell: PlanChainRules.Agreement(SmDashboardWords.Facts(c), today))).ToList();
        var empty = me.Clients.Count == 0 ? NoCaseload : "Every agreement is finalised.";
        // Warns when any agreement is late. Counts give one entry per step in
        // AgreementChaseRules.Steps, zero ones included; a client on a step outside that list is
        // in the total but in no step count.
        return new AreaFigure(N(chase.Count),
            chase.Count == 0 ? empty : $"{Plural(chase.Count, "agreement", "agreements")} not finalised.",
            rows.Any(x => x.Cell.State == ChainState.Late))
        {
            Counts = [.. AgreementChaseRules.Steps.Select(step => new AreaCount(
                AgreementChaseRules.Label(step).ToLowerInvariant(),
                N(chase.Count(c => c.AgreementStep == step)), false))],
            Rows = rows.Select(x => new AreaRow(x.Client.Name,
                    WithTeam(x.Cell.Word, x.Client.Team), x.Cell.State == ChainState.Late)).ToList(),
            Empty = empty,
        };
    }

    /// <summary>
    /// Appends the service types after the name, or gives the name alone when there are none.
    /// </summary>
    private static string Titled(SmClientDto c)
        => c.ServiceTypes.Length == 0 ? c.Name : $"{c.Name} · {string.Join(", ", c.ServiceTypes)}";

    /// <summary>The staff in this cardholder's own caseload with nothing written in seven days, longest quiet first.</summary>
    private async Task<AreaFigure> StaffNotWritingAsync(IRaldalioApiClient api)
    {
        var me = await SmDashboardAsync(api);
        var today = Today;

        // Longest quiet first by days since last writing, ties broken by name.
        var quiet = me.Staff
            .Where(s => SmDashboardWords.IsQuiet(s.LastWrote, today))
            .OrderByDescending(s => SmDashboardWords.DaysSince(s.LastWrote, today))
            .ThenBy(s => s.Name).ToList();
        // Staff who have never written drive the warn flag, the second count and the row
        // highlight.
        var never = me.Staff.Count(s => s.LastWrote == null);

        // Three empty messages: no caseload at all, clients but no staff, or staff who have all
        // written.
        var empty = me.Staff.Count == 0
            ? me.Clients.Count == 0 ? NoCaseload : "You have no staff on your caseload."
            : "Everyone has written in the past 7 days.";

        // Joins position, team and last-written text, dropping any that are null or empty.
        static string Row(SmStaffDto s, DateTime now)
            => string.Join(" · ", new[] { s.Position, s.Team, SmDashboardWords.LastWrote(s.LastWrote, now) }.Where(x => !string.IsNullOrEmpty(x)));

        // The summary counts quiet staff against all staff in the caseload.
        return new AreaFigure(N(quiet.Count),
            quiet.Count == 0 ? empty : $"{N(quiet.Count)} of {Plural(me.Staff.Count, "staff member has", "staff have")} written nothing in 7 days.",
            never > 0)
        {
            Counts = [
                new AreaCount("quiet", N(quiet.Count), quiet.Count > 0),
                new AreaCount("nothing in 90 days", N(never), never > 0),
            ],
            Rows = quiet.Select(s => new AreaRow(s.Name, Row(s, today), s.LastWrote == null)).ToList(),
            Empty = empty,
        };
    }

    private async Task<AreaFigure> ClientServicesAsync(IRaldalioApiClient api)
    {
        // The person's own id keys the shared read, so each person's service lines are read under
        // their own key.
        var me = await MeAsync(api);
        var lines = await Shared($"client-service-lines-{me}", () => api.GetServiceLinesForClientAsync(me));

        // Only the live lines of the built profile are counted and listed.
        var live = ProfileServices.Build(me, lines, null).LiveLines.ToList();
        return new AreaFigure(N(live.Count),
            live.Count == 0
                ? "You have no current service."
                : Plural(live.Count, "service", "services") + " in place.",
            false)
        {
            Rows = live.Select(l => new AreaRow(l.Service,
                string.Join(" · ", new[] { l.Period, l.Status }.Where(x => !string.IsNullOrEmpty(x))), false)).ToList(),
            Empty = "You have no current service.",
        };
    }

    /// <summary>Today's summary of that area, read through the same endpoint the area's own page reads it through.</summary>
    private System.Threading.Tasks.Task<AreaFigure>? ReadResidential(string card, IRaldalioApiClient api) => card switch
    {
        "residential-sites" => ResSitesAsync(api),
        "residential-my-briefing" => ResBriefingAsync(api),
        "residential-handover" => ResHandoverAsync(api),
        "residential-certification" => HouseCertificationAsync(api),
        "residential-away" => HousesAwayAsync(api),
        "residential-moving-in" => ResRosterLevelAsync(api),
        "residential-maintenance" => ResHousesLevelAsync(api, [ResKindMaintenance], "No maintenance is due in the next week."),
        "residential-safety-reviews" => ResHousesLevelAsync(api, [ResKindHazardReview, ResKindFireSafety], "No hazard or evacuation plan review is due in the next week."),
        "visitors-not-signed-out" => NotSignedOutAsync(api),
        "visitors-last-30-days" => VisitorsLast30DaysAsync(api),
        "visitors-offices" => VisitorOfficesAsync(api),
        _ => null,
    };

    /// <summary>
    /// A house item is overdue when its state equals ResStateOverdue exactly.
    /// </summary>
    private static bool ResOverdue(HouseAttentionDto a) => a.State == ResStateOverdue;
}
