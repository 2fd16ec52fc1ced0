using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    /// <summary>
    /// Open shifts a staff member has asked to take and the manager can act on,
    /// soonest first. Those starting within two days are flagged.
    /// </summary>
    private async Task<AreaFigure> RosterCoverAskedAsync(IRaldalioApiClient api)
    {
        var seats = await RosterSeatsAsync(api);
        // Only shifts the manager can act on and that someone has asked for are kept, listed
        // soonest first.
        var asked = seats.Where(s => s.InterestCount > 0 && s.CanManage).OrderBy(s => s.Start).ToList();
        // Asks for shifts that start within the next 48 hours are flagged as urgent, and so are
        // shifts that have already started.
        var soonBy = NzClock.Now.AddHours(48);
        var soon = asked.Count(s => s.Start <= soonBy);
        return new AreaFigure(
            N(asked.Count),
            asked.Count == 0
                ? "Nobody is asking for an open shift."
                : Plural(asked.Count, "open shift has", "open shifts have") +
                  " a staff member asking for " + (asked.Count == 1 ? "it" : "them") + ".",
            soon > 0)
        {
            Counts =
            [
                new AreaCount("asked for", N(asked.Count)),
                new AreaCount("within two days", N(soon), soon > 0),
            ],
            Rows = asked.Select(s => new AreaRow(
                RosterBits.Join(RosterBits.Times(s.Start, s.End), RosterBits.Who(s)),
                RosterBits.Join(N(s.InterestCount) + " asked", s.OfferedTo is null ? null : "Offered to " + s.OfferedTo),
                s.Start <= soonBy)).ToList(),
            Empty = "Nobody is asking for an open shift.",
        };
    }

    /// <summary>
    /// Holiday in the manager's own team: who is away today and over the coming
    /// weeks, counted from approved leave only, with the leave still waiting on a
    /// decision listed alongside. Those away today are listed first.
    /// </summary>
    private async Task<AreaFigure> RosterStaffAwayAsync(IRaldalioApiClient api)
    {
        var team = await RosterHomeTeamAsync(api);
        if (team is not { } home)
        {
            // With no home team there is nothing to count, so the figure shows a dash instead of
            // zero.
            return new AreaFigure("–", RosterNoTeam, false) { Empty = RosterNoTeam };
        }

        var roster = await RosterTeamAsync(api, home.Item1);
        // The same person can be listed more than once. Grouping by Id keeps the first name, which
        // stops ToDictionary throwing on a duplicate key.
        var names = roster.People.GroupBy(p => p.Id).ToDictionary(g => g.Key, static g => g.First().Name);
        // Only staff holiday is kept, either pending or approved. Sorting on a true key in
        // descending order puts approved leave covering today ahead of the rest, and the later
        // sort orders the remainder by start.
        var away = roster.Absences
            .Where(a => !a.IsClient
                && a.Kind == AbsenceKind.Holiday
                && a.State is AbsenceState.Pending or AbsenceState.Approved)
            .OrderByDescending(a => a.State == AbsenceState.Approved && RosterBits.Covers(a, Today))
            .ThenBy(a => a.Start).ToList();
        var approved = away.Where(a => a.State == AbsenceState.Approved).ToList();
        // One person can hold more than one approved absence, so people are counted once each, not
        // absences.
        var today = approved.Where(a => RosterBits.Covers(a, Today))
            .Select(a => a.PersonId).Distinct().Count();
        // This counts everyone with approved holiday in the returned absences. The two-week window
        // depends on the range the team read returns, not on any filter here.
        var twoWeeks = approved.Select(a => a.PersonId).Distinct().Count();
        // Pending leave is counted by absence, not by person.
        var holding = away.Count(a => a.State == AbsenceState.Pending);
        return new AreaFigure(
            N(today),
            away.Count == 0
                ? "Nobody in your teams is away in the next two weeks."
                : N(today) + " away today, " + N(twoWeeks) + " away in the next two weeks.")
        {
            Counts =
            [
                new AreaCount("today", N(today)),
                new AreaCount("two weeks", N(twoWeeks)),
                new AreaCount("leave asked", N(holding)),
            ],
            Rows = away.Select(a => new AreaRow(
                names.GetValueOrDefault(a.PersonId, "Someone") + " · " + a.Label,
                RosterBits.Join(RosterBits.Span(a, Today), a.State == AbsenceState.Pending ? "Asked, not yet decided" : null))).ToList(),
            Empty = "Nobody in your teams is away in the next two weeks.",
        };
    }

    /// <summary>
    /// The people-hours read, shared so every figure that uses it asks only once.
    /// </summary>
    private Task<ApptPeopleHoursDto> RosterPeopleHoursAsync(IRaldalioApiClient api) =>
        Shared("people-hours", () => api.GetPeopleHoursAsync(0));

    /// <summary>
    /// Hours are rounded to whole numbers for display.
    /// </summary>
    private static string Hrs(double h) => $"{h:N0} h";

    /// <summary>
    /// Staff hours rostered against the hours expected of them for the fortnight,
    /// with a head count by status and a bar for each of the staff most under.
    /// </summary>
    private static AreaChart RosterStaffChart(IReadOnlyList<ApptPeopleHoursStaffDto> staff, string fortnight)
    {
        // The null-forgiving Value below relies on this filter, which keeps only staff with
        // expected hours.
        var profiled = staff.Where(s => s.ExpectedHours is not null).ToList();
        var referenced = profiled.Sum(s => s.RosteredHours);
        var wanted = profiled.Sum(s => s.ExpectedHours!.Value);
        // Only staff with expected hours add to either sum, so the percentage never mixes in hours
        // for people with no expected figure. Example: 120 rostered of 150 expected rounds to 80%.
        // Without the zero check this would divide by zero, so it gives null and the big figure
        // shows a dash.
        var agreed = wanted <= 0 ? (int?)null : (int?)System.Math.Round(100.0 * referenced / wanted);
        var under = staff.Where(s => s.Status == StaffHoursStatus.Under).ToList();
        var on = staff.Where(s => s.Status == StaffHoursStatus.OnTarget).ToList();
        var over = staff.Where(s => s.Status == StaffHoursStatus.Over).ToList();
        var none = staff.Where(s => s.Status is null).ToList();
        // Statuses nobody holds are left out of the head count.
        var groups = new[]
        {
            new DsChartKey("under", "Under", "warn"),
            new DsChartKey("on", "On target", "good"),
            new DsChartKey("over", "Over", "info"),
            new DsChartKey("none", "No target shown", "muted"),
        }
        .Select(g => (key: g, count: g.Key switch
        {
            "under" => under.Count,
            "on" => on.Count,
            "over" => over.Count,
            _ => none.Count,
        }))
        .Where(g => g.count > 0).ToList();
        // Most short first.
        var people = staff.Where(s => s.Status == StaffHoursStatus.Under && s.DifferenceHours is not null)
            .OrderBy(s => s.DifferenceHours).ThenBy(s => s.Name).ToList();
        var gap = new DsChartKey("gap", "Hours under expected", "warn");
        var bars = people.Select(s => new DsChartBar(s.Name, [new DsChartPart(gap.Key, -s.DifferenceHours!.Value, Hrs(-s.DifferenceHours.Value))])
        {
            Says = $"{s.Name}: {Hrs(-s.DifferenceHours.Value)} under the hours expected of them.",
        }).ToList();
        // Staff under target whose shortfall is hidden are counted in the head count but never get
        // a bar, because people keeps only those with a difference to sort. Example: 5 under,
        // 3 drawn, so 2 are reported as not drawn.
        var left = under.Count - people.Count;
        var words = staff.Count == 0
            ? $"No staff have hours in {fortnight}."
            : agreed is null
                ? profiled.Count > 0
                    ? $"No hours are expected of your staff in {fortnight}."
                    : $"Expected hours are not shown to you for {fortnight}."
                : $"{Hrs(referenced)} rostered of {Hrs(wanted)} expected, {fortnight}.";
        var caption = new List<string>();
        // Only the first eight bars are drawn, so the caption counts the rest. Example: 11 bars
        // leaves 3 more.
        if (bars.Count > 8) caption.Add($"{Plural(bars.Count - 8, "more staff member under", "more staff under")} on People › Hours.");
        if (left > 0) caption.Add($"{Plural(left, "staff member under is", "staff under are")} not drawn: how far under shows only where you see their pay terms.");
        if (under.Count == 0) caption.Add("Nobody is under the hours expected of them.");

        // The head count text lists each group by its label, and groups with no staff are already
        // dropped, so an empty roster gives an empty list here.
        return new AreaChart($"{words} Staff by status: {string.Join(", ", groups.Select(g => $"{g.count} {g.key.Label.ToLowerInvariant()}"))}. {(bars.Count > 0 ? "Most hours under expected: " + string.Join(" ", bars.Take(8).Select(b => b.Label)) : "")}")
        {
            Big = agreed is int p ? $"{p}%" : "–",
            BigWord = agreed is not null ? "rostered of expected" : staff.Count == 0 || profiled.Count > 0 ? "no hours expected" : "expected hours not shown",
            Whole = new DsChartBar("", groups.Select(g => new DsChartPart(g.key.Key, g.count, N(g.count))).ToList()) { Says = $"Staff by status: {string.Join(", ", groups.Select(g => $"{g.count} {g.key.Label.ToLowerInvariant()}"))}." },
            WholeKeys = groups.Select(g => g.key).ToList(),
            Heading = "Most hours under expected",
            Keys = [gap],
            Bars = bars.Take(8).ToList(),
            Note = caption.Count > 0 ? string.Join(" ", caption) : null,
        };
    }
}
