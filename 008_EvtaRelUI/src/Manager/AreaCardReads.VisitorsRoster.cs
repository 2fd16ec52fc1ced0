using Raldalio.Client;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Visitors;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Agreements;
using Raldalio.Core.Time;
using EvtaRel.UI.Profile;


namespace EvtaRel.UI.Manager;

/// <summary>
/// The reads behind the fact cards. Behind them sit the rosters, leave, visitor book,
/// client plans and pay records the head office already set down. The reads are shared,
/// so a manager who opens several cards brings nothing down twice.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>
    /// Who signed in at an office in the last 30 days, staff left out, and which day and
    /// office were busiest.
    /// </summary>
    private async Task<AreaFigure> VisitorsLast30DaysAsync(IRaldalioApiClient api)
    {
        // The range runs from 29 days back up to today, both days included, so it covers 30 days.
        // If today is the 30th, it starts on the 1st.
        var (from, to) = VisitorsCentreRules.HistoryRange(Today.AddDays(-29), Today);
        // The cache key carries today's date, so the history is fetched again each day. Staff are
        // filtered out after the fetch, so every sign-in in the range is downloaded.
        var visits = (await Shared($"visitors-history-{Today:yyyyMMdd}",
                () => api.GetVisitorHistoryAsync(from, to)))
            .Where(v => !v.IsStaff)
            .Select(v => (Office: v.OfficeName,
                          When: NzClock.FromUtc(v.SignedInAt).Date))
            .ToList();

        var start = Today;
        // This walks back to Monday. DayOfWeek counts Sunday as 0, so (day + 6) % 7 gives Monday 0
        // and Sunday 6. On a Wednesday (3) it steps back 2 days.
        var monday = start.AddDays(-(((int)start.DayOfWeek + 6) % 7));
        // Days with the same count go to the later one. The result is null only when there are no
        // visits.
        var busiest = visits.GroupBy(v => v.When)
            .OrderByDescending(g => g.Count()).ThenByDescending(g => g.Key)
            .FirstOrDefault();

        // Offices with a null or empty name share one "No office" row. Every group has at least
        // one visit, so First() on its days always finds one.
        var byOffice = visits.GroupBy(v => string.IsNullOrEmpty(v.Office) ? "No office" : v.Office)
            .Select(g => (Office: g.Key, Count: g.Count(),
                          Busiest: g.GroupBy(v => v.When)
                                    .OrderByDescending(d => d.Count()).ThenByDescending(d => d.Key)
                                    .First()))
            .OrderByDescending(o => o.Count).ThenBy(o => o.Office)
            .ToList();

        // busiest is null exactly when visits is empty, so the headline and the rows agree on
        // "nobody".
        return new AreaFigure(N(visits.Count),
            busiest is null
                ? "Nobody has signed in at an office in the last 30 days."
                : $"{Plural(visits.Count, "sign-in", "sign-ins")} in 30 days, staff left out. "
                  + $"Busiest {Day(busiest.Key)} with {N(busiest.Count())}.")
        {
            Counts = [
                new("today", N(visits.Count(v => v.When == Today))),
                new("this week", N(visits.Count(v => v.When >= monday))),
                new("offices", N(byOffice.Count))],
            Rows = byOffice.Select(o => new AreaRow(o.Office,
                $"{Plural(o.Count, "sign-in", "sign-ins")} · busiest {Day(o.Busiest.Key)} ({N(o.Busiest.Count())})")).ToList(),
            Empty = "Nobody has signed in at an office in the last 30 days."
        };
    }

    /// <summary>
    /// How many offices are open for visitors, and which of them have no kiosk.
    /// </summary>
    private async Task<AreaFigure> VisitorOfficesAsync(IRaldalioApiClient api)
    {
        // Only active offices are kept, ordered by name, so the rows keep a steady order.
        var offices = (await Shared("visitor-offices-detail",
                () => api.GetVisitorOfficeDetailAsync()))
            .Where(o => o.IsActive)
            .OrderBy(o => o.Name)
            .ToList();
        // This counts offices with at least one kiosk, not kiosks. The total number of kiosks is
        // summed separately below.
        var kiosked = offices.Count(o => o.Kiosks.Count > 0);

        return new AreaFigure($"{N(kiosked)} of {N(offices.Count)}",
            offices.Count == 0
                ? "No office is open for visitors."
                : $"{N(kiosked)} of {N(offices.Count)} offices have a kiosk.")
        {
            Counts = [
                new("kiosks", N(offices.Sum(o => o.Kiosks.Count))),
                new("on site", N(offices.Sum(o => o.OnSiteCount))),
                new("no kiosk", N(offices.Count - kiosked))],
            Rows = offices.Select(o => new AreaRow(o.Name,
                $"{Plural(o.Kiosks.Count, "kiosk", "kiosks")} · "
                + $"{Plural(o.HostCount, "person", "people")} can be visited · {N(o.OnSiteCount)} on site"
                + (o.HasKioskPassword ? "" : " · no kiosk password"))).ToList(),
            Empty = "No office is open for visitors."
        };
    }

    /// <summary>
    /// The cards for a worker's own pay, plan and agreement, and the clients by service line.
    /// </summary>
    private Task<AreaFigure>? ReadRoles(string card, IRaldalioApiClient api) => card switch
    {
        "payments-fortnight" => PaymentsFortnightAsync(api),
        "clients-by-service" => ClientsByServiceAsync(api),
        "client-goal-list" => MyGoalListAsync(api),
        "client-agreement" => MyAgreementAsync(api),
        _ => null
    };

    /// <summary>
    /// A worker's own goal list, the Plan tab's rows. One goal a row.
    /// </summary>
    private async Task<AreaFigure> MyGoalListAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        var rows = ClientGoals.Rows(await Shared($"client-plan-{me}",
            () => api.GetClientPlanAsync(me)));
        // The caption is built only when there is at least one goal.
        return new AreaFigure(N(rows.Count), rows.Count == 0
                ? "No goal is on your plan yet."
                : ClientGoals.Caption(rows))
        {
            Counts = [
                new("goals", N(rows.Count)),
                new("achieved", N(rows.Count(r => r.IsAchieved)))],
            Rows = rows.Select(r => new AreaRow(r.Statement,
                string.Join(" · ", new[]
                {
                    r.State.Label,
                    r.DomainName,
                    r.Steps > 0 ? $"{N(r.StepsDone)} of {N(r.Steps)} steps" : null
                }.Where(x => !string.IsNullOrEmpty(x))))).ToList(),
            Empty = "No goal is on your plan yet."
        };
    }

    /// <summary>
    /// Whether a worker has a client service agreement waiting for him to sign, or waiting
    /// to be countersigned.
    /// </summary>
    private async Task<AreaFigure> MyAgreementAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        var bar = await Shared($"client-agreement-{me}",
            () => api.GetAgreementBarAsync(me));
        // The step is found by matching the bar's title text against the rule titles. Any other
        // title, or a hidden bar, or one without an agreement id, reads as "None".
        var toSign = bar.Title == ClientAgreementRules.BarTitle(AgreementStep.YouSign);
        var toCountersign = bar.Title == ClientAgreementRules.BarTitle(AgreementStep.TheyCounter);
        if (!bar.Show || bar.AgreementId is null || (!toSign && !toCountersign))
            return new AreaFigure("None", "No service agreement is waiting for you.");

        // When there is no line name, the line is shown on its own, with no leading separator.
        var line = string.IsNullOrWhiteSpace(bar.LineName)
            ? bar.Line : $"{bar.LineName}. {bar.Line}";
        // Go is set only when the worker himself must sign. A bar waiting to be countersigned
        // shows "Signing" without it.
        return new AreaFigure(toSign ? "To sign" : "Signing", line, Warn: toSign);
    }

    /// <summary>
    /// Which roster card reads which figure.
    /// </summary>
    private Task<AreaFigure>? ReadRoster(string card, IRaldalioApiClient api) => card switch
    {
        "roster-my-next-shifts" => RosterMyNextShiftsAsync(api),
        "roster-my-week" => RosterMyWeekAsync(api),
        "roster-my-open-shifts" => RosterMyOpenShiftsAsync(api),
        "roster-my-timesheet" => RosterMyTimesheetAsync(api),
        "roster-my-availability" => MyRequestsAsync(api),
        "roster-today" => RosterAreaAsync(api),
        "roster-open-shifts" => RosterOpenShiftsAsync(api),
        "roster-cover-asked" => RosterCoverAskedAsync(api),
        "roster-staff-away" => RosterStaffAwayAsync(api),
        "roster-variance-to-check" => RosterVarianceAsync(api),
        "roster-leave-cover" => RosterLeaveCoverAsync(api),
        "roster-holiday-cover" => HolidaysAsync(api),
        "roster-staff-hours" => RosterStaffHoursAsync(api),
        "roster-client-hours-over" => RosterClientHoursOverAsync(api),
        "roster-changes" => RosterChangesAsync(api),
        "roster-hours-planned" => RosterHoursPlannedAsync(api),
        "roster-client-hours" => RosterClientHoursAsync(api),
        "roster-hours-trend" => RosterHoursTrendAsync(api),
        "roster-hours-by-kind" => RosterHoursByKindAsync(api),
        "roster-cancellations" => RosterCancellationsAsync(api),
        "roster-check-ins-made" => RosterCheckInsMadeAsync(api),
        _ => null
    };

    /// <summary>
    /// The shift a worker has next, which must be his own and must not already have ended.
    /// </summary>
    private async Task<AreaFigure> RosterMyNextShiftsAsync(IRaldalioApiClient api)
    {
        var (r, me) = await MyRosterAsync(api);
        var now = NzClock.Now;
        var monday = RosterBits.Monday(Today);
        // This is the Monday after, not a Sunday. It is used as an exclusive upper bound, so "this
        // week" means shifts starting before next Monday.
        var sunday = monday.AddDays(7);
        var mine = r.Shifts.Where(s => s.WorkerId == me && RosterBits.Live(s)).ToList();
        // A shift that has started but not yet ended stays in the list, because End >= now. That
        // is why the headline can read "Now" when the first shift's start has passed.
        var next = mine.Where(s => s.End >= now).OrderBy(s => s.Start).ToList();
        var first = next.FirstOrDefault();

        return new AreaFigure(first is null ? "None" : first.Start <= now ? "Now" : $"{first.Start:ddd h:mmtt}",
            first is null ? "No shift is booked in the next two weeks."
                : RosterBits.Who(first) is { } who
                    ? $"{who}{(string.IsNullOrEmpty(first.PlaceSuburb) ? "" : " at " + first.PlaceSuburb)}."
                : first.PlaceSuburb is { Length: > 0 } place ? $"At {place}." : $"Your next shift starts {Day(first.Start)}.", first?.Missed ?? false)
        {
            // "today" counts from all of the worker's shifts, including those already ended. "this
            // week" counts only the shifts still to come or in progress.
            Counts = [
                new("today", N(mine.Count(s => s.Start.Date == Today))),
                new("this week", N(next.Count(s => s.Start < sunday)))],
            Rows = next.Select(s => new AreaRow(RosterBits.Times(s.Start, s.End),
                RosterBits.Join([s.Missed ? "Not checked in" : s.CannotCome ? "You cannot come" : null,
                                 RosterBits.Who(s), s.PlaceSuburb]),
                Warn: s.Missed || s.CannotCome)).ToList(),
            Empty = "No shift is booked in the next two weeks."
        };
    }

    /// <summary>
    /// The hours a worker has booked in the week, taken off his own shifts, and his leave days.
    /// </summary>
    private async Task<AreaFigure> RosterMyWeekAsync(IRaldalioApiClient api)
    {
        var (r, me) = await MyRosterAsync(api);
        var monday = RosterBits.Monday(Today);
        // The week is the seven dates from Monday to Sunday, one row each, even when a day has no
        // shift.
        var week = Enumerable.Range(0, 7).Select(i => monday.AddDays(i)).ToList();
        var mine = r.Shifts.Where(s => s.WorkerId == me && RosterBits.Live(s) && s.Start >= monday && s.End <= monday.AddDays(7)).ToList();
        var leave = r.Absences.Where(a => a.PersonId == me).ToList();
        var hours = TotalHours(mine);
        // Days and absences are compared as dates only, with both the first and last day of an
        // absence included. A day with overlapping absences still counts once.
        var leaveDays = week.Count(d => NzClock.DateOnly(d) is var date
            && leave.Any(a => date >= NzClock.DateOnly(a.Start) && date <= NzClock.DateOnly(a.End)));

        // The shifts a man has this week, unavailability included, the way his timesheet
        // takes them, so a shift he set his availability into reads Available here as it
        // does there.
        var cards = r.Shifts
            .Where(s => s.WorkerId == me && s.Start >= monday && s.End <= monday.AddDays(7))
            .ToList();
        return new AreaFigure(N(mine.Count), mine.Count == 0
                ? "No shifts this week."
                : $"{hours:0.#}h rostered over {Plural(mine.Count, "shift", "shifts")} this week.")
        {
            Counts = [
                new("shifts", N(mine.Count)),
                new("hours", hours.ToString("0.#")),
                new("leave days", N(leaveDays))],
            Rows = week.Select(d => new AreaRow(d.ToString("ddd d MMM"),
                RosterBits.RosterDayLine(d, cards))).ToList(),
            Empty = "No shifts this week."
        };
    }
}
