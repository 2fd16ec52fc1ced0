using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Core.Agreements;

namespace EvtaRel.UI.Manager;

/// <summary>
/// What the Support Manager's home page says, computed from the caseload
/// facts it is given. Pure functions, so the logic below is covered by tests
/// alone with no service.
/// </summary>
public static class GmDashboardFigures
{
    /// <summary>Shown, and never as an empty label, when a team has no support manager on it.</summary>
    public const string NoSupportManager = "No team leader";

    /// <summary>
    /// The <see cref="GmTile.Key"/> of the tile that reveals the cards listing the clients
    /// over their funding for the period so far.
    /// </summary>
    public const string OverFundingKey = "overfunding";

    /// <summary>The numbers behind an over-funding card: allocation, spent, remaining, weeks left, what a week takes to finish inside the allocation, and the weekly share.</summary>
    public static string OverFundingFacts(FundingAuthorisationRowDto r)
    {
        // Remaining is floored at zero so an overspent line shows a zero weekly pace rather than a
        // negative one, and WeeksLeft above zero guards the division. For example, 1,200 remaining
        // over 4 weeks reads as 300 a week.
        string burn = r.WeeksLeft > 0 ? $"{Raldalio.Client.Funding.FundingText.Money(Math.Max(0, r.Remaining) / r.WeeksLeft)} a week to finish inside the allocation" : "no weeks left";
        return string.Join(" · ",
            $"{Raldalio.Client.Funding.FundingText.Money(r.Allocation)} allocation",
            $"{Raldalio.Client.Funding.FundingText.Money(r.Spent)} spent",
            $"{Raldalio.Client.Funding.FundingText.Money(r.Remaining)} remaining",
            r.WeeksLeft == 1 ? "1 week left" : $"{r.WeeksLeft:N0} weeks left",
            burn,
            Raldalio.Client.Funding.FundingText.Money(r.WeeklyBudget) + " weekly share");
    }

    /// <summary>The line under the over-funding cards: the scope and how many clients are over.</summary>
    public static string OverFundingSub(string scopeLabel, IReadOnlyList<GmOverFundingRow> rows)
    {
        // Rows are one per funding line, so a client over on two lines is counted once here.
        int clients = rows.Select(r => r.Source.ServiceClientId).Distinct().Count();
        return $"{scopeLabel} · {clients:N0} {(clients == 1 ? "client" : "clients")} over their allocation for the period so far · most over first";
    }

    /// <summary>The funding file in scope — it carries each client's own team and support manager, so it scopes the same way the roster does.</summary>
    public static IReadOnlyList<FundingAuthorisationRowDto>? OverFundingInScope(IReadOnlyList<FundingAuthorisationRowDto>? rows, IReadOnlyList<string> scope) =>
        rows?.Where(r => Raldalio.Client.Teams.TeamScopeRules.InScope(r.TeamIds, scope)).ToList();

    /// <summary>
    /// Heading for the service-mix panel.
    /// </summary>
    public const string ServiceMixLabel = "Clients by service type";

    /// <summary>
    /// Shown when no client in scope has a non-blank service type, which leaves ServiceMix with no
    /// rows.
    /// </summary>
    public const string ServiceMixEmpty = "No client in this scope holds a service line with a type on it.";

    public const string ChartTitle = "Support managers";

    public const string ChartSub = "Most overdue first · a bar opens that support manager's clients";

    public const string ChartNothing = "Nothing outstanding";

    /// <summary>
    /// This appears when the roster is empty, which also gives Chart a scale of 1 and no bars.
    /// </summary>
    public const string ChartEmpty = "No support managers in this scope. Narrow or widen the team scope above.";

    /// <summary>Underneath the numbers, so the page carries its own meaning and a column's tooltip is no longer how the rule is learned.</summary>
    public const string OverdueNote = "Clients whose assessment is past the fortnight it had to be done in. Until it is done the service agreement cannot be signed. A row opens the client's Plan tab.";

    public const string DueNote = "Clients still inside the fortnight. A row opens the client's Plan tab.";

    public const string NothingOutstanding = "Nothing outstanding. Every assessment is current and every agreement is finalised.";

    /// <summary>
    /// This is the variant for pages that also track staff reviews. Nothing here chooses between
    /// the two texts.
    /// </summary>
    public const string NothingOutstandingWithStaff = "Nothing outstanding. Every assessment is current, every agreement is finalised and every staff review is up to date.";

    public const string RosterNote = "The work your teams are carrying, most overdue first. Due and Overdue measure each client's assessment against the fortnight it has to be done in — from the referral, or the two weeks before a service authorisation ends — and until it is, the service agreement cannot be signed. Submitted to you is the opposite state: the work is finished and waiting on your approval. Yours is here rather than in a list of its own because a slow approval holds up their work, not yours. Not published, Not signed and To finalise are the agreements in progress by step, with the oldest's days there. A row opens that support manager's own clients: which assessments are overdue, which are still due, and whose agreement is waiting at which step.";

    /// <summary>The clients whose teams fall inside the scope.</summary>
    public static IReadOnlyList<ManagerClientFactsDto> InScope(IEnumerable<ManagerClientFactsDto> clients, IReadOnlyList<string> scope) =>
        clients.Where(c => Raldalio.Client.Teams.TeamScopeRules.InScope(c.TeamIds, scope)).ToList();

    // Time is deliberately absent: how old a caseload is is a caseload view's
    // tile, and two measures no colleague treats as the same number do not
    // belong on one strip.
    public static IReadOnlyList<GmTile> Tiles(
        IReadOnlyList<ManagerClientFactsDto> clients, int waitingOnYou,
        IReadOnlyList<Raldalio.Application.DTOs.Funding.FundingAuthorisationRowDto>? overFunding = null,
        bool roster = true, bool agreementChase = true)
    {
        // Only the Overdue and Due clock states are counted here, so any other state adds to
        // neither figure.
        int overdue = clients.Count(c => c.Clock == Raldalio.Core.Plan.AssessmentClock.Overdue);
        int due = clients.Count(c => c.Clock == Raldalio.Core.Plan.AssessmentClock.Due);
        // A client is in the agreement chase whenever it has any step, whichever step that is.
        var agreements = clients.Where(c => c.AgreementStep is not null).ToList();

        // Tiles a role cannot open are left out rather than labelled.
        var tiles = new List<GmTile>();
        // When the role cannot open the roster, the overdue tile is omitted entirely rather than
        // shown disabled.
        if (roster)
            tiles.Add(new(
                "overdue", overdue,
                "Assessments overdue",
                overdue == 0
                    ? (due > 0 ? $"Nothing past the fortnight. {due} due inside it." : "Nothing overdue and nothing due.")
                    : "The service agreement cannot be signed until the plan is done." + (due > 0 ? $" {due} more due inside the fortnight." : string.Empty),
                // Warmed only when there is something here, so the colour
                // keeps meaning.
                overdue > 0,
                "New referrals and renewing service authorisations past the two-week assessment deadline"));
        // This tile is added for every caller, unlike the ones guarded by a flag, and it is the
        // only one here that carries a link target.
        tiles.Add(new(
            "waiting", waitingOnYou,
            "Waiting on your approval",
            waitingOnYou == 0 ? "Nothing is waiting on you." : "Finished assessments and exit documents, yours to approve or return.",
            false,
            // Named rather than implied: the colour reads as a direction and
            // the To do list is one click away, so the tile says where it
            // goes and the colour is left out.
            waitingOnYou > 0 ? $"Open the To do list: {waitingOnYou} {(waitingOnYou == 1 ? "submission" : "submissions")}" : "Open the To do list", "/to-do-list"));
        // The counts of the three steps are handed over separately so their split can be worded
        // apart from the tile's total.
        if (agreementChase)
            tiles.Add(new(
                "agree", agreements.Count,
                "Agreements not finalised",
                AgreementChaseRules.Split(
                    agreements.Count(s => s.AgreementStep == AgreementChase.Draft),
                    agreements.Count(s => s.AgreementStep == AgreementChase.Published),
                    agreements.Count(s => s.AgreementStep == AgreementChase.BothSigned)),
                false, "Service agreements generated and not yet finalised"));
        // Over their funding: no tile when the figures were not loaded.
        tiles.AddRange(OverFundingTile(overFunding));
        // The tile order is overdue, waiting, agreements, then over funding, and it is the same
        // whichever tiles are left out.
        return tiles;
    }

    /// <summary>
    /// The one dashboard tile that loads its own figures instead of the
    /// shared caseload read.
    /// </summary>
    public static IEnumerable<GmTile> OverFundingTile(IReadOnlyList<Raldalio.Application.DTOs.Funding.FundingAuthorisationRowDto>? rows)
    {
        // Null means the figures were never loaded, so no tile is shown. An empty list is
        // different: it still yields a tile reading zero and "inside their allocation".
        if (rows is null)
            yield break;

        // Counted by distinct client, not by row, so a client over on several funding lines adds
        // one to the tile.
        int clients = rows.Select(r => r.ServiceClientId).Distinct().Count();
        // A client counts as badly over when at least one of their lines passes the quarter test,
        // and is still counted only once.
        int badly = rows.Where(r => Raldalio.Application.DTOs.Funding.FundingPace.OverByAQuarter(r.Variance, r.AllowedToDate)).Select(r => r.ServiceClientId).Distinct().Count();
        yield return new(
            OverFundingKey,
            clients,
            "Clients overspending",
            clients == 0
                ? "Every funded client is inside their allocation for the period so far."
                : "Spent more than their allocation for the period so far." + (badly > 0 ? $" {badly:N0} over by more than a quarter." : string.Empty),
            false,
            // No target: the rows it would open are in the cards under the
            // tiles, not here — this is a reveal, named as one.
            "Show the clients over their allocation for the period so far");
    }

    /// <summary>
    /// What the clients-over-their-funding cards share: one row per funding
    /// line, most over first relative to what had been allowed to spend by
    /// today, with the client's support manager where one is known.
    /// </summary>
    public static List<GmOverFundingRow> OverFundingRows(
        IEnumerable<Raldalio.Application.DTOs.Funding.FundingAuthorisationRowDto> rows,
        IReadOnlyDictionary<int, string> managers) =>
        rows.Select(r =>
            {
                // The percentage is Variance over AllowedToDate, so 250 over on 1,000 allowed
                // gives 25. With nothing allowed yet there is no ratio to take, so it is fixed at
                // 100, which keeps the row near the top instead of dividing by zero.
                int percent = r.AllowedToDate > 0m ? (int)Math.Round(r.Variance / r.AllowedToDate * 100m) : 100;
                // The support manager from the caseload map takes precedence, and the funding
                // row's coordinator is only the fallback. Either may be empty, in which case the
                // detail line drops the separator.
                string manager = managers.GetValueOrDefault(r.ServiceClientId) ?? r.CoordinatorName;
                return new GmOverFundingRow(
                    r,
                    r.ClientName is { Length: > 0 } name ? name : $"Client {r.ServiceClientId}",
                    percent,
                    $"{percent:N0}% over allowed to date",
                    r.ServiceName + (manager is { Length: > 0 } ? " · " + manager : string.Empty),
                    Raldalio.Application.DTOs.Funding.FundingPace.OverByAQuarter(r.Variance, r.AllowedToDate),
                    OverFundingFacts(r));
            })
            .OrderByDescending(r => r.Percent).ThenBy(r => r.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

    public static GmServiceMix ServiceMix(IReadOnlyList<ManagerClientFactsDto> clients)
    {
        int total = clients.Count;
        // A null ServiceTypes counts as none, and blank names are dropped. Grouping ignores case,
        // so differently cased spellings merge under one key.
        var rows = clients
            .SelectMany(c => c.ServiceTypes ?? Array.Empty<string>())
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .GroupBy(name => name, StringComparer.OrdinalIgnoreCase)
            .Select(g => new { g.Key, Count = g.Count() })
            .OrderByDescending(r => r.Count).ThenBy(r => r.Key, StringComparer.OrdinalIgnoreCase)
            .Select(r => new GmServiceRow(r.Key, r.Count, Bucket(r.Count, total),
                $"Open the People list, clients on a {r.Key} service line"))
            .ToList();
        // Total is the client count, not the number of service lines. A client with three types
        // adds to three rows, so the bars are each a share of clients and need not sum to 20.
        return new GmServiceMix(total, rows);
    }

    // A tiny bar still reads as "a few", so 1..20 when the count is real.
    private static int Bucket(int n, int of) => n <= 0 || of <= 0 ? 0 : Math.Clamp((int)Math.Round((double)n / of * 20.0), 1, 20);

    /// <summary>
    /// Rows are grouped by the pair of support manager and primary team, so one manager in two
    /// teams gives two rows. When today is not passed, the clock is read again for each chase
    /// count.
    /// </summary>
    public static IReadOnlyList<GmRosterRow> Roster(IReadOnlyList<ManagerClientFactsDto> clients, DateTime? today = null) =>
        clients.GroupBy(c => (c.SupportManagerId, c.PrimaryTeamId))
            .Select(g =>
            {
                // Groups from GroupBy are never empty, so First cannot throw. The names shown come
                // from whichever client happens to be first.
                var any = g.First();
                // Worst first is the order somebody works a list in, so it is
                // the order the breakdown is stored in.
                var overdue = Overdue(g);
                // This key format must stay identical to RowKey, because Drill finds a row's
                // clients by comparing against it.
                return new GmRosterRow(
                    Key: $"{g.Key.SupportManagerId}:{g.Key.PrimaryTeamId}",
                    SupportManager: any.SupportManagerName is { Length: > 0 } manager ? manager : NoSupportManager,
                    Team: any.PrimaryTeamName ?? "No primary team",
                    Clients: g.Count(),
                    Due: g.Count(c => c.Clock == Raldalio.Core.Plan.AssessmentClock.Due),
                    Overdue: overdue.Count,
                    LongestPastDeadline: overdue.Count == 0 ? 0 : overdue[0].DaysPastDeadline,
                    LongestPastDeadlineClient: overdue.Count == 0 ? string.Empty : Named(overdue[0]),
                    NotPublished: GmChaseCount.Of(g, AgreementChase.Draft, today ?? Raldalio.Core.Time.NzClock.Today),
                    NotSigned: GmChaseCount.Of(g, AgreementChase.Published, today ?? Raldalio.Core.Time.NzClock.Today),
                    ToFinalise: GmChaseCount.Of(g, AgreementChase.BothSigned, today ?? Raldalio.Core.Time.NzClock.Today),
                    Submitted: g.Sum(c => c.Submitted));
            })
            .OrderByDescending(r => r.Overdue).ThenByDescending(r => r.LongestPastDeadline).ThenBy(r => r.SupportManager, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>The DOM id a chase-count chip links to.</summary>
    public static string SectionKey(AgreementChase step) => step switch
    {
        AgreementChase.Draft => "agDraft",
        AgreementChase.Published => "agPub",
        _ => "agSigned",
    };

    // The chart's own series. The order here is the order the bars stack in,
    // and a series ordered any other way would make one colour mean
    // different rungs of a staircase from one team to the next.
    public static readonly IReadOnlyList<(string Key, string Label)> ChartKeys =
    [
        ("due", "Due"),
        ("overdue", "Overdue"),
        ("submitted", "Waiting on you"),
        ("agree", "Agreements not finalised"),
    ];

    /// <summary>The roster as a stack-able chart, normalised to the busiest row rather than individually, and drilled to the same scope the roster opens.</summary>
    public static IReadOnlyList<GmChartBar> Chart(IReadOnlyList<GmRosterRow> roster)
    {
        // The agreements term is whatever the row totals across its chase steps, so the bar length
        // covers all four chart series.
        static int Total(GmRosterRow r) => r.Overdue + r.Due + r.Submitted + r.Agreements;

        // Every bar is scaled against the busiest row, with a floor of 1 so an empty roster or an
        // all-zero roster never divides by zero. For example, with a busiest total of 40, a count
        // of 10 gives 5 of the 20 units, and the clamp keeps any real count at least 1 unit wide.
        int scale = Math.Max(1, roster.Count == 0 ? 1 : roster.Max(Total));
        // Only series with a count above zero become segments. The submitted segment gets a null
        // click because that work is reached through the To do list, not through a drill section.
        return roster.Select(r => new GmChartBar(
            r.Key, r.SupportManager,
            $"{r.Team} · {r.Clients:N0} {(r.Clients == 1 ? "client" : "clients")}",
            ChartKeys.Where(k => Of(r, k.Key) > 0).Select(k => new GmChartSegment(
                Key: k.Key, Label: k.Label, Number: Of(r, k.Key),
                Width: Math.Clamp((int)Math.Round((double)Of(r, k.Key) / scale * 20.0), 1, 20),
                Title: $"{Of(r, k.Key):N0} {k.Label.ToLowerInvariant()}",
                Section: k.Key == "submitted"
                    ? null
                    // The agreement segment opens the first step that has any.
                    : k.Key == "agree"
                        ? SectionKey(AgreementChaseRules.Steps.First(s => r.Of(s).Count > 0))
                        : k.Key)).ToList(),
            // The right-hand figure per row, so a shared scale never takes a
            // bar out of width it has earned - and a full-width bar can be a
            // perfectly small team.
            Oldest: r.Overdue == 0 ? "None overdue" : r.LongestPastDeadline == 1 ? "1 day" : $"{r.LongestPastDeadline:N0} days",
            OldestClient: r.Overdue == 0 ? string.Empty : r.LongestPastDeadlineClient,
            Late: r.Overdue > 0 && r.LongestPastDeadline >= 60, // two months: past the point anyone should need telling about
            NoneOverdue: r.Overdue == 0,   // the tile never warms on zero, so the row doesn't either
            Title: $"Show {r.SupportManager}'s clients")).ToList();
    }

    // A row's count for one chart series.
    internal static int Of(GmRosterRow r, string key) => key switch
    {
        "overdue" => r.Overdue,
        "due" => r.Due,
        "submitted" => r.Submitted,
        _ => r.Agreements,
    };

    /// <summary>What a row opens: that support manager's own clients, written out instead of left as counts to find.</summary>
    public static GmDrill Drill(GmRosterRow row, IReadOnlyList<ManagerClientFactsDto> inScope, DateTime today)
    {
        // This must match the roster's own key, otherwise a row would open someone else's clients
        // or none at all.
        var mine = inScope.Where(c => RowKey(c) == row.Key).ToList();

        var overdue = Overdue(mine)
            .Select(c => new GmDrillRow(c.ClientId, Named(c), PastTheFortnight(c.DaysPastDeadline), true, PlanOf(c), $"Open {Named(c)}'s record")).ToList();

        // Soonest deadline first. A client with no deadline sorts last instead of being dropped.
        var dueRows = mine.Where(c => c.Clock == Raldalio.Core.Plan.AssessmentClock.Due)
            .OrderBy(c => c.DeadlineOn ?? DateTime.MaxValue).ThenBy(c => Named(c), StringComparer.OrdinalIgnoreCase)
            .Select(c => new GmDrillRow(c.ClientId, Named(c), InsideTheFortnight(c.DeadlineOn, today), false, PlanOf(c), $"Open {Named(c)}'s record")).ToList();

        var sections = new List<GmDrillSection>();
        // The sections go in the order overdue, then due, then each chase step in the order of
        // AgreementChaseRules.Steps.
        if (overdue.Count > 0) sections.Add(new("overdue", "Assessments overdue", OverdueNote, overdue));
        if (dueRows.Count > 0) sections.Add(new("due", "Assessments due", DueNote, dueRows));

        foreach (var step in AgreementChaseRules.Steps)
        {
            // Oldest first. A missing AgreementSince sorts last, and the section key comes from
            // SectionKey so the chart's chips land on the matching section.
            var rows = mine.Where(c => c.AgreementStep is { } s && s == step)
                .OrderBy(c => c.AgreementSince ?? DateTime.MaxValue).ThenBy(c => Named(c), StringComparer.OrdinalIgnoreCase)
                .Select(c => new GmDrillRow(c.ClientId, Named(c),
                    AgreementChaseRules.AgoLine(step, AgreementChaseRules.Days(c.AgreementSince, today)),
                    false, ServicesOf(c), $"Open {Named(c)}'s record")).ToList();
            // Sections with no rows are left out, so the drill only lists the steps that actually
            // have work. The NothingOutstanding text is passed along with the sections.
            if (rows.Count > 0) sections.Add(new(SectionKey(step), AgreementChaseRules.Label(step), ChaseNote(step), rows));
        }

        return new(row.Key, row.SupportManager,
            $"{row.Team} · {row.Clients:N0} {(row.Clients == 1 ? "client" : "clients")}",
            sections, NothingOutstanding, $"Open {row.SupportManager}'s caseload");
    }

    /// <summary>
    /// Any step other than Draft and Published falls to the signed wording, matching SectionKey's
    /// default.
    /// </summary>
    public static string ChaseNote(AgreementChase step) => step switch
    {
        AgreementChase.Draft => "Agreements generated and not yet published, longest first. A row opens the client's Services tab.",
        AgreementChase.Published => "Agreements published and not signed by both sides, longest first. A row opens the client's Services tab.",
        _ => "Agreements signed by both sides and not finalised, longest first. A row opens the client's Services tab.",
    };

    /// <summary>
    /// This is the same "manager:team" form the roster row key uses. The two must change together.
    /// </summary>
    static string RowKey(ManagerClientFactsDto c) => $"{c.SupportManagerId}:{c.PrimaryTeamId}";

    // One definition of "past the fortnight, worst first", shared with the
    // headline and the row's own totals: the sections must add back to the
    // row, so they cannot be allowed to count differently.
    static List<ManagerClientFactsDto> Overdue(IEnumerable<ManagerClientFactsDto> clients) =>
        clients.Where(c => c.Clock == Raldalio.Core.Plan.AssessmentClock.Overdue)
            .OrderByDescending(c => c.DaysPastDeadline).ThenBy(c => Named(c), StringComparer.OrdinalIgnoreCase)
            .ToList();

    // A stand-in name, so a row never just goes blank.
    static string Named(ManagerClientFactsDto c) =>
        c.ClientName is { Length: > 0 } name ? name : $"Client {c.ClientId}";

    /// <summary>
    /// This opens the client's Plan tab, as OverdueNote and DueNote promise.
    /// </summary>
    static string PlanOf(ManagerClientFactsDto c) => $"/people/{c.ClientId}?tab=plan";

    /// <summary>
    /// Agreement rows open the Services tab instead, as each ChaseNote states.
    /// </summary>
    static string ServicesOf(ManagerClientFactsDto c) => $"/people/{c.ClientId}?tab=services";

    /// <summary>
    /// The singular is only for exactly 1, so 0 reads "0 days past the fortnight".
    /// </summary>
    static string PastTheFortnight(int days) => days == 1 ? "1 day past the fortnight" : $"{days:N0} days past the fortnight";

    static string InsideTheFortnight(DateTime? deadline, DateTime today)
    {
        // A client on the due clock without a stored deadline still gets a line, just one with no
        // day count.
        if (deadline is not { } due) return "Due inside the fortnight";
        // Date to date: "Due today" rather than a count of hours.
        int days = (due.Date - today.Date).Days;
        // Zero or fewer days both read "Due today", so a deadline already passed while the clock
        // still says Due never shows a negative count.
        return days <= 0 ? "Due today" : days == 1 ? "Due in 1 day" : $"Due in {days:N0} days";
    }

    /// <summary>The page's one caveat: what it totals.</summary>
    public static string MetaLine(string scopeLabel) => scopeLabel + " · every total on this page follows this scope";
}
