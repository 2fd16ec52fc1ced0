/*
 * Turns data read from the API client into what the manager area cards show: chart bars, columns
 * and parts, rows with a marked flag, counts and spoken summaries. The async helpers read through
 * Worked and keep only the first item of its result. CaseloadFeeds and MyAvailability pass a null
 * read back as it is, while the others turn a null read into null or empty results. Date cutoffs
 * come from the shared Today value or from a now, soon or late argument.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Houses;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

public sealed partial class AreaCardReads
{
    // -------------------------------------------------------------------------

    /// <summary>
    /// One bar per team leader and primary team: the share of their clients that is up to
    /// date, and how the rest split over the chart's keys. The totals over every client
    /// come alongside.
    /// </summary>
    static (List<(int Overdue, int Behind, DsChartBar Bar)> Bars, List<DsChartPart> Parts, string Says)
        ClientsUpToDate(List<ManagerClientFactsDto> clients, DsChartKey[] keys)
    {
        // Counts over every client rather than one group, for the totals at the end; it walks the
        // whole list again on each call.
        int count(string key) => clients.Count(c => AssessmentState(c) == key);
        // A leader with clients in two primary teams gets two bars, because the group key is the
        // pair of ids.
        var bars = clients
            .GroupBy(c => (c.SupportManagerId, c.PrimaryTeamId))
            .Select(g =>
            {
                var first = g.First();
                // Names come from the group's first client; a null or empty leader name becomes
                // "No team leader".
                string leader = first.SupportManagerName is { Length: > 0 } name ? name : "No team leader";
                string team = first.PrimaryTeamName ?? "No primary team";
                int total = g.Count();
                // Each key maps to the group's clients in that state. The keys must include "up"
                // and "overdue", or the lookups below throw; a duplicate key makes ToDictionary
                // throw.
                var of = keys.ToDictionary(k => k.Key, k => g.Count(c => AssessmentState(c) == k.Key));
                // The total is at least one, since a group is never empty. Math.Round rounds
                // halves to even: 7 of 9 up gives 77.8, so 78, and 1 of 8 gives 12.5, so 12.
                int upShare = (int)Math.Round(100d * of["up"] / total);
                var bar = new DsChartBar(leader,
                    keys.Select(k => new DsChartPart(k.Key, 100d * of[k.Key] / total, N(of[k.Key]))).ToList())
                {
                    // Skip(1) leaves the first key out of the spoken list, because the sentence
                    // has already named the up count.
                    Sub = team + " · " + Plural(total, "client", "clients"),
                    End = $"{upShare}%",
                    EndSub = "up to date",
                    Says = $"{leader}, {team}: {N(of["up"])} of {Plural(total, "client", "clients")} up to date ({upShare}%), "
                           + string.Join(", ", keys.Skip(1).Select(k => k.Label.ToLowerInvariant() + " " + N(of[k.Key])))
                           + ".",
                    Opens = "/to-do-list",
                    Warn = of["overdue"] > 0,
                };
                // Behind is everything not up to date, overdue included. For example, 9 clients
                // with 7 up and 1 overdue give (1, 2, bar).
                return (of["overdue"], total - of["up"], bar);
            })
            .ToList();
        // These parts hold raw counts over all clients, where the bar parts hold percentages of
        // one group.
        var parts = keys.Select(k => new DsChartPart(k.Key, count(k.Key), N(count(k.Key)))).ToList();
        string says = string.Join(", ", keys.Select(k => k.Label + " " + N(count(k.Key))));
        return (bars, parts, says);
    }

    // -------------------------------------------------------------------------

    /// <summary>Journal entries waiting for a review, the late ones marked.</summary>
    static (List<AreaRow> Rows, int Late) JournalQueue(IReadOnlyList<JournalQueueRowDto> queue)
    {
        // Today is read once, so every row and the late count are judged against the same date.
        var today = Today;
        bool late(DateTime since) => JournalQueueWords.IsLate(since, today);
        var rows = queue.Select(r => new AreaRow(
                string.IsNullOrEmpty(r.Type) ? r.Client : r.Client + " · " + r.Type,
                r.Author + " · waiting since " + Day(r.Since)
                    + (r.TimesReturned > 0 ? " · returned " + (r.TimesReturned == 1 ? "once" : $"{r.TimesReturned} times") : "")
                    + (string.IsNullOrEmpty(r.Goal) ? "" : " · " + r.Goal),
                late(r.Since)))
            .ToList();
        // The late count uses the same test as the row flag, so it equals the number of marked
        // rows.
        return (rows, queue.Count(r => late(r.Since)));
    }

    /// <summary>The caseload feed, read for me and for the wider scope.</summary>
    static async Task<(CaseloadFeedDto? Mine, CaseloadFeedDto? Team)> CaseloadFeeds(IRaldalioApiClient api)
    {
        // The two reads run one after the other, and either result may be null.
        var (mine, _) = await Worked(() => api.GetCaseloadFeedAsync());
        var (team, _) = await Worked(() => api.GetCaseloadFeedAsync(CaseloadFeedScope.All, null));
        return (mine, team);
    }

    // -------------------------------------------------------------------------

    /// <summary>Houses whose certification has expired or runs out by <paramref name="soon"/>.</summary>
    static List<HouseRowDto> CertificationDue(IEnumerable<HouseRowDto> houses, DateTime soon) =>
        houses.Where(h => h.CertificationExpiry is DateTime expiry
                          && (h.Certification == HouseCertificationStatus.Expired || expiry <= soon))
              .ToList();

    /// <summary>Houses with people moving in and no check for it.</summary>
    static List<HouseRowDto> MovingInUnchecked(IEnumerable<HouseRowDto> houses, HashSet<int> withCheck) =>
        houses.Where(h => h.MovingIn > 0 && !withCheck.Contains(h.Id)).ToList();

    /// <summary>The house attention items of the given kinds.</summary>
    static List<HouseAttentionDto> AttentionOfKinds(IEnumerable<HouseAttentionDto> attention, string[] kinds) =>
        attention.Where(a => kinds.Contains(a.Kind)).ToList();

    // -------------------------------------------------------------------------

    /// <summary>
    /// The open shifts of the fortnight, one column a day: its Critical hours and the rest,
    /// with the busiest day and the chart's grid lines.
    /// </summary>
    static async Task<(List<DsChartColumn> Columns, (double Hours, DateTime Day) Peak, List<double> Lines)?>
        OpenShifts(IRaldalioApiClient api)
    {
        // The request ends at Today plus 13, which is on or after monday plus 13, so every
        // column's day falls inside the fetched range.
        var monday = RosterBits.Monday(Today);
        var (roster, _) = await Worked(() => api.GetRosterAsync(monday, Today.AddDays(13), ApptRosterScope.WholeManaged));
        // With no roster the card gets null and no chart.
        if (roster is null) return null;
        var cover = roster.Shifts.Where(IsOpen).ToList();
        var days = Enumerable.Range(0, 14).Select(i => monday.AddDays(i)).ToList();
        var cols = days.Select(d =>
        {
            // A shift is matched by the date it starts, so one crossing midnight counts wholly on
            // its first day.
            var open = cover.Where(s => s.Start.Date == d).ToList();
            var critical = open.Where(IsCritical).Sum(s => Hours(s));
            var rest = open.Where(s => !IsCritical(s)).Sum(s => Hours(s));
            int hit = open.Count(IsCritical);
            // The label is the first letter of the short day name and the day of the month, so a
            // Monday the 3rd shows as "M 3". The tuple keeps both sums for the peak below.
            return (critical, rest, new DsChartColumn($"{d.ToString("ddd").Substring(0, 1)} {d.Day}",
                [new DsChartPart("crit", critical, null), new DsChartPart("other", rest, null)])
            {
                Says = open.Count == 0
                    ? $"{d:dddd d MMMM}: no open shifts."
                    : $"{d:dddd d MMMM}: {RosterTenths(critical + rest)} open over {Plural(open.Count, "open shift", "open shifts")}, "
                      + (hit > 0 ? $"{Plural(hit, "Critical open shift", "Critical open shifts")} ({RosterTenths(critical)})." : "none of them Critical."),
                Opens = "/appointments",
            });
        }).ToList();
        // There are always 14 columns, so MaxBy has input; on a tie it keeps the earlier day.
        var peak = cols.Select((c, i) => (c.Item1 + c.Item2, days[i])).MaxBy(x => x.Item1);
        // Four steps, rounded up, with at least 1 hour each. A peak of 37.5 hours gives 9.375, so
        // steps of 10; a peak of 0 gives steps of 1.
        int step = Math.Max(1, (int)Math.Ceiling(peak.Item1 / 4));
        // Five lines from 0 to four steps, so the top line is never below the peak: 0, 10, 20, 30,
        // 40 for a peak of 37.5.
        var lines = Enumerable.Range(0, 5).Select(i => (double)(i * step)).ToList();
        return (cols.Select(c => c.Item3).ToList(), peak, lines);
    }

    /// <summary>My week, day by day: the shifts and their hours, my leave, and public holidays.</summary>
    static (List<AreaRow> Rows, int DaysAway) MyWeek(ApptRosterDto r, int me, DateTime monday)
    {
        // Only my live shifts starting in the seven days from monday are kept; the end is
        // exclusive.
        var week = r.Shifts.Where(s => s.WorkerId == me && RosterBits.Live(s)
                                       && s.Start >= monday && s.Start < monday.AddDays(7)).ToList();
        // Approved leave of mine as staff, not as a client.
        var leave = r.Absences.Where(a => a.PersonId == me && !a.IsClient
                                          && a.Kind == AbsenceKind.Leave && a.State == Raldalio.Core.Roster.AbsenceState.Approved).ToList();
        // Shifts of mine that carry a leave label, on any date; they are matched to a day in away.
        var leaveCards = r.Shifts.Where(s => s.WorkerId == me && s.Leave != null).ToList();
        // An approved absence covering the day wins over a shift's leave label.
        string? away(DateTime d) =>
            leave.FirstOrDefault(a => RosterBits.Covers(a, d))?.Label
            ?? leaveCards.FirstOrDefault(s => s.Start.Date == d)?.Leave;
        var days = Enumerable.Range(0, 7).Select(i => monday.AddDays(i)).ToList();
        var rows = days.Select(d =>
        {
            var shifts = week.Where(s => s.Start.Date == d).ToList();
            string? holiday = r.Holidays.FirstOrDefault(h => h.Date.Date == d)?.Name;
            string? off = away(d);
            // "No shifts" appears only when the day has neither shifts nor leave; a holiday name
            // is added either way.
            return new AreaRow(Day(d), RosterBits.Join(new[]
            {
                shifts.Count > 0 ? $"{Plural(shifts.Count, "shift", "shifts")} · {TotalHours(shifts):0.#}h" : null,
                off,
                shifts.Count == 0 && off == null ? "No shifts" : null,
                holiday,
            }), false);
        }).ToList();
        // Each day with leave counts once, however many shifts it also has.
        return (rows, days.Count(d => away(d) != null));
    }

    /// <summary>Shifts offered to me that are not listed already; one expiring within a day is marked.</summary>
    static List<AreaRow> OffersToMe(IEnumerable<ApptOpenShiftDto> offers, HashSet<string> offered, DateTime now)
    {
        // An offer counts as expiring when it runs out within 24 hours of now, including one
        // already past; one with no expiry is never marked.
        bool expiring(ApptOpenShiftDto o) => o.OfferExpiresAt is DateTime at && at - now <= TimeSpan.FromHours(24);
        // Offers whose key is already in offered are dropped, so they are not listed twice.
        return offers.Where(o => !offered.Contains(o.Key))
            .Select(o => new AreaRow(OfferTitle(o), RosterBits.Join(new[] { "Offered to you", o.OfferLeft }), expiring(o)))
            .ToList();
    }

    /// <summary>My availability as the roster holds it.</summary>
    static async Task<ApptAvailabilityDto?> MyAvailability(IRaldalioApiClient api, int me)
    {
        // A failed or empty read gives null to the caller.
        var (availability, _) = await Worked(() => api.GetRosterAvailabilityAsync(me));
        return availability;
    }

    /// <summary>
    /// Keeps the teams whose id is in wanted, in the order the teams come.
    /// </summary>
    static List<ApptTeamDto> WantedTeams(IEnumerable<ApptTeamDto> teams, List<int> wanted) =>
        teams.Where(t => wanted.Contains(t.Id)).ToList();

    /// <summary>
    /// The day's shifts, each with its state; a missed one, one whose worker cannot come,
    /// and an open Critical one are marked.
    /// </summary>
    static (List<AreaRow> Rows, int Done, int UnderWay) ShiftsToday(IReadOnlyList<ApptShiftCardDto> shifts, DateTime now)
    {
        // The checks run in order, so the first match wins. A cancelled shift shows "Cancelled"
        // even if also missed, and an open shift never shows time status. A shift from 9 to 11
        // shows "Under way" at 10.
        string status(ApptShiftCardDto s) =>
            RosterBits.Cancelled(s.Outcome) ? "Cancelled"
            : s.Missed ? "Not checked in"
            : s.CannotCome ? "Cannot come"
            : IsOpen(s) ? "Open · " + RosterBits.PriorityWord(s.CoverPriority)
            : s.ArrivingAt is DateTime at ? $"Running late, arriving {at:h:mmtt}"
            : s.End <= now ? "Done"
            : s.Start <= now ? "Under way"
            : "Booked";
        // An open shift shows "Nobody on it" even when it still has a worker name.
        var rows = shifts.Select(s => new AreaRow(
                $"{s.Start:h:mmtt} to {s.End:h:mmtt} · {(IsOpen(s) ? "Nobody on it" : s.WorkerName ?? "Nobody on it")}",
                RosterBits.Join(new[] { status(s), RosterBits.Who(s) }),
                s.Missed || s.CannotCome || (IsOpen(s) && s.CoverPriority == CoverPriority.Critical)))
            .ToList();
        // Done counts every shift ended by now, cancelled ones too; under way means now falls
        // between start and end, end excluded.
        return (rows, shifts.Count(s => s.End <= now), shifts.Count(s => s.Start <= now && now < s.End));
    }

    /// <summary>Workers with shifts to review, the ones waiting since before <paramref name="late"/> marked.</summary>
    static async Task<List<AreaRow>> ShiftsToReview(IRaldalioApiClient api, int[] teams, DateTime late)
    {
        // With no review data the card gets an empty list.
        var (review, _) = await Worked(() => api.GetReviewWorkersAsync(teams));
        if (review is null) return [];
        // The oldest day is the earliest in Days. A worker with no days gets null, and null < late
        // is false, so that worker is not marked.
        return review.Workers
            .Select(w => (w, w.Days.Count > 0 ? w.Days.Min() : (DateTime?)null))
            .Select(x => new AreaRow(
                x.Item1.LeftOn is DateTime left ? x.Item1.Name + " (left " + Day(left) + ")" : x.Item1.Name,
                RosterBits.Join(new[]
                {
                    Plural(x.Item1.ToCheck, "shift", "shifts"),
                    x.Item2 is DateTime oldest ? "oldest " + Day(oldest) : null,
                }),
                x.Item2 < late))
            .ToList();
    }

    /// <summary>
    /// Leave cover: what I am asked to cover, what I am covering, and the cover for
    /// people I manage, the last two while still running.
    /// </summary>
    static (int Asked, int Covering, int Covered) LeaveCovers(IReadOnlyList<LeaveCoverDto> covers, int me) =>
        (covers.Count(c => c.CoverUserId == me && c.State == LeaveCoverState.Asked && !c.Withdrawn),
         covers.Count(c => c.CoverUserId == me && c.State == LeaveCoverState.Accepted && !c.Withdrawn
                           && c.LastDay.Date >= Today),
         covers.Count(c => c.ManagerUserId == me && c.State == LeaveCoverState.Accepted && !c.Withdrawn
                           && c.LastDay.Date >= Today));

    /// <summary>
    /// The holiday roster: the clients short on the first holiday, then every other
    /// holiday with its count of clients short; those by <paramref name="soon"/> are marked.
    /// </summary>
    static async Task<(List<AreaCount> Counts, List<AreaRow> Rows, int Soon)> HolidayRoster(IRaldalioApiClient api, DateTime soon)
    {
        // With no roster all three results are empty and the count is zero.
        var (roster, _) = await Worked(() => api.GetHolidayRosterAsync(null));
        if (roster is null) return ([], [], 0);
        // Null when there are no holidays; then firstSoon is false, since comparing null gives
        // false.
        DateTime? firstDate = roster.Days.FirstOrDefault()?.Date.Date;
        bool firstSoon = firstDate <= soon;
        // A holiday is marked only when it has short clients and falls on or before soon.
        var counts = roster.Days
            .Select(d => new AreaCount(d.Name, N(d.ShortClients), d.ShortClients > 0 && d.Date.Date <= soon))
            .ToList();
        // The client rows all belong to the first holiday and share its marking. The other
        // holidays follow, leaving out any whose date equals the first one's.
        var rows = roster.Clients
            .Select(c => new AreaRow(
                RosterBits.Join(new[] { c.Name, firstDate is DateTime at ? Day(at) : null }),
                RosterBits.Join(new[] { $"{c.ShortHours:0.#}h short of {c.UsualHours:0.#}h", c.LeaderName }),
                firstSoon))
            .Concat(roster.Days
                .Where(d => d.Date.Date != firstDate)
                .Select(d => new AreaRow(d.Name + " · " + Day(d.Date),
                    Plural(d.ShortClients, "client short", "clients short"),
                    d.Date.Date <= soon)))
            .ToList();
        // Soon counts every holiday on or before soon, including those with no client short.
        return (counts, rows, roster.Days.Count(d => d.Date.Date <= soon));
    }

    /// <summary>The client-hours statuses that at least one line has.</summary>
    static List<(ClientHoursStatus Status, DsChartKey Key)> StatusesInUse(
        List<ApptPeopleHoursLineDto> lines, IEnumerable<(ClientHoursStatus Status, DsChartKey Key)> statuses)
    {
        // Statuses keep the order they are given in; the lines are counted again for each status.
        int count(ClientHoursStatus s) => lines.Count(l => l.Status == s);
        return statuses.Where(b => count(b.Status) > 0).ToList();
    }
}
