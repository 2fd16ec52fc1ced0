using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Services;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The level-1 reads version-level managers looked at instead of the
/// task list. Kept with the dashboard it was extracted from because the
/// rule about what counts as an alert lived in that page: the card and
/// the page must not draw the line in two places.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>
    /// Goes through the shared Load wrapper instead of the explicit Failed/lastFailure pattern the
    /// other reads use, so any failure handling for this card comes from Load.
    /// </summary>
    private Task<Bar<int>> Payments() => Load(() => Data.GeneratePaymentsReadyAsync());

    /// <summary>
    /// People who came and did not get written up. Escalation, not a
    /// reminder: two days for a carer who turned up and was not recorded,
    /// two hours for a worker who went off site with someone and has not
    /// said they are back. Ordered site lead chasing right now, that
    /// order coming from the API, where the two hour clock is allowed to
    /// speak above anything a person sees.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> StaffWithoutNotesReadsAsync()
    {
        // Only the first 40 rows come back, so the team filter below can leave fewer than 40 even
        // when more people in the reader's teams are missing notes.
        var result = await authPortal.GetStaffMissingShiftNotesAsync(take: 40);
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The people-without-notes view is unavailable.";
            return null;
        }

        // The API's order is kept as it is. Sorting here would move the two hour cases down
        // beneath older two day ones.
        return result.Value!
            .Where(s => InTeams(s.TeamIds))
            .Select(s => new AreaRow(
                s.Name,
                Words.DescribeNoteMissing(s.Kind, s.StaffedOn) + WhosMissing(s),
                s.Overdue)
            {
                Date = Day(s.StaffedOn),
                Action = null
            })
            .ToList();
    }

    private async Task<IReadOnlyList<AreaRow>?> StaffActionCardReadsAsync()
    {
        // The look-ahead window comes from StaffActionCards.DaysAhead, so this read and that card
        // always use the same number of days.
        var result = await authPortal.GetStaffForActionAsync(
            daysAhead: StaffActionCards.DaysAhead, take: 50);
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The stuff-due-soon view is unavailable.";
            return null;
        }

        // Fresher before older, so a cut at the read limit drops the stale
        // file that was already over a year out of date rather than the
        // one that went stale yesterday and the reader has not yet seen.
        // And an unpopulated generic cert survives it, pushed to 9999 in
        // the query: a blank is a hole, a thing that is seven months
        // overdue is just a thing.
        return result.Value!
            .Where(s => InTeams(s.TeamIds))
            .OrderByDescending(s => s.OldestUpdateAt ?? DateTimeOffset.MaxValue)
            .Select(CommandCenterCards.StaffActionRow)
            .ToList();
    }

    private async Task<IReadOnlyList<AreaRow>?> SupportReadsAsync()
    {
        var result = await dashboards.GetWorkforceReadsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The support reads are unavailable.";
            return null;
        }
        // Leavers are filtered by TeamAllows. The other reads use InTeams, so a leaver can appear
        // here on a different team rule than the rest of the dashboard.
        return result.Value!.Leavers
            .Where(TeamAllows)
            .Select(s => new AreaRow(s.Name,
                (string.IsNullOrEmpty(s.Role)
                    ? ""
                    : s.Role + " · ") + "last came " + Day(s.LastShift),
                false)).ToList();
    }

    private async Task<IReadOnlyList<AreaRow>?> FeedReadsAsync()
    {
        var result = await dashboards.GetAnnouncementsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The announcements are unavailable.";
            return null;
        }
        // Announcements are not team-filtered. Every reader sees the same feed, newest first.
        return result.Value!.Items
            .OrderByDescending(j => j.Date)
            .Select(j => new AreaRow(
                Day(j.Date) + " · " + (j.AuthorName ?? "Your team"),
                j.Text, false)).ToList();
    }

    private async Task<IReadOnlyList<AreaRow>?> StrategicReadsAsync()
    {
        var result = await dashboards.GetStrategicAssessmentAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The strategic assessment is unavailable.";
            return null;
        }
        // SortOrder from the assessment decides the domain order, not the name or the rating.
        return result.Value!.Domains
            .OrderBy(x => x.SortOrder)
            .Select(x => new AreaRow(x.Name,
                $"Rated {x.Rating}"
                + (x.TargetRating is int t ? $", aiming for {t}" : "")
                + (x.StageWord is { Length: > 0 } w ? " · " + w : ""),
                false)).ToList();
    }

    /// <summary>
    /// The funding perspective: where the allocation stands against what
    /// has been allowed to date, and the authorisations already past it.
    /// Never a figure beside a percentage — the section's own rule.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> FundingAttentionReadsAsync()
    {
        var result = await funding.GetAuthorisationRowsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The funding position is unavailable.";
            return null;
        }

        // Materialised once because it is read twice below, once for the overspending rows and
        // once for the underspending rows.
        List<FundingAuthorisationRowDto> rows = result.Value!
            .Where(r => InTeams(r.TeamIds))
            .ToList();

        // Overspending rows come first with the largest variance leading, then underspending rows
        // by client id. On-pace and ended rows are left out completely.
        return rows
            .Where(r => r.Status == FundingPaceStatus.Overspending)
            .OrderByDescending(r => r.Variance)
            .ThenBy(r => r.ServiceClientId)
            .Concat(rows
                .Where(r => r.Status == FundingPaceStatus.Underspending)
                .OrderBy(r => r.ServiceClientId))
            .Select(r => new AreaRow(
                r.ClientName + " · " + r.ServiceName,
                r.AllowedToDate > 0
                    ? $"{FundingText.Percent(r.Variance, r.AllowedToDate)}% over what is allowed so far"
                    : "Spent before any of the allocation is allowed",
                AttentionFor(r)))
            .ToList();
    }

    private async Task<IReadOnlyList<AreaRow>?> FundingGroupsReadsAsync()
    {
        var result = await funding.GetAuthorisationRowsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The funding position is unavailable.";
            return null;
        }

        // Ended rows and rows with no allocation are dropped before grouping, so every group's
        // allocation sum is above zero for the percentages below.
        return result.Value!
            .Where(r => !r.Ended && r.Allocation > 0 && InTeams(r.TeamIds))
            .GroupBy(r => r.ServiceName)
            .OrderByDescending(g =>
                FundingText.Percent(g.Sum(r => r.Spent), g.Sum(r => r.Allocation))
                - FundingText.Percent(g.Sum(r => r.AllowedToDate), g.Sum(r => r.Allocation)))
            .Select(g =>
            {
                decimal allocation = g.Sum(r => r.Allocation);
                decimal spent = g.Sum(r => r.Spent);
                decimal allowed = g.Sum(r => r.AllowedToDate);
                return new AreaRow(
                    g.Key,
                    $"{FundingText.Percent(spent, allocation)}% used · "
                    + $"{FundingText.Percent(allowed, allocation)}% allowed so far · "
                    + Plural(g.Select(r => r.ServiceClientId).Distinct().Count(),
                        "client", "clients"),
                    spent > allowed);
            })
            .ToList();
    }

    private async Task<IReadOnlyList<DsChartBar>?> FundingServiceChartsAsync()
    {
        var result = await funding.GetAuthorisationRowsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The funding position is unavailable.";
            return null;
        }

        // Unlike the groups read, this one keeps ended rows and zero allocations, so
        // FundingText.Percent must cope with an allocation of zero.
        return result.Value!
            .Where(InTeams)
            .GroupBy(r =>
            {
                // A blank or whitespace service name would become its own unlabeled bar, so it is
                // folded into one named bucket.
                string name = r.ServiceName?.Trim() ?? "";
                return name.Length > 0 ? name : "No service named";
            })
            .Select(g =>
            {
                decimal allocation = g.Sum(r => r.Allocation);
                int usedPct = FundingText.Percent(g.Sum(r => r.Spent), allocation);
                int allowedPct = FundingText.Percent(g.Sum(r => r.AllowedToDate), allocation);
                int running = g.Count();
                bool over = usedPct > allowedPct;
                // The gap is always shown as a positive size. Its direction lives in `over`, which
                // picks "ahead" or "behind".
                int gap = Math.Abs(usedPct - allowedPct);
                DsChartBar chart = new(g.Key,
                    new[]
                    {
                        new DsChartPart("whole", 100),
                        new DsChartPart(over ? "ahead" : "used", Math.Min(100, usedPct))
                    })
                {
                    Sub = N(running) + " running",
                    End = usedPct + "%",
                    EndSub = usedPct == allowedPct
                        ? "on pace"
                        : over ? N(gap) + " ahead" : N(gap) + " behind",
                    Marker = allowedPct > 0 ? allowedPct : null,
                    Says = g.Key + ": " + usedPct + "% of the allocation used, "
                        + allowedPct + "% allowed by now, across "
                        + Plural(running, "service authorisation", "service authorisations")
                        + (usedPct == allowedPct
                            ? ", on pace."
                            : over ? ", " + Plural(gap, "point", "points") + " ahead of pace."
                                : ", " + Plural(gap, "point", "points") + " behind pace."),
                    Opens = "/funding?tab=overview", Warn = over
                };
                // The signed gap is kept alongside the chart so bars sort furthest ahead first and
                // furthest behind last, with the label breaking ties.
                return (gap: usedPct - allowedPct, chart);
            })
            .OrderByDescending(r => r.gap)
            .ThenBy(r => r.chart.Label)
            .Select(r => r.chart)
            .ToList();
    }

    /// <summary>
    /// Where the pressure is, drawn in its own terms. two-thirds-full and
    /// halfway-through look the same to someone glancing from across the
    /// table, so each bar answers the question the row alone does not: is
    /// the budget finished, or is the year.
    /// </summary>
    private async Task<IReadOnlyList<DsChartBar>?> FundingPositionChartsAsync()
    {
        var result = await funding.GetAuthorisationRowsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The funding position is unavailable.";
            return null;
        }

        // The coordinator is worked out inline here with the same rule as CoordinatorNameFor, so
        // the two must change together or the buckets will stop matching.
        return result.Value!
            .Where(r => r.Status != FundingPaceStatus.Ended && InTeams(r.TeamIds))
            .GroupBy(r => string.IsNullOrWhiteSpace(r.CoordinatorName)
                ? NoCoordinator
                : r.CoordinatorName.Trim())
            .Select(g =>
            {
                // A local function lets the totals below and the bar parts from Paces use exactly
                // the same count.
                int CountOf(FundingPaceStatus status) => g.Count(r => r.Status == status);

                int onPace = CountOf(FundingPaceStatus.OnPace);
                int overspending = CountOf(FundingPaceStatus.Overspending);
                int underspending = CountOf(FundingPaceStatus.Underspending);
                int running = g.Count();

                DsChartBar chart = new(g.Key,
                    Paces.Select(p => new DsChartPart(p.Item2.Tone, CountOf(p.Item1))).ToList())
                {
                    End = N(running),
                    EndSub = "running",
                    Says = g.Key
                        + ": "
                        + Plural(running, "running service authorisation",
                            "running service authorisations") + ", "
                        + N(onPace) + " on track, "
                        + N(overspending) + " overspending, "
                        + N(underspending)
                        + " underspending.",
                    Opens = "/funding?tab=overview",
                    Warn = overspending > 0
                };

                return (
                    overspending,
                    underspending,
                    running,
                    chart);
            })
            .OrderBy(r => r.chart.Label == NoCoordinator)
            .ThenByDescending(r => r.overspending)
            .ThenByDescending(r => r.underspending)
            .ThenByDescending(r => r.running)
            .ThenBy(r => r.chart.Label)
            .Select(r => r.chart)
            .ToList();
    }

    /// <summary>
    /// A bucket with nobody in it is a hole, and holes sort last so they
    /// cannot be mistaken for somebody in particular's workload.
    /// </summary>
    private const string NoCoordinator = "No coordinator recorded";

    /// <summary>
    /// Who is carrying the spend that has to be accounted for. Drawn as
    /// numbers rather than a coloured part: the thing someone is asking
    /// is "for whom?", and a colour only says it to a sighted reader.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> FundingCoordinatorRowsAsync()
    {
        var result = await funding.GetAuthorisationRowsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The funding position is unavailable.";
            return null;
        }

        // Grouped by CoordinatorNameFor, so blank and padded names land in the same bucket as the
        // charts.
        return result.Value!
            .Where(InTeams)
            .Where(r => r.Status != FundingPaceStatus.Ended)
            .GroupBy(CoordinatorNameFor)
            .OrderBy(g => g.Key == NoCoordinator ? 1 : 0)
            .ThenBy(g => g.Key)
            .Select(g =>
            {
                FundingAuthorisationRowDto[] rows = g.ToArray();
                // "To check" counts both overspending and underspending. On-pace rows add to
                // running only.
                int attention = Count(rows, FundingPaceStatus.Overspending)
                    + Count(rows, FundingPaceStatus.Underspending);
                return new AreaRow(g.Key,
                    N(rows.Length) + " running · " + N(attention) + " to check",
                    attention > 0);
            })
            .ToList();
    }

    /// <summary>The coordinator a row is counted under, named once.</summary>
    private static string CoordinatorNameFor(FundingAuthorisationRowDto r) =>
        string.IsNullOrWhiteSpace(r.CoordinatorName)
            ? NoCoordinator
            : r.CoordinatorName.Trim();

    private async Task<IReadOnlyList<AreaRow>?> FundingChasingRowsAsync()
    {
        var result = await funding.GetAuthorisationRowsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The funding position is unavailable.";
            return null;
        }

        return result.Value!
            .Where(r => r.Status != FundingPaceStatus.Ended && InTeams(r.TeamIds))
            .Where(r => r.AllowedToDate > 0
                && r.Spent > r.AllowedToDate * 1.25m)
            .OrderByDescending(r => r.Spent / r.AllowedToDate * 100m)
            .Select(r =>
            {
                int percentOfAllowed = FundingText.Percent(r.Spent, r.AllowedToDate);
                return new AreaRow(
                    r.ClientName + " · " + r.ServiceName,
                    "Spent " + Money(r.Spent) + " against " + Money(r.AllowedToDate)
                        + " allowed to date · "
                        + "up " + N(percentOfAllowed - 100) + "%",
                    true)
                {
                    Badge = percentOfAllowed + "%"
                };
            })
            .ToList();
    }

    /// <summary>
    /// Service lines with no authorisation in force, then those whose
    /// funding is about to run out, soonest first.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> ServiceFundingReadsAsync()
    {
        var result = await services.GetServiceLinesAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The service lines are unavailable.";
            return null;
        }

        List<ServiceLineListDto> lines = result.Value!
            .Where(l => InTeams(l.TeamIds))
            .ToList();

        var expiring = lines
            .Where(l => l.Status == ServiceLineStatus.Current
                && ServiceExpiryRules.IsExpiring(l.DaysUntilExpiry))
            .OrderBy(l => l.DaysUntilExpiry);

        var unfunded = lines
            .Where(l => l.Status is ServiceLineStatus.Current or ServiceLineStatus.OnHold
                && l.HasAuthorisation
                && !l.IsCurrentlyFunded
                && l.StartDate <= Today)
            .OrderBy(l => l.ClientName);

        // Unfunded lines lead and are flagged. Expiring lines follow and are not flagged.
        return unfunded
            .Select(l => new AreaRow(
                l.ClientName + " · " + l.ServiceTypeName,
                "No service authorisation in force",
                true))
            .Concat(expiring.Select(l => new AreaRow(
                l.ClientName + " · " + l.ServiceTypeName,
                l.DaysUntilExpiry == 0
                    ? "Ends today"
                    : "Ends " + (l.FundedUntil is { } until ? Day(until) : "soon")
                        + " · " + Plural(l.DaysUntilExpiry.GetValueOrDefault(), "day", "days")
                        + " left",
                false)))
            .ToList();
    }

    /// <summary>Service lines on hold, longest held first.</summary>
    private async Task<IReadOnlyList<AreaRow>?> ServicesOnHoldReadsAsync()
    {
        var result = await services.GetServiceLinesAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The service lines are unavailable.";
            return null;
        }

        return result.Value!
            .Where(l => l.Status == ServiceLineStatus.OnHold && InTeams(l.TeamIds))
            .OrderBy(l => l.HeldSince ?? DateTime.MaxValue)
            .ThenBy(l => l.ServiceClientId)
            .Select(l => new AreaRow(
                l.ClientName + " · " + l.ServiceTypeName,
                string.Join(" · ", new[]
                {
                    l.HeldSince is { } since ? "Held since " + Day(since) : "On hold",
                    l.HoldReason
                }.Where(x => !string.IsNullOrWhiteSpace(x))),
                HoldNeedsAttention(l)))
            .ToList();
    }

    /// <summary>
    /// Services coming and going: exits waiting for approval, starts in
    /// the next two weeks, and starts and ends in the last two weeks.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> ServiceMovementReadsAsync()
    {
        var result = await services.GetServiceLinesAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The service lines are unavailable.";
            return null;
        }

        List<ServiceLineListDto> lines = result.Value!
            .Where(l => l.ExitReason != ReasonForExit.EnteredInError && InTeams(l.TeamIds))
            .ToList();

        var starting = lines
            .Where(l => l.StartDate.Date > Today && l.StartDate.Date <= Today.AddDays(14))
            .OrderBy(l => l.StartDate);

        var started = lines
            .Where(l => l.StartDate.Date >= Today.AddDays(-14) && l.StartDate.Date <= Today)
            .OrderByDescending(l => l.StartDate);

        var ended = lines
            .Where(l => l.EndedOn is { } end
                && end.Date >= Today.AddDays(-14)
                && end.Date <= Today)
            .OrderByDescending(l => l.EndedOn);

        var exiting = lines
            .Where(l => l.IsExitPending)
            .OrderBy(l => l.ClientName);

        // A line can appear in more than one section, for example both exiting and recently
        // started. Nothing removes duplicates between sections.
        return exiting
            .Select(l => new AreaRow(
                l.ClientName + " · " + l.ServiceTypeName,
                "Exit waiting for approval",
                true))
            .Concat(starting.Select(l => new AreaRow(
                l.ClientName + " · " + l.ServiceTypeName,
                "Starts " + Day(l.StartDate),
                false)))
            .Concat(started.Select(l => new AreaRow(
                l.ClientName + " · " + l.ServiceTypeName,
                "Started " + Day(l.StartDate),
                false)))
            .Concat(ended.Select(l => new AreaRow(
                l.ClientName + " · " + l.ServiceTypeName,
                "Ended " + Day(l.EndedOn!.Value),
                false)))
            .ToList();
    }

    private async Task<AreaCount[]?> GenerationCountsAsync()
    {
        var state = await funding.GetGenerationStateAsync();
        if (state.Failed)
        {
            lastFailure = state.FailureMessage
                ?? "Generation status is unavailable.";
            return null;
        }

        // One line per stream that has something ready. A stream with
        // nothing waiting is left off rather than shown as empty.
        return state.Value!
            .Where(k => k.Ready > 0)
            .Select(k => new AreaCount(
                k.KindLabel.ToLowerInvariant(),
                N(k.Ready),
                false))
            .ToArray();
    }

    /// <summary>
    /// The same state again, read per stream: how many are ready, and for
    /// what window.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> GenerationReviewReadsAsync()
    {
        var state = await funding.GetGenerationStateAsync();
        if (state.Failed)
        {
            lastFailure = state.FailureMessage
                ?? "Generation status is unavailable.";
            return null;
        }

        // Every stream is listed here, including ones with nothing ready, unlike the counts above.
        return state.Value!
            .Select(k =>
            {
                // The window is shown only when both ends are known. With one end missing, no
                // dates are shown.
                string window = k.PeriodStart is { } from && k.PeriodEnd is { } to
                    ? " · " + Day(from) + " to " + Day(to)
                    : "";
                return new AreaRow(
                    k.KindLabel,
                    N(k.Ready) + " " + k.ReadyNoun + window,
                    false);
            })
            .ToList();
    }

    /// <summary>
    /// Every direct credit: the ones not yet run first, then those already
    /// run, most recent first.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> DirectCreditsReadsAsync()
    {
        var result = await funding.GetDirectCreditsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "Direct credit status is unavailable.";
            return null;
        }

        var credits = result.Value!;

        var open = credits
            .Where(c => c.Status != DirectCreditStatus.Ran)
            .OrderByDescending(c => c.Status)
            .ThenByDescending(c => c.OpenedOn);

        var ran = credits
            .Where(c => c.Status == DirectCreditStatus.Ran)
            .OrderByDescending(c => c.RanOn);

        return open
            .Concat(ran)
            .Select(c =>
            {
                string what = (c.Reference ?? "Direct credit")
                    + " · " + c.StatusWord;
                // A run credit with no RanOn falls through to its processing date, or shows no
                // date at all.
                string when = c.Status == DirectCreditStatus.Ran && c.RanOn is { } ranOn
                    ? " · run " + Day(ranOn)
                    : c.ProcessingDate is { } due
                        ? " · processing " + Day(due)
                        : "";
                return new AreaRow(what,
                    Plural(c.Claims, "claim", "claims") + when,
                    CreditNeedsAttention(c));
            })
            .ToList();
    }

    private async Task<IReadOnlyList<AreaRow>?> RecentInvoiceRunsReadsAsync()
    {
        var result = await funding.GetInvoiceRunsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "Recent invoice runs are unavailable.";
            return null;
        }

        // Runs grouped by stream, the busiest stream first.
        return result.Value!
            .GroupBy(r => r.StreamLabel)
            .OrderByDescending(g => g.Count())
            .Select(g => new AreaRow(
                g.Key,
                Plural(g.Count(), "run", "runs")
                    + " · " + Plural(g.Sum(r => r.LineCount), "line", "lines")
                    + " · latest " + Day(g.Max(r => r.InvoicedAt!.Value)),
                false))
            .ToList();
    }

    /// <summary>One service authorisation against what it has been paid.</summary>
    private async Task<IReadOnlyList<AreaRow>?> FundingServiceRowsAsync()
    {
        var result = await funding.GetAuthorisationRowsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "The funding position is unavailable.";
            return null;
        }

        return result.Value!
            .Where(r => r.Status != FundingPaceStatus.Ended)
            .Where(InTeams)
            .OrderByDescending(r => r.Status == FundingPaceStatus.Overspending)
            .ThenByDescending(r => r.Status == FundingPaceStatus.Underspending)
            .ThenBy(r => r.ServiceClientId)
            .Select(r => new AreaRow(
                r.ClientName + " · " + r.ServiceName,
                FundingText.StatusLine(r),
                r.Status != FundingPaceStatus.OnPace))
            .ToList();
    }

    /// <summary>
    /// The supervisor's own team, sorted ready to rate. Fixing the
    /// order was not enough: a supervisor still had to go and open
    /// each one, which is this list pointing at the old page.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> PracticeReadsAsync()
    {
        var result = await directory.GetTeamAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage ?? "The practice reads are unavailable.";
            return null;
        }

        return result.Value!
            // Open the conversation with the person themselves. Most
            // rows on the dashboard go through competence first,
            // because the dashboard is a summary; this one is the
            // exception, because the only honest action on a list of
            // names with nothing attached is to talk to them.
            .Select(s => new AreaRow(
                $"{s.FirstName} {s.LastName}",
                (string.IsNullOrWhiteSpace(s.Role) ? "" : s.Role + " · ") +
                (s.CompActualRating is int r
                    ? "Rated " + r
                    : "Not yet rated this year"),
                s.CompActualRating is null)
            {
                // A dash marks a person who has not been rated this year, matching the flag set on
                // that row.
                Badge = s.CompActualRating is int rating ? rating.ToString() : "—",
                Action = "Record a practice contact",
                Route = "/competence/" + s.Id + "?tab=Practice%20Contacts",
                More = Sibling("team")
            })
            .ToArray();
    }

    /// <summary>
    /// The documents one supervisor's recent reads have opened,
    /// with the client each belongs to and when it was looked at.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> DocumentReadsAsync()
    {
        var result = await directory.GetTeamAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage ?? "The action list is unavailable.";
            return null;
        }

        var staff = result.Value!
            .Where(s => s.IsActive)
            .OrderBy(s => s.DisplayName)
            .Select(s => new
            {
                Name = $"{s.FirstName} {s.LastName}",
                s.Id, s.PersonId
            })
            .ToArray();

        DateOnly today = DateOnly.FromDateTime(DateTime.Today);
        // LoadAll is given a look-back that widens by 14 days for each attempt i, going back
        // DeadlineDays plus 14 times (i+1) days.
        var activity = await LoadAll(i => documents.GetActivityAsync(
            today.AddDays(-DeadlineDays - 14 * (i + 1)), today,
            MyDocumentCount.Limit));
        // No fallback message is set here, so lastFailure may be null after this failure.
        if (activity.Failed)
        {
            lastFailure = activity.FailureMessage;
            return null;
        }
        var all = activity.Value!;

        return staff
            .SelectMany(s => all
                .Where(d => d.ActorUserId == s.PersonId
                    && d.Action is DocumentAction.Read or DocumentAction.Opened)
                .OrderByDescending(d => d.OccurredAt)
                .Take(MyDocumentCount.Limit)
                .Select(d => new AreaRow(
                    d.DocumentName,
                    " · " + Clients.Who(d.ClientFirstName, d.ClientLastName, "the client")
                        + " · " + Minute(d.OccurredAt),
                    false)
                {
                    Route = "/management/document-review?term="
                        + Uri.EscapeDataString(d.DocumentName)
                        + StaffFor(s.Id, Sibling("staff"))
                }))
            .ToArray();
    }

    /// <summary>
    /// Indicators with evidence logged against them that is waiting for
    /// a management judgment.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> IndicatorLogReadsAsync()
    {
        var result = await dashboards.GetIndicatorsAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "Indicator review is unavailable.";
            return null;
        }

        return result.Value!
            .Where(i => i.Status == IndicatorEvidenceStatus.Review
                && InTeams(CategoryBand(i.Category)))
            .Select(i => new
            {
                Indicator = i,
                Area = Chain(i.Domain, i.Practice, i.Indicator),
                Message = i.Status switch
                {
                    IndicatorEvidenceStatus.Review
                        => "ISOC evidence is logged and needs review.",
                    _ => Words.ReviewState(i.Status)
                }
            })
            .Select(v => new AreaRow(
                v.Area,
                v.Indicator.Quality + " evidence",
                true)
            {
                Message = v.Message,
                Badge = Words.ReviewState(v.Indicator.Status),
                Action = "Record management judgment",
                Route = v.Indicator.ReviewId is { } review
                    ? "/quality/indicators/review" + Stay() + "&review=" + review
                    : "/quality/indicators/" + v.Indicator.Indicator + Stay()
            })
            .ToList();
    }

    /// <summary>
    /// Documents that went through review or approval today, drafts and
    /// the folder's own bookkeeping pages excluded, worst first: a likely
    /// AI extraction leads, then anything awaiting approval.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> GeneratedDocumentsReadsAsync()
    {
        DateTime today = DateTime.Today;
        var result = await documents.GetActivityAsync(
            DateOnly.FromDateTime(today.AddDays(-30)),
            DateOnly.FromDateTime(today),
            GeneratedDocumentCount.Limit * 2);
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "Document activity is unavailable.";
            return null;
        }

        // The method summary says today and worst first, but the code reads 30 days and keeps the
        // order the API returned.
        return result.Value!
            .Where(d => d.Action is DocumentAction.ReviewStarted
                or DocumentAction.SubmittedForApproval
                or DocumentAction.Approved)
            .Where(DocumentReaches.Anyone)
            .Select(d =>
            {
                bool extraction = d.LikelyAiExtracted;
                string action = extraction
                    ? "AI extraction, unchanged"
                    : d.Action switch
                    {
                        DocumentAction.ReviewStarted => "Review started",
                        DocumentAction.SubmittedForApproval => "Awaiting approval",
                        _ => Words.DocumentActionWord(d.Action)
                    };
                return new AreaRow(
                    d.DocumentName,
                    action + " · " + (d.ClientFirstName is null
                        ? (d.PersonName ?? d.ActorName)
                        : d.ClientFirstName + " " + d.ClientLastName) + " · " + Minute(d.OccurredAt),
                    extraction || d.Action == DocumentAction.SubmittedForApproval);
            })
            .ToArray();
    }

    /// <summary>
    /// The case notes on the dashboard: what was last added to each of a
    /// supervisor's own clients' charts, plain words down to the minute.
    /// A first-time note is a larger thing to have missed than an edit,
    /// so the two are not alarmed alike.
    /// </summary>
    private async Task<IReadOnlyList<AreaRow>?> CaseNotesReadsAsync()
    {
        var result = await clients.GetCaseNoteActivityAsync();
        if (result.Failed)
        {
            lastFailure = result.FailureMessage
                ?? "Case note activity is unavailable.";
            return null;
        }

        return result.Value!
            .Select(a => new AreaRow(
                $"{a.FirstName} {a.LastName}",
                (a.LastEditorName is null
                    ? "A new note was added"
                    : a.LastEditorName + " updated the case notes")
                + " · " + Minute(a.LastAddedAt),
                a.LastEditorName is null))
            .ToArray();
    }
}
