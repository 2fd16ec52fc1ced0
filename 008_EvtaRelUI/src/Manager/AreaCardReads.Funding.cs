/*
 * Turns funding, claim and audit data fetched through the API client into figures and charts for
 * the manager's area cards. ReadFunding maps a card id to the reader that builds that card's
 * figure, and returns null for any id it does not list. Readers fetch through Shared, under a key
 * that names the request and its range. They count against Today, with weeks starting on the
 * Monday that GenerationRules gives for Today. AllocationChart builds a headline chart that
 * compares spend with the share allowed by now, in total and for each service.
 */
using Raldalio.Application.Interfaces;
using Raldalio.Client;
using Raldalio.Core.Time;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Audit;
using Raldalio.Client.Funding;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Plan;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    /// <summary>
    /// A cancellation reason takes priority over any staff detail, and an empty reason counts as no
    /// reason.
    /// </summary>
    public static string NextVisitLine(VisitDto n)
    {
        if (!string.IsNullOrEmpty(n.CancelledWhy))
            return n.CancelledWhy + ".";
        // With no staff named, a placeholder is shown, and IsNow only changes the wording once a
        // name is present.
        return n.StaffName is null
            ? "Support worker to be confirmed."
            : $"{n.StaffName} is {(n.IsNow ? "with you now" : "coming next")}.";
    }

    /// <summary>
    /// Each case starts a new fetch when it is called, and an unlisted card gives null rather than
    /// a task.
    /// </summary>
    private Task<AreaFigure>? ReadFunding(string card, IRaldalioApiClient api)
        => card switch
        {
            "funding-overspending" => OverspendingAsync(api),
            "funding-allocation-used" => AllocationUsedAsync(api),
            "funding-pace" => FundingPaceAsync(api),
            "funding-pace-by-coordinator" => FundingPaceByCoordinatorAsync(api),
            "claims-processed" => ClaimsProcessedAsync(api),
            "funding-claims-by-month" => ClaimsByMonthAsync(api),
            "funding-history" => FundingHistoryAsync(api),
            "services-expiring" => ServicesExpiringAsync(api),
            "services-on-hold" => ServicesOnHoldAsync(api),
            "services-starting-ending" => ServicesStartingEndingAsync(api),
            "claim-runs-ready" => ClaimRunsReadyAsync(api),
            "direct-credits" => DirectCreditsAsync(api),
            "invoiced-by-stream" => InvoicedThisYearAsync(api),
            "funder-rates-coming" => FunderRatesComingAsync(api),
            "agreements-to-send" => AgreementsToSendAsync(api),
            _ => null,
        };

    // The headline picture, drawn about the organisation. The mark is the share allowed by now.
    private static AreaChart AllocationChart(IReadOnlyList<FundingAuthorisationRowDto> running, string line)
    {
        // Totals are taken across every running row, so the headline percent is weighted by
        // allocation and is not an average of the service percents.
        var allocated = running.Sum(r => r.Allocation);
        var percent = FundingText.Percent(running.Sum(r => r.Spent), allocated);
        var allowed = FundingText.Percent(running.Sum(r => r.AllowedToDate), allocated);
        var wholeKey = new DsChartKey("whole", "Whole allocation", "pale");
        var usedKey = new DsChartKey("used", "Used, on or behind pace", "brand");
        var aheadKey = new DsChartKey("ahead", "Used, ahead of pace", "bad");
        var leftKey = new DsChartKey("left", "Not yet used", "pale");
        // Service names are trimmed before grouping, and all blank names share one "No service
        // named" bar.
        var bars = running
            .GroupBy(r => string.IsNullOrWhiteSpace(r.ServiceName) ? "No service named" : r.ServiceName.Trim())
            .Select(g =>
            {
                var gAlloc = g.Sum(r => r.Allocation);
                var gPct = FundingText.Percent(g.Sum(r => r.Spent), gAlloc);
                var gAllowed = FundingText.Percent(g.Sum(r => r.AllowedToDate), gAlloc);
                var gCount = g.Count();
                // For example, 60% used with 50% allowed is ahead by a distance of 10, which gives
                // "10 points ahead", an "ahead" part and a warning. At 40% used it would be 10
                // points behind.
                var ahead = gPct > gAllowed;
                var distance = Math.Abs(gPct - gAllowed);
                var whole = new DsChartPart("whole", 100, null);
                // The used part is capped at 100 so that an overspent service never draws past its
                // whole-allocation part.
                var used = new DsChartPart(ahead ? "ahead" : "used", Math.Min(100, gPct), null);
                var part = new List<DsChartPart> { whole, used };
                // Gap is signed and negative when behind. Sorting ascending puts gaps of -20, -5
                // and +10 in that order, with ties broken by label.
                return (Gap: gPct - gAllowed, Bar: new DsChartBar(g.Key, part)
                {
                    Sub = Plural(gCount, "service authorisation", "service authorisations") + " running",
                    End = $"{gPct}%",
                    EndSub = gPct == gAllowed ? "on pace" : ahead ? Plural(distance, "point", "points") + " ahead" : Plural(distance, "point", "points") + " behind",
                    Marker = gAllowed > 0 ? gAllowed : null,
                    Says = $"{g.Key}: {gPct}% of the allocation used, {gAllowed}% allowed by now, across {Plural(gCount, "service authorisation", "service authorisations")}"
                        + (gPct == gAllowed ? ", on pace." : ahead ? $", {Plural(distance, "point", "points")} ahead of pace." : $", {Plural(distance, "point", "points")} behind pace."),
                    Opens = "/funding?tab=overview",
                    Warn = ahead,
                });
            })
            .OrderBy(r => r.Gap)
            .ThenBy(r => r.Bar.Label)
            .Select(r => r.Bar)
            .ToList();
        // The headline bar's colour comes from the totals alone, so it can show ahead of pace
        // while most services are behind.
        var keyForPercent = percent > allowed ? aheadKey : usedKey;

        // The spoken summary lists every service bar, even though only the first eight are drawn.
        var chart = new AreaChart(
            $"{line} {percent}% of the allocation used, {allowed}% allowed by now. By service, furthest behind pace first: "
            + string.Join(" ", bars.Select(r => r.Says)))
        {
            // A headline of 120% draws a used part of 100 and a remaining part of 0. With eleven
            // services, the note reads "3 more services".
            Big = $"{percent}%",
            BigWord = "of the allocation used",
            Whole = new DsChartBar("",
                new List<DsChartPart>
                {
                    new(keyForPercent.Key, Math.Min(100, percent), $"{percent}%"),
                    new(leftKey.Key, Math.Max(0, 100 - percent), null),
                })
            {
                Marker = allowed > 0 ? allowed : null,
                Says = $"{percent}% of the allocation used, {allowed}% allowed by now.",
            },
            WholeKeys = new List<DsChartKey> { keyForPercent, leftKey },
            Heading = "By service: the share used, with a mark at the share allowed by now, furthest behind first",
            Keys = new List<DsChartKey> { usedKey, aheadKey, wholeKey },
            Bars = bars.Take(8).ToList(),
            Overlay = true,
            Note = bars.Count > 8 ? Plural(bars.Count - 8, "more service", "more services") + " on the Funding overview" : null,
        };

        return chart;
    }

    private async Task<AreaFigure> ClaimsProcessedAsync(IRaldalioApiClient api)
    {
        // The window runs from four weeks before this week's Monday through Today. The folded
        // claims are then limited to the teams in view.
        var monday = GenerationRules.MondayOf(Today);
        var from = monday.AddDays(-28);
        var claims = ClaimSplitFold.Fold(await Shared($"funding-claims-{from:yyyyMMdd}", () => api.GetFundingClaimsAsync(from, Today))).Where(c => InTeams(c.TeamIds)).ToList();
        // Claims with no processed date never count towards this week.
        var week = claims.Count(c => c.DateProcessed is { } d && d >= monday);
        var held = claims.Count(c => c.Status == ServiceClaimStatus.OnHold);
        // Claims counted as not yet paid are only those still to create or still to send.
        var pending = claims.Count(c => c.Status is ServiceClaimStatus.ToCreate or ServiceClaimStatus.ToSend);
        // On-hold claims come first, then the rest newest first. A claim's processed date is used
        // where it has one, otherwise its start date, and on-hold rows are flagged.
        var recent = claims
            .OrderByDescending(c => c.Status == ServiceClaimStatus.OnHold)
            .ThenByDescending(c => c.DateProcessed ?? c.ClaimStartDate)
            .Take(12)
            .Select(c => new AreaRow(
                $"{c.ClientName} · {c.PurposeDisplay}",
                string.Join(" · ", new[] { c.PayeeName, c.StatusDisplay, c.DateProcessed is null ? null : Day(c.DateProcessed.Value) }.Where(x => !string.IsNullOrEmpty(x))),
                c.Status == ServiceClaimStatus.OnHold))
            .ToList();

        // The headline figure is this week's processed count, and a zero count gets its own
        // sentence.
        return new(N(week), week == 0 ? "No claim processed this week yet." : Plural(week, "claim", "claims") + " processed this week.", false)
        {
            Counts = new List<AreaCount>
            {
                new("this week", N(week)), new("on hold", N(held), held > 0), new("not yet paid", N(pending)),
            },
            Rows = recent,
            Empty = "No claims processed in the last four weeks.",
        };
    }

    // The record of who changed the funding and when, for the people who have
    // to be able to answer for it. Changes «since midnight» and «this week», with
    // the most recent alongside.
    private async Task<AreaFigure> FundingHistoryAsync(IRaldalioApiClient api)
    {
        // Only the latest 300 log entries are read, so the day and week counts cover only those
        // entries.
        var history = (await Shared("funding-log-300", () => api.GetFundingLogAsync(300))).OrderByDescending(a => a.OccurredAt).ToList();
        // Entry times are converted to New Zealand time before they are compared with Today and
        // with Monday, so the counts follow the local day.
        var today = history.Count(a => NzClock.ToNz(a.OccurredAt) >= Today);
        var week = history.Count(a => NzClock.ToNz(a.OccurredAt) >= GenerationRules.MondayOf(Today));

        // Entries with no client name are shown as belonging to the organisation.
        return new(N(today), today == 0 ? "No funding changes today." : Plural(today, "change", "changes") + " today.", false)
        {
            Counts = new List<AreaCount> { new("today", N(today)), new("this week", N(week)) },
            Rows = history.Take(12).Select(a => new AreaRow(
                FundingAuditWords.Label(a.Category) + " · " + (!string.IsNullOrEmpty(a.ClientName) ? a.ClientName : "The organisation"),
                string.Join(" · ", new[] { a.PerformedByName, Day(NzClock.ToNz(a.OccurredAt)) }.Where(x => !string.IsNullOrEmpty(x))),
                false)).ToList(),
            Empty = "No funding changes recorded.",
        };
    }
}
