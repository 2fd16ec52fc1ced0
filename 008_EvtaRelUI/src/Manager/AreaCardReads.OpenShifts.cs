using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.Manager;

// The readers behind a data-driven area card.
public sealed partial class AreaCardReads
{
    // The current person's own shifts in the pay run that takes in today: how many
    // are approved, how many are still being checked, and the km paid so far.
    async Task<AreaFigure> RosterMyTimesheetAsync(IRaldalioApiClient api)
    {
        int me = await MeAsync(api);
        // The cache key carries today's date, so a new day fetches a fresh pay run rather than
        // reusing yesterday's.
        var summary = await Shared($"my-pay-run-{Today:yyyyMMdd}", () => api.GetApptPayRunAsync(Today, me));
        var run = summary.PayRun;
        // With no pay run covering today there is nothing to review, so the card shows "None"
        // without a second call.
        if (run is null)
            return new AreaFigure("None", "No pay run takes in today.", false) { Empty = "No shifts in this pay yet." };

        // Keyed on the run's start, so every day inside one pay run reads the same cached review.
        var review = await Shared($"my-timesheet-{run.Start:yyyyMMdd}", () => api.GetReviewListAsync(me, run.Start, run.End, null));
        var shifts = review.Rows.OrderBy(x => x.Shift.Card.Start).ToList();
        // A shift marked Auto counts as approved whatever its state.
        int approved = shifts.Count(x => x.Shift.Card.State == ShiftState.Approved || x.Shift.Card.Auto);
        // This count is separate from the approved count, so a shift can fall in both.
        int checking = shifts.Count(x => x.Shift.Card.AwaitsReview);
        // The km are summed per day from the review, not per shift.
        decimal km = review.Days.Sum(d => d.KmPaid);

        // The headline figure is the count still being checked, not the approved count.
        return new AreaFigure(
            N(checking),
            shifts.Count == 0
                ? "No shifts in " + run.Label + " yet."
                : $"{N(approved)} of {Plural(shifts.Count, "shift", "shifts")} approved in {run.Label}. {summary.PaidHours:0.#}h decided so far.",
            false)
        {
            Counts =
            [
                new("approved", N(approved)),
                new("being checked", N(checking)),
                new("km", km.ToString("0.#"))
            ],
            Rows = shifts.Select(x => new AreaRow(
                    RosterBits.Times(x.Shift.Card.Start, x.Shift.Card.End),
                    RosterBits.Join(RosterBits.Who(x.Shift.Card), RosterBits.PayWord(x.PayState)),
                    false))
                .ToList(),
            Empty = "No shifts in this pay yet."
        };
    }

    // The fortnight's roster for each team, merged into one when there is more
    // than one team.
    async Task<ApptRosterDto> RosterTeamAsync(IRaldalioApiClient api, IReadOnlyList<int> teamIds)
    {
        // Each team's roster is cached per team and per day, so a team shared between cards is
        // fetched once. The window runs from today through today plus 13, fourteen days.
        var rosters = await Task.WhenAll(teamIds.Select(id => Shared($"roster-team-{id}-{Today:yyyyMMdd}",
            () => api.GetRosterAsync(Today, Today.AddDays(13), ApptRosterScope.Team, id, null, null))));
        // A single team is returned as is, without a merged copy.
        if (rosters.Length == 1)
            return rosters[0];

        // Teams can share people and shifts, so each list is deduplicated by its key and the first
        // copy is kept. The range is restated because the merged roster has no single source.
        return new ApptRosterDto
        {
            From = Today,
            To = Today.AddDays(13),
            People = rosters.SelectMany(r => r.People).DistinctBy(p => p.Id).ToList(),
            Shifts = rosters.SelectMany(r => r.Shifts).DistinctBy(x => x.Key).ToList(),
            Absences = rosters.SelectMany(r => r.Absences).DistinctBy(a => a.Key).ToList(),
            Holidays = rosters.SelectMany(r => r.Holidays).DistinctBy(h => h.Date).ToList()
        };
    }

    // Seats still uncovered in the next two weeks.
    async Task<List<ApptShiftCardDto>> RosterSeatsAsync(IRaldalioApiClient api)
    {
        var cover = await Shared($"cover-cover-{Today:yyyyMMdd}", () => api.GetCoverSeatsAsync(14));
        // The cached list is shared under one key per day, so it is filtered here to seats not yet cleared
        // that start within fourteen days of today. Today itself counts, and day fourteen does
        // not.
        return cover.Seats.Where(s => !s.Cleared && s.Start.Date >= Today && s.Start.Date < Today.AddDays(14)).ToList();
    }

    // Shifts with nobody on them yet over the next two weeks.
    async Task<AreaFigure> RosterOpenShiftsAsync(Raldalio.Client.IRaldalioApiClient api)
    {
        var cover = await RosterSeatsAsync(api);
        // Critical first, then by start.
        var shifts = cover.OrderByDescending(s => s.CoverPriority == Raldalio.Core.Roster.CoverPriority.Critical)
            .ThenBy(s => s.Start).ToList();
        var critical = shifts.Count(s => s.CoverPriority == Raldalio.Core.Roster.CoverPriority.Critical);
        // The soonest shift is taken from start order alone, not from the Critical-first list, so
        // it may be a non-Critical shift.
        var soonest = shifts.OrderBy(s => s.Start).FirstOrDefault();

        return new AreaFigure(
            N(shifts.Count),
            soonest is null
                ? "No open shifts in the next two weeks."
                : Plural(shifts.Count, "open shift", "open shifts") + " in the next two weeks, "
                  + N(critical) + " Critical. The soonest is " + Day(soonest.Start) + " " + soonest.Start.ToString("h:mmtt") + ".",
            critical > 0)
        {
            Counts =
            [
                new("open", N(shifts.Count)),
                new("Critical", N(critical), Warn: critical > 0),
                new("asked for", N(shifts.Count(s => s.InterestCount > 0))),
                new("offered", N(shifts.Count(s => s.OfferedTo is not null)))
            ],
            Rows = shifts.Select(s => new AreaRow(
                    RosterBits.Join(RosterBits.Times(s.Start, s.End), RosterBits.Who(s)),
                    RosterBits.Join(
                        // Why the shift is open - the reason entered, where there is
                        // one, else its priority - then how many asked for it, then
                        // whom it has been offered to.
                        s.OpenWhy ?? RosterBits.PriorityWord(s.CoverPriority),
                        s.InterestCount > 0 ? N(s.InterestCount) + " asked" : null,
                        s.OfferedTo is null ? null : "Offered to " + s.OfferedTo),
                    s.CoverPriority == Raldalio.Core.Roster.CoverPriority.Critical))
                .ToList(),
            Empty = "No open shifts in the next two weeks.",
            Chart = RosterOpenHoursChart(shifts)
        };
    }

    // Open hours on each day of the fortnight, split into the Critical part and the
    // rest; each day's column carries its own tip.
    static AreaChart RosterOpenHoursChart(IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto> cover)
    {
        const string critKey = "crit", otherKey = "other";
        var keys = new DsChartKey("crit", "Critical open hours", "bad");
        var otherKey2 = new DsChartKey("other", "Other open hours", "warn");

        var days = Enumerable.Range(0, 14).Select(d => Today.AddDays(d)).ToList();
        var columns = days.Select(day =>
        {
            // A shift counts on the day it starts, even if it runs past midnight.
            var ticked = cover.Where(s => s.Start.Date == day).ToList();
            // Rounded to tenths so the bar, its label and the tip agree: 2 h 20 m reads as 2.3.
            double hours = Math.Round(ticked.Sum(s => (s.End - s.Start).TotalHours), 1);
            double crit = Math.Round(ticked.Where(s => s.CoverPriority == Raldalio.Core.Roster.CoverPriority.Critical)
                .Sum(s => (s.End - s.Start).TotalHours), 1);
            string what = Plural(ticked.Count, "open shift", "open shifts");
            string tip = "Open hours: " + Hrs(hours) + " open on " + day.ToString("dddd d MMMM") + " across " + what
                       + (crit > 0 ? ", of which " + Hrs(crit) + " Critical" : "") + ".";
            // The two segments stack to the day's total, so the "other" part is the total less the
            // Critical part. Both figures were rounded to tenths first, so the segments add up to
            // the shown total.
            return (hours, crit, new DsChartColumn(day.ToString("ddd"),
                [new(critKey, crit, Hrs(crit)), new(otherKey, hours - crit, Hrs(hours - crit))]) { Cap = day.ToString("M"), Says = tip });
        }).ToList();

        double tallest = columns.Max(c => c.hours);
        double total = columns.Sum(c => c.hours), totalCrit = columns.Sum(c => c.crit);
        int critShifts = cover.Count(s => s.CoverPriority == Raldalio.Core.Roster.CoverPriority.Critical);
        // Tick spacing grows with the tallest day, so the axis keeps few labels: a tallest day of
        // 12 h gives a step of 5 and ticks at 5 and 10. A day with no open hours gives no ticks.
        double step = tallest <= 5 ? 1 : tallest <= 10 ? 2 : tallest <= 25 ? 5 : tallest <= 50 ? 10 : tallest <= 125 ? 25 : tallest <= 250 ? 50 : 100;
        // On a tie in hours the earlier day wins. The fourteen columns always exist, so First
        // never runs on an empty list.
        var busiest = columns.Select((c, i) => (c.hours, day: days[i])).OrderByDescending(c => c.hours).ThenBy(c => c.day).First();

        // The fortnight's reading in words - the open hours, the busiest day and the
        // Critical shifts, or plainly that nothing is open - followed by each day's tip.
        string say = (total > 0
            ? Hrs(total) + " open over the next 14 days, the most (" + RosterTenths(busiest.hours) + ") on " + busiest.day.ToString("dddd d MMMM") + ". "
              + Plural(critShifts, "Critical open shift", "Critical open shifts") + "."
            : "No hours are open in the next 14 days.") + " " + string.Join(" ", columns.Select(c => c.Item3.Says));

        return new AreaChart(say)
        {
            Big = Hrs(total),
            BigWord = "open in the next 14 days",
            Whole = new DsChartBar("", [new(critKey, totalCrit, Hrs(totalCrit)), new(otherKey, total - totalCrit, Hrs(total - totalCrit))])
                { Says = "Open hours: " + Hrs(totalCrit) + " Critical, " + Hrs(total - totalCrit) + " other." },
            WholeKeys = [keys, otherKey2],
            Heading = "Open hours by day, the next 14 days",
            Keys = [keys, otherKey2],
            Columns = columns.Select(c => c.Item3).ToList(),
            Ticks = Enumerable.Range(1, (int)(tallest / step)).Select(i => i * step).ToList(),
            Note = total <= 0 ? "No open shifts in the next two weeks." : null
        };
    }

    // "3.5 h": whole hours or tenths.
    static string RosterTenths(double h) => $"{h:0.#} h";
}
