/*
 * Builds two people charts for the manager area: staff review timing and gaps in required records.
 * Each method first counts its rows into state buckets, then ranks them to pick up to eight detail
 * bars, and writes one sentence that serves as the whole-bar text and starts the chart's overall
 * text. The whole bar drops empty buckets, while the legend keys and counts keep every bucket.
 * Both methods are static, share no state and read only their arguments.
 */
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.People;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    /// <summary>Folds the staff roster into who is late, due soon, with the reviewer, up to date or unscheduled.</summary>
    private static AreaChart ReviewsChart(IReadOnlyList<StaffReviewDueRowDto> staff, DateTime today)
    {
        // Rows with the reviewer are counted here and kept out of every date bucket below, so a
        // due date on such a row never makes it late.
        var reviewerCount = staff.Count(r => r.WithReviewer);
        var dated = staff.Where(r => !r.WithReviewer)
                         .Select(r => { var (date, flag) = ReviewDate(r); return (Row: r, Date: date, Flag: flag); })
                         .ToList();
        // Sorting ascending by date puts the earliest due date first, so the longest overdue come
        // first in the bars.
        var late = dated.Where(x => x.Date is { } due && due < today)
                        .OrderBy(x => x.Date).ToList();
        // The window is inclusive at both ends. With today as 1 June, a review due on 1 July falls
        // here, and one due on 2 July counts as ok.
        var soon = dated.Where(x => x.Date is { } due && due >= today && due <= today.AddDays(30))
                        .OrderBy(x => x.Date).ToList();
        var ok = dated.Count(x => x.Date is { } due && due > today.AddDays(30));
        // These rows add to neither the overdue nor the not-yet-overdue figure.
        var none = dated.Count(x => x.Date is null);
        // For example, 10 staff with 2 late, 3 soon, 1 with the reviewer, 2 ok and 2 unscheduled
        // give 6 not yet overdue, which rounds to 60%.
        var notYetOverdue = soon.Count + ok + reviewerCount;
        var cleanPercent = (int)Math.Round(100.0 * notYetOverdue / staff.Count);

        var keys = new DsChartKey("late", ResStateOverdue, "bad");
        var soonKey = new DsChartKey("soon", "Due in 30 days", "warn");
        var readyKey = new DsChartKey("ok", "Up to date", "good");
        var withKey = new DsChartKey("with", "With the reviewer", "info");
        var noneKey = new DsChartKey("none", "No review scheduled", "muted");

        (DsChartKey Key, int Count)[] placed =
        [
            (keys, late.Count), (soonKey, soon.Count), (withKey, reviewerCount),
            (readyKey, ok), (noneKey, none)
        ];

        // When any review is late, only late rows get bars and due-soon rows get none. Otherwise
        // the soonest due-soon rows are shown.
        var most = (late.Count > 0 ? late : soon).Take(8).Select(x =>
        {
            var date  = x.Date!.Value;
            // The absolute value gives a positive day count on both sides of today.
            var days  = Math.Abs((date - today).Days);
            var side  = late.Count > 0 ? "late" : "soon";
            var state = ReviewState(x.Row, x.Flag);
            // A bar with zero days still gets a length of 0.5, so a review due today stays
            // visible, while its label shows the real count.
            return new DsChartBar(x.Row.Name, [new DsChartPart(side, Math.Max(days, 0.5), N(days))])
            {
                Sub  = state,
                End  = late.Count > 0 ? Plural(days, "day over", "days over") : days == 0 ? "due today" : string.Concat("in ", Plural(days, "day", "days")),
                Says = late.Count > 0
                    ? $"{x.Row.Name}: {state.ToLowerInvariant()} was due {Day(date)}, {Plural(days, "day", "days")} ago."
                    : $"{x.Row.Name}: {state.ToLowerInvariant()} is due {Day(date)}{(days == 0 ? ", today" : string.Concat(", in ", Plural(days, "day", "days")))}.",
                Opens = "/people?tab=reviews",
                Warn  = late.Count > 0
            };
        }).ToList();

        // This is the size of the list the bars were drawn from, so the note reports only the rows
        // left out after the first eight.
        var flagged = late.Count > 0 ? late.Count : soon.Count;
        var sentence = $"{N(notYetOverdue)} of {Plural(staff.Count, "staff member has", "staff have")} their next review not yet overdue ({cleanPercent}%). " +
                       $"{N(late.Count)} overdue, {N(soon.Count)} due in the next 30 days, " +
                       $"{N(reviewerCount)} with the reviewer, {N(ok)} later and {N(none)} with no review scheduled.";
        // Each bar's spoken text is appended after the summary sentence, so the overall text reads
        // the shown people in bar order.
        return new(sentence + (most.Count > 0 ? " " + string.Join(" ", most.Select(b => b.Says)) : ""))
        {
            // Zero-count buckets are left out of the whole bar's parts, but keys and counts still
            // list all five in the fixed order.
            Big       = $"{cleanPercent}%",
            BigWord   = "not yet overdue",
            Whole     = new DsChartBar("", placed.Where(p => p.Count > 0)
                                          .Select(p => new DsChartPart(p.Key.Key, p.Count, N(p.Count)))
                                          .ToList()) { Says = sentence },
            WholeKeys  = placed.Select(p => p.Key).ToList(),
            WholeCounts = placed.ToDictionary(p => p.Key.Key, p => N(p.Count)),
            Heading   = late.Count > 0 ? "Overdue longest"
                      : soon.Count > 0 ? "None overdue: due soonest"
                      : "No review is overdue or due in the next 30 days.",
            Keys      = late.Count > 0 ? [keys] : soon.Count > 0 ? [soonKey] : [],
            Bars      = most,
            Note      = flagged > most.Count ? N(flagged - most.Count) + " more " + (late.Count > 0 ? "overdue" : "due in the next 30 days") + "." : null
        };
    }

    /// <summary>Counts the gaps in required records as missing, expired or failed and expiring, overall and by record.</summary>
    private static AreaChart CredentialsChart(IReadOnlyList<MissingRecordRowDto> gaps, int windowDays)
    {
        var missingKey  = new DsChartKey("missing", "Missing", "info");
        var lapsedKey   = new DsChartKey("lapsed", "Expired or failed", "bad");
        var expiringKey = new DsChartKey("expiring", "Expiring", "warn");
        // The lapsed total relies on IsLapsed, so it can cover more than one state value.
        var missing  = gaps.Count(r => r.State == MissingState.Missing);
        var lapsed   = gaps.Count(r => IsLapsed(r.State));
        var expiring = gaps.Count(r => r.State == MissingState.Expiring);

        // Rows with a blank Item are grouped under their RequirementKey instead.
        var records = gaps.GroupBy(r => string.IsNullOrWhiteSpace(r.Item) ? r.RequirementKey : r.Item)
                          .Select(g => (Record: g.Key,
                                        Missing: g.Count(r => r.State == MissingState.Missing),
                                        Lapsed: g.Count(r => IsLapsed(r.State)),
                                        Expiring: g.Count(r => r.State == MissingState.Expiring),
                                        People: g.Select(r => (r.Kind, r.UserId)).Distinct().Count()))
                          .OrderByDescending(g => g.Missing + g.Lapsed + g.Expiring)
                          .ThenByDescending(g => g.Lapsed)
                          .ThenBy(g => g.Record)
                          .ToList();

        var rows = records.Take(8).Select(g => new DsChartBar(g.Record,
            [
                new DsChartPart("missing", g.Missing, N(g.Missing)),
                new DsChartPart("lapsed", g.Lapsed, N(g.Lapsed)),
                new DsChartPart("expiring", g.Expiring, N(g.Expiring))
            ])
            {
                // The end label shows people, while the parts show gap counts, so the two can
                // differ.
                End   = Plural(g.People, "person", "people"),
                Says  = $"{g.Record}: {Plural(g.Missing + g.Lapsed + g.Expiring, "gap", "gaps")}, {N(g.Missing)} missing, {N(g.Lapsed)} expired or failed and {N(g.Expiring)} expiring within {Plural(windowDays, "day", "days")}.",
                Opens = "/people?tab=missing",
                Warn  = g.Lapsed > 0
            }).ToList();

        var sentence = $"{Plural(gaps.Count, "gap", "gaps")} in required records: {N(missing)} missing, {N(lapsed)} expired or failed and {N(expiring)} expiring within {Plural(windowDays, "day", "days")}.";

        (DsChartKey Key, int Count)[] placed =
        [
            (missingKey, missing), (lapsedKey, lapsed), (expiringKey, expiring)
        ];

        // Every shown record's text follows the sentence, in rank order.
        return new(sentence + " By record, most first: " + string.Join(" ", rows.Select(b => b.Says)))
        {
            // The headline number is the full row count, not the sum of the three buckets.
            Big         = N(gaps.Count),
            BigWord     = gaps.Count == 1 ? "gap in a required record" : "gaps in required records",
            Whole       = new DsChartBar("", placed.Where(p => p.Count > 0)
                                            .Select(p => new DsChartPart(p.Key.Key, p.Count, N(p.Count)))
                                            .ToList()) { Says = sentence },
            WholeKeys   = placed.Select(p => p.Key).ToList(),
            WholeCounts = placed.ToDictionary(p => p.Key.Key, p => N(p.Count)),
            Heading     = "By required record, most first · expiring means within " + Plural(windowDays, "day", "days"),
            Keys        = [missingKey, lapsedKey, expiringKey],
            Bars        = rows,
            Note        = records.Count > rows.Count ? Plural(records.Count - rows.Count, "more record", "more records") + " with gaps." : null
        };
    }
}
