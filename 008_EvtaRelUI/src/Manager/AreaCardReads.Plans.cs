/*
 * Builds the plan cards for a line manager's own caseload from the SM dashboard.
 * SmDashboardWords.Outstanding sorts clients into lists by filter, and PlanChainRules.MostUrgent
 * picks each client's most urgent step and whether it is Late. The up-to-date card compares
 * clients in service with the outstanding list and charts the outstanding clients by their most
 * urgent step. The overdue card lists assessments past their deadline, longest first.
 */
using Raldalio.Application.DTOs.Manager;
using Raldalio.Core.Plan;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
// Agreements and plans, for a line manager over their own caseload.

Task<Raldalio.Application.DTOs.Manager.SmDashboardDto> SmDashboardAsync(Raldalio.Client.IRaldalioApiClient api)
    => Shared("sm-dashboard", api.GetSmDashboardAsync);

// Who a list is, with their team beside it when they have one — a line manager's
// own caseload is not one team, so each row has to say which the person is in.
static string WithTeam(string note, string team) => string.IsNullOrEmpty(team) ? note : note + " · " + team;

/// <summary>
/// Returns a "x of y" figure, where y is the clients in service and x is those with nothing
/// outstanding.
/// </summary>
async Task<AreaFigure> PlansUpToDateAsync(Raldalio.Client.IRaldalioApiClient api)
{
    var d = await SmDashboardAsync(api);
    var today = Today;
    // Clients in service are the denominator for both the figure and the percentage.
    var inService = d.Clients.Count(c => c.InService);
    var notUpToDate = SmDashboardWords.Outstanding(d.Clients, SmDashboardWords.PlanFilter.All, today);
    // Example: 20 in service and 5 outstanding gives "15 of 20".
    var upToDate = inService - notUpToDate.Count;

    // The assessments count adds the overdue list and the due list together.
    var work = SmDashboardWords.Outstanding(d.Clients, SmDashboardWords.PlanFilter.AssessmentsOverdue, today).Count
        + SmDashboardWords.Outstanding(d.Clients, SmDashboardWords.PlanFilter.AssessmentsDue, today).Count;
    var authorisations = SmDashboardWords.Outstanding(d.Clients, SmDashboardWords.PlanFilter.Authorisations, today).Count;
    var agreements = SmDashboardWords.Outstanding(d.Clients, SmDashboardWords.PlanFilter.Agreements, today).Count;
    var reviews = SmDashboardWords.Outstanding(d.Clients, SmDashboardWords.PlanFilter.YearlyReviews, today).Count;
    // The figure is flagged when any outstanding client's most urgent step is Late.
    var chase = notUpToDate.Any(c => PlanChainRules.MostUrgent(SmDashboardWords.Facts(c), today) is { Cell.State: ChainState.Late });

    var empty = d.Clients.Count == 0 ? NoCaseload : SmDashboardWords.PlansEmptyNote(d.Clients.Count);
    // With no one in service the card shows a dash, which also keeps the percentages below from
    // dividing by zero.
    if (inService == 0) return new("–", d.Clients.Count == 0 ? NoCaseload : "None of your clients is in service.")
    {
        Empty = empty
    };

    // Example: 2 of 3 up to date is 66.67, which rounds to 67%.
    var line = (int)Math.Round(100.0 * upToDate / inService) + "% of your clients in service have nothing overdue, expiring or unsigned.";
    return new(N(upToDate) + " of " + N(inService), line, chase)
    {
        Chart = PlansChart(notUpToDate, upToDate, inService, today, line),
        Counts =
        [
            new(work == 1 ? "assessment" : "assessments", N(work), work > 0),
            new(authorisations == 1 ? "service authorisation" : "service authorisations", N(authorisations), authorisations > 0),
            new(agreements == 1 ? "agreement" : "agreements", N(agreements), agreements > 0),
            new(reviews == 1 ? "yearly review" : "yearly reviews", N(reviews), reviews > 0),
        ],
        Rows = notUpToDate.Select(c =>
        {
            // Falls back to "Outstanding" when MostUrgent returns nothing, and marks the row only
            // when the urgent step is Late.
            var urgent = PlanChainRules.MostUrgent(SmDashboardWords.Facts(c), today);
            return new AreaRow(c.Name, WithTeam(urgent is { } u ? u.Label + ": " + u.Cell.Word : "Outstanding", c.Team),
                urgent?.Cell.State == ChainState.Late);
        }).ToList(),
        Empty = empty
    };
}

// The caseload, broken down by step: of the people not up to date, how
// many are waiting on a new assessment, a service authorisation, an agreement
// or a yearly review. One client counts once, under the step that is most
// urgent for them.
static AreaChart PlansChart(IReadOnlyList<SmClientDto> outstanding, int current, int inService, DateTime today, string line)
{
    // Clients with no urgent step are dropped here, so late plus soon can be fewer than the number
    // outstanding.
    var worst = outstanding.Select(c => PlanChainRules.MostUrgent(SmDashboardWords.Facts(c), today)).Where(w => w is not null).Select(w => w!.Value).ToList();
    var late = worst.Count(w => w.Cell.State == ChainState.Late);
    // Every urgent step that is not Late counts as coming up.
    var soon = worst.Count - late;

    // The key ids "up", "late" and "soon" match the segment ids used in the bars and the whole
    // bar.
    var keys = new DsChartKey("up", "Up to date", "good");
    var lateKey = new DsChartKey("late", "Late", "bad");
    var soonKey = new DsChartKey("soon", "Coming up", "warn");
    // These step names have to match what MostUrgent returns as Label, or a client falls into no
    // bar.
    var bars = new[] { "Assessment", "Service authorisation", "Agreement", "Yearly review" }
        .Select(step =>
        {
            // Within one step, a client counts as either late or coming up, never both.
            var l = worst.Count(w => w.Label == step && w.Cell.State == ChainState.Late);
            var s = worst.Count(w => w.Label == step && w.Cell.State != ChainState.Late);
            return new DsChartBar(step, [new("late", l, N(l)), new("soon", s, N(s))])
            {
                // The bar's end label counts all clients whose most urgent step is this one.
                End = Plural(l + s, "client", "clients"),
                Says = step + ": " + Plural(l + s, "client", "clients") + " most urgent here, " + N(l) + " late and " + N(s) + " coming up.",
                Opens = "/to-do-list",
                Warn = l > 0
            };
        })
        .ToList();
    // This is the same rounding as the card line; inService is above zero here because the caller
    // returns early on zero.
    var pct = (int)Math.Round(100.0 * current / inService);
    return new(line + " Of the " + N(outstanding.Count) + " not up to date, by the step most urgent for each: "
        + string.Join(" ", bars.Select(s => s.Says)))
    {
        // The large figure shows the rounded percentage, for example "75%".
        Big = pct + "%", BigWord = "up to date",
        Whole = new DsChartBar("", [new("up", current, N(current)), new("late", late, N(late)), new("soon", soon, N(soon))])
        {
            // The whole bar's three parts are up to date, late and coming up, out of all clients
            // in service.
            Says = N(current) + " up to date, " + N(late) + " late, " + N(soon) + " coming up, of " + N(inService) + " clients in service."
        },
        WholeKeys = [keys, lateKey, soonKey],
        Heading = "Not up to date: " + Plural(outstanding.Count, "client", "clients") + ", by the step most urgent",
        Keys = [lateKey, soonKey],
        Bars = bars,
        Note = "A client counts once, under the step most urgent for them."
    };
}

/// <summary>
/// Counts assessments past their deadline, with the count of assessments due in the fortnight shown
/// beside it.
/// </summary>
async Task<AreaFigure> AssessmentsOverdueAsync(Raldalio.Client.IRaldalioApiClient api)
{
    var d = await SmDashboardAsync(api);
    // The longest overdue comes first, with ties ordered by name, so the first entry is the worst
    // case.
    var late = SmDashboardWords.Outstanding(d.Clients, SmDashboardWords.PlanFilter.AssessmentsOverdue, Today)
        .OrderByDescending(c => c.DaysPastDeadline).ThenBy(c => c.Name).ToList();
    // The due-in-the-fortnight count is only shown as a count; no row is listed for it.
    var due = SmDashboardWords.Outstanding(d.Clients, SmDashboardWords.PlanFilter.AssessmentsDue, Today).Count;
    // With no clients the card shows the shared no-caseload text instead of "no assessment past
    // its deadline".
    var empty = d.Clients.Count == 0 ? NoCaseload : "No assessment is past its deadline.";
    // Example: 3 overdue, the worst 12 days past, gives "3 past deadline, longest" followed by the
    // day text for 12 and the client's name.
    return new(N(late.Count), late.FirstOrDefault() is { } worst
        ? N(late.Count) + " past deadline, longest " + PlanChainRules.Days(worst.DaysPastDeadline) + " (" + worst.Name + ")."
        : empty, late.Count > 0)
    {
        // The chart is built only when someone is in service, and its line repeats the headline
        // text.
        Chart = d.Clients.Any(c => c.InService) ? AssessmentsAheadChart(d.Clients, late, due, Today, late.FirstOrDefault() is { } w
            ? N(late.Count) + " past deadline, longest " + PlanChainRules.Days(w.DaysPastDeadline) + " (" + w.Name + ")."
            : empty) : null,
        Counts = [new("overdue", N(late.Count), late.Count > 0), new("due in the fortnight", N(due))],
        Rows = late.Select(c => new AreaRow(Titled(c), WithTeam((c.DeadlineOn is { } on ? "Was due " + Day(on) + " · " : "") + PlanChainRules.Days(c.DaysPastDeadline) + " past", c.Team), true)).ToList(),
        Empty = empty
    };
}
}
