using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The page a team lead reads their own roster through, held apart from the markup and the data
/// calls: who is on the team, when their next shift is, and who to ring about it.
/// </summary>
public static class MyTeamWords
{
    /// <summary>The Monday that starts the week a day falls in.</summary>
    public static System.DateTime WeekStart(System.DateTime day) =>
        day.Date.AddDays(-(((int)day.DayOfWeek + 6) % 7));

    /// <summary>
    /// The span the roster fetch covers: four weeks before the start of this week, and two after it.
    /// </summary>
    public static (System.DateTime Start, System.DateTime End) RosterSpan(System.DateTime today)
    {
        // For a Wednesday 12 March the week starts Monday 10 March, so the span runs from 10
        // February to 24 March, six weeks in all.
        var week = WeekStart(today);
        return (week.AddDays(-4 * 7), week.AddDays(2 * 7));
    }

    /// <summary>Who to ring: the manager when they have a number, otherwise the office.</summary>
    public static string HowToReach(bool managerHasNumber) =>
        "To reach a support worker, or to change a shift, ring " + (managerHasNumber ? "your manager" : "the office") + ".";

    public static string RosterRefused(bool managerHasNumber) =>
        "Your roster is not open to you here. Ring " + (managerHasNumber ? "your manager" : "the office") + " to ask about your shifts.";

    /// <summary>
    /// What the row under a staff member is made of: how many shifts they are on, and the next one
    /// with a date on it.
    /// </summary>
    public static System.Collections.Generic.IReadOnlyList<TeamRow> Team(
        System.Collections.Generic.IReadOnlyList<SupportStaffDto> staff,
        System.Collections.Generic.IEnumerable<ApptShiftCardDto> shifts,
        System.DateTime now, int? managerId = null)
    {
        // Shifts still ahead with a worker on them, leaving out cancelled ones, absorbed holidays
        // and the manager's own shifts.
        var ahead = shifts
            .Where(s => s.State != ShiftState.Cancelled && s.End > now && s.WorkerId is not null && s.WorkerId != managerId
                && s.Holiday != HolidayDecision.Absorbed)
            .OrderBy(s => s.Start).ToList();
        // Each row takes the first shift in the start-ordered list, so NextShift is the earliest
        // shift still ahead for that worker.
        var rows = staff.Where(s => s.StaffId != managerId).Select(s => new TeamRow(
                s.StaffId,
                s.Name,
                Count(s.Shifts, "shift") + " in the last six weeks",
                ahead.FirstOrDefault(a => a.WorkerId == s.StaffId) is { } next ? When(next.Start, now) : null))
            .ToList();

        // A worker booked on a shift ahead who is not on the staff list still gets a row.
        foreach (var group in ahead.GroupBy(a => a.WorkerId!.Value)
                     .Where(g => staff.All(s => s.StaffId != g.Key)))
        {
            var first = group.First();
            // A worker with no name on any of their shifts' first card gets no row, since only the
            // earliest shift's name is read.
            if (!string.IsNullOrWhiteSpace(first.WorkerName))
            {
                rows.Add(new TeamRow(group.Key, first.WorkerName!.Trim(), "Booked with you", When(first.Start, now)));
            }
        }

        return rows;
    }

    public sealed record TeamRow(int StaffId, string Name, string Line, string? NextShift);

    /// <summary>When a row's next shift is, in the words a calendar card uses.</summary>
    public static string When(System.DateTime start, System.DateTime now) =>
        Day(start, now) + ", " + NzStamp.Clock(start);

    /// <summary>
    /// Days are counted between calendar dates, so a shift at 00:30 tomorrow reads "Tomorrow" even
    /// when it is under an hour away.
    /// </summary>
    public static string Day(System.DateTime day, System.DateTime now) =>
        (day.Date - now.Date).Days switch
        {
            0 => "Today",
            1 => "Tomorrow",

            _ => day.ToString("ddd d MMM", NzCulture.Nz),
        };

    /// <summary>
    /// Only exactly one takes the singular; zero reads "0 shifts".
    /// </summary>
    public static string Count(int n, string noun) => $"{n} {noun}{(n == 1 ? "" : "s")}";
}
