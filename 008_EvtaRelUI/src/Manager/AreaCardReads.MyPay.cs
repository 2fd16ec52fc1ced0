/*
 * Builds two of the manager's own cards: his hours this fortnight and his pay queries. HoursAsync
 * reads six fortnights in parallel, one for each 14-day step back from today. It turns them into a
 * headline, counts, a chart of paid and still-to-come hours with a target line, and a spoken
 * summary that ends with each column's own text. PayQueriesAsync keeps his raised pay queries,
 * splits them into open and closed, and lists up to twelve. Both use helpers on the class such as
 * N, Plural and Hours for the wording.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The manager's own HR data: what he has coming, what he has been paid, his record, his reviews, and what is open on him.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>What is coming and has been paid this fortnight, read the way his hours page reads them.</summary>
    public async Task<AreaFigure> HoursAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        var today = Today;

        // Step 0 is today, so the first read is the current fortnight; steps 1 to 5 go back 14,
        // 28, 42, 56 and 70 days.
        var all = await Task.WhenAll(Enumerable.Range(0, 6).Select(step => today.AddDays(-14 * step)).Select(day => FortnightHours(api, me, day)));
        // If two of the dates land in the same pay period, only the first read is kept, so no
        // period is charted twice.
        var fortnights = all.GroupBy(x => x.From).Select(g => g.First()).OrderBy(x => x.From).ToList();

        // Task.WhenAll keeps the order of the steps, so index 0 is today's read, not the earliest
        // fortnight.
        var now = all[0];
        var target = TargetHoursOf(now);

        var finished = fortnights.Where(x => x.From < now.From).ToList();
        // Only finished fortnights with a target are judged: with targets 60, none and 60, and
        // paid 55, 40 and 62, under is 1 and judged is 2.
        int under = finished.Count(x => TargetHoursOf(x) is { } t && x.PaidHours < t), judged = finished.Count(x => TargetHoursOf(x) is not null);

        var slab = new DsChartKey("paid", "Paid hours", "brand");
        var come = new DsChartKey("tocome", "Still to come", "info");
        var chart = fortnights.Select(x =>
        {
            var t = TargetHoursOf(x);
            var done = x.PaidHours;
            // Each column stacks paid hours under the rostered hours still to come, so its height
            // is their sum.
            return new DsChartColumn(x.PeriodLabel, [new DsChartPart("paid", done, Hours(done)),
                new DsChartPart("tocome", x.RosteredHours, Hours(x.RosteredHours))])
            {
                Line = t,
                Cap = t is { } v ? $"{v:0.#}h target" : null,
                Says = $"{x.PeriodLabel}, {Hours(done + x.RosteredHours)}" + (t is { } m ? $" of {Hours(m)} target." : "."),
            };
        }).ToList();

        // Every axis has to read against the top of the bars
        var peak = Math.Max(1, DsChart.Max(chart));
        // Ticks run from one step up to the highest multiple not above the peak: a peak of 37
        // picks step 10 and gives ticks 10, 20 and 30, while a peak under 5 gives none.
        var step = peak <= 20 ? 5 : peak <= 50 ? 10 : 25;

        // With no target, the read's reason is shown with its trailing full stops trimmed and one
        // put back.
        string whether = target is { } tg ? $"Paid hours each pay period against your target of {Hours(tg)} this fortnight." : (string.IsNullOrWhiteSpace(now.NoTargetReason) ? $"Paid hours each pay period. No target is set for you." : $"Paid hours each pay period. {now.NoTargetReason.TrimEnd('.')}.");
        var paid = now.PaidHours;
        // The under-target sentence is added only when at least one finished fortnight had a
        // target.
        string says = $"{whether} This fortnight, {now.PeriodLabel}, {Hours(paid)} paid so far and {Hours(now.RosteredHours)} still to come" + (judged > 0 ? $". {N(under)} of the last {Plural(judged, "finished fortnight was", "finished fortnights were")} under target." : ".");

        // The headline compares the fortnight's total with the target when there is one, and the
        // under-target count is flagged once any fortnight fell short.
        return new AreaFigure(target is { } tt ? $"{paid + now.RosteredHours:0.#} of {tt:0.#}h" : Hours(paid + now.RosteredHours), whether) { Counts =
        [
            new AreaCount("paid so far", Hours(paid)), new AreaCount("still to come", Hours(now.RosteredHours)),
            ..judged > 0 ? new[] { new AreaCount("fortnights under target", $"{N(under)} of the last {N(judged)}", under > 0) } : Array.Empty<AreaCount>(),
        ], Chart = new AreaChart($"{says} {string.Join(" ", chart.Select(x => x.Says))}")
        {
            Big = Hours(paid), BigWord = "paid so far this fortnight",
            Whole = new DsChartBar("", [new DsChartPart("paid", paid, Hours(paid)), new DsChartPart("tocome", now.RosteredHours, Hours(now.RosteredHours))]) { Marker = target, Says = $"This fortnight: {Hours(paid)} paid so far, {Hours(now.RosteredHours)} still to come" + (target is { } gt ? $", against a target of {Hours(gt)}" : "") + "." },
            WholeKeys = [slab, come], Heading = "Paid hours by pay period", LineLabel = target is not null ? "Your target" : null, Keys = [slab, come], Columns = chart, Ticks = Enumerable.Range(1, (int)(peak / step)).Select(i => (double)(i * step)).ToList(),
        } };
    }

    /// <summary>His pay queries, the open ones first and then the closed ones.</summary>
    public async Task<AreaFigure> PayQueriesAsync(IRaldalioApiClient api)
    {
        // A draft has not been raised yet, so it is not for the card
        var queries = (await PayFormsListAsync(api)).Where(r => r.TypeKey == "payquery" && r.IsMine && r.State != Raldalio.Core.Forms.FormRecordState.Draft).ToList();
        // Open queries go oldest first, and one with no submitted time sorts last.
        var open = queries.Where(PayFormOpen).OrderBy(r => r.SubmittedAt ?? DateTime.MaxValue).ToList();
        // Closed queries go most recently closed first, and one with no closed time sorts last.
        var done = queries.Where(r => !PayFormOpen(r)).OrderByDescending(r => r.ClosedAt ?? DateTime.MinValue).ToList();

        // The headline number is the open count, and the rows put open queries before closed ones,
        // capped at twelve, joining status and PayFormWith with a dot and skipping empty parts.
        AreaFigure result = new(N(open.Count), queries.Count == 0 ? "You have not raised a pay query."
            : $"{Plural(open.Count, "query", "queries")} open, {N(done.Count)} closed.")
        {
            Counts = [new AreaCount("open", N(open.Count)), new AreaCount("closed", N(done.Count))],
            Rows = open.Concat(done).Take(12).Select(r => new AreaRow(string.IsNullOrWhiteSpace(r.Detail) ? "Pay query" : r.Detail, string.Join(" · ", new[] { r.Status, PayFormWith(r) }.Where(x => !string.IsNullOrEmpty(x))))).ToList(),
            Empty = "You have not raised a pay query.",
        };
        return result;
    }
}
