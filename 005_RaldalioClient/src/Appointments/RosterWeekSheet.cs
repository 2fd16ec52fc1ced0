using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The sheet's data — <b>pure</b>, so the widths, the lane-aware cells and the
/// honest hours are decided in Core and pinned by tests instead of being argued
/// about in XAML. A <see cref="Cell"/> is a <b>named, lane-tagged drop target</b>
/// (one person or open-shifts × one day); a <see cref="Row"/> is a person, or the
/// <b>Open shifts</b> lane above them.
/// </summary>
public static class RosterWeekSheet
{
    /// <summary>
    /// Never taller than this, so a busy person erases their row instead of the
    /// page. The fourth card opens a proper day popup, so capping the
    /// cell costs no access; the workbench's must still fit.
    /// </summary>
    public const int CellLines = 3;
    public const string OpenShiftsName = "Open shifts";

    /// <summary>
    /// The rows: the <b>Open shifts</b> lane, then one per team person, each read
    /// on the side that person is worked from.
    /// </summary>
    public static IReadOnlyList<Row> Rows(IReadOnlyList<DateTime> days, IReadOnlyList<RosterTeamLayout.Person> people, IReadOnlyList<LayoutVisit> visits, RosterContext ctx)
    {
        var rows = new List<Row>();

        // Open shifts, subtracted once, whatever the team.
        var ctxSlips = ctx with { Side = RosterSide.Staff, ClientId = null };
        var open = visits.Where(v => v.IsOpen).ToList();
        // Counts only open visits that start on one of the shown days, so open shifts outside the
        // week don't inflate the "to fill" figure.
        var slips = days.Sum(d => open.Count(v => v.Start.Date == d.Date));
        rows.Add(new Row("open", OpenShiftsName, slips == 0 ? "Nothing to fill" : $"{slips} to fill", null, false, OpenShifts: true, Inert: false, Side: ctxSlips, Cells(days, "open", open, ctxSlips), Hours: Hours(days, open, ctxSlips)));

        foreach (var p in people)
        {
            // Inert people get no cells and empty hours, but still keep a row and a key.
            if (p.Inert)
            {
                // Inert people stay in the placing panel and the picker, but don't
                // get a lane.
                rows.Add(new Row(TeamLanes.RowKey(p.Id), p.Name, "Not shown · same rank or higher", p.Id, p.IsClient, OpenShifts: false, Inert: true, Side: ctx,
                    Cells: [], Hours: ""));
                continue;
            }

            var side = RosterTeamLayout.SideFor(p, ctx);
            var own = RosterTeamLayout.VisitsOf(p, visits);
            rows.Add(new Row(TeamLanes.RowKey(p.Id), p.Name, RosterTeamLayout.SubOf(p), p.Id, p.IsClient, OpenShifts: false, Inert: false, Side: side,
                Cells: Cells(days, TeamLanes.RowKey(p.Id), own, side), Hours: Hours(days, own, side), Shared: p.Shared));
        }
        return rows;
    }

    /// <summary>
    /// A row's cells — with the grouping and ghosts derived for that lane (both are
    /// per-lane: an open-shifts carer row is not a client card).
    /// </summary>
    public static IReadOnlyList<Cell> Cells(IReadOnlyList<DateTime> days, string rowKey, IReadOnlyList<LayoutVisit> visits, RosterContext side)
        => days.Select(d => {
            var all = Items(d.Date, visits, side);
            // A cell shows at most CellLines cards. With 5 items the first 3 are kept; with 3 or
            // fewer the full list is reused as is.
            var lines = all.Count > CellLines ? all.Take(CellLines).ToList() : all;
            // The More card only exists when there's something to open: a cell
            // showing every visit has nothing behind it. It carries the
            // layout so the access is honest per view.
            var more = all.Count > CellLines
                ? RosterCardModel.Run(all, [], side)
                : null;
            // Count is the full item count, not the number shown, so MoreCount and the spoken
            // label both reflect what the cell actually holds.
            return new Cell(d.Date, TeamLanes.LaneKey(d.Date, rowKey), lines, all.Count, more);
        }).ToList();

    /// <summary>The groups-then-standalone content for one lane on one day — what a
    /// card shows, and what the More card enumerates (grouping-aware).</summary>
    public static IReadOnlyList<RosterCardModel.Content> Items(DateTime day, IReadOnlyList<LayoutVisit> visits, RosterContext side)
        => RosterGhosts.Absorb(RosterGroups.Fold(day, visits, side, true), side).Select(i => i.Content).ToList();

    /// <summary>A cell's name in words for assistive technology: the cell
    /// already *is* the drop target, and it hears the person, the day and how
    /// full it is.</summary>
    public static string CellName(Row row, Cell cell)
        => cell.Date.ToString("dddd d MMMM", RosterView.En) + " · " + row.Name + " · "
            + (cell.Count == 0 ? "No shifts" : cell.Count + (cell.Count == 1 ? " shift" : " shifts"));

    /// <summary>
    /// The clients on view, plus the clients of every team that has one of the
    /// viewed staff among its members — each listed once, in shell order.
    /// </summary>
    public static IReadOnlyList<ApptPersonDto> TeamClients(ApptTeamPeopleDto? teams, IReadOnlyList<ApptPersonDto> onView)
    {
        // Only active clients are listed; inert ones are left out.
        var clients = onView.Where(p => p.IsClient && !p.Inert).ToList();
        if (teams is not null)
        {
            var staff = onView.Where(p => !p.IsClient).Select(p => p.Id).ToHashSet();
            // Grouped by Id and keeping the first, so a person listed twice in the team data
            // cannot make ToDictionary throw on a duplicate key.
            var people = teams.People.GroupBy(p => p.Id).ToDictionary(g => g.Key, g => g.First());
            // A team counts when any of its members is one of the viewed staff. Null member ids
            // are dropped by OfType, and ids missing from People come back as null and fail the
            // pattern.
            clients.AddRange(teams.Teams.Where(t => t.Members.Any(staff.Contains))
                .SelectMany(t => t.Members).OfType<int>().Select(id => people.GetValueOrDefault(id)).Where(p => p is { IsClient: true, Inert: false })!);
        }
        // DistinctBy keeps the first entry for each Id, so a client both on view and on a team is
        // listed once before the shell ordering is applied.
        return ShellPeople.Ordered(clients.DistinctBy(p => p.Id));
    }

    /// <summary>Paid hours in a cell, a day's shifts or a row's week — straight off
    /// the shift's own time, gross.</summary>
    public static string Hours(IReadOnlyList<DateTime> days, IReadOnlyList<LayoutVisit> visits, RosterContext side)
        => RosterTeamLayout.HoursText(days.Sum(d => visits.Sum(v => RosterTeamLayout.HoursOn(d, v, side))));

    /// <summary>One lane on one day: the cards shown, how many there are in all,
    /// and the More card when some are hidden.</summary>
    public sealed record Cell(DateTime Date, string Lane, IReadOnlyList<RosterCardModel.Content> Lines, int Count, RosterCardModel.Content? More)
    {
        /// <summary>
        /// Zero or less means no cards are hidden.
        /// </summary>
        public int MoreCount => Count - Lines.Count;

        /// <summary>
        /// Null when nothing is hidden, so the label only appears alongside a More card. Invariant
        /// culture keeps the count in plain digits, e.g. 7 cards with 3 shown gives "+4 more".
        /// </summary>
        public string? MoreLabel => MoreCount <= 0 ? null : "+" + MoreCount.ToString(CultureInfo.InvariantCulture) + " more";
    }

    /// <summary>A person's lane, or the open-shifts lane, with its cells and
    /// weekly hours.</summary>
    public sealed record Row(string Key, string Name, string Sub, int? PersonId, bool IsClient, bool OpenShifts, bool Inert, RosterContext Side, IReadOnlyList<Cell> Cells, string Hours, bool Shared = false);
}
