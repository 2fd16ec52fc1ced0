/*
 * Checks MyTeamWords. RosterSpan turns a day into the span of dates the roster is read over, and
 * Team turns staff entries and shift cards into team rows. The span cases show the window is built
 * from whole weeks starting on a Monday. The row case feeds one mixed set of shifts and checks
 * which workers stay and what each row says.
 */
using EvtaRel.UI.Manager;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Roster;

namespace Raldalio.Tests.UI.Manager;

// /myteam (job 12): the roster window a client's team is read over, and the rows it makes.
public class MyTeamWordsTests
{
    /// <summary>
    /// 12 March 2025 (a Wednesday) and 16 March (a Sunday) both fall in the week of Monday 10
    /// March, so both read from 10 February to 24 March. 17 March starts a new week, which moves
    /// both ends on by seven days.
    /// </summary>
    [Theory]
    [InlineData("2025-03-12", "2025-02-10", "2025-03-24")]
    [InlineData("2025-03-16", "2025-02-10", "2025-03-24")]
    [InlineData("2025-03-17", "2025-02-17", "2025-03-31")]
    public void The_roster_is_read_from_four_weeks_before_this_week_to_two_after(string today, string from, string until)
    {
        var (start, end) = MyTeamWords.RosterSpan(DateTime.Parse(today));

        Assert.Equal(DateTime.Parse(from), start);
        Assert.Equal(DateTime.Parse(until), end);
    }

    [Fact]
    public void A_row_leaves_out_cancelled_past_and_the_managers_shifts_and_adds_workers_booked_but_not_listed()
    {
        // Every shift is placed relative to 9:00 on 12 March, so the hour offsets decide which
        // shifts are past, near or tomorrow.
        var now = new DateTime(2025, 3, 12, 9, 0, 0);
        ApptShiftCardDto Shift(int worker, int hoursAhead, ShiftState state = ShiftState.Planned, string name = "") =>
            new() { WorkerId = worker, WorkerName = name, State = state, Start = now.AddHours(hoursAhead), End = now.AddHours(hoursAhead + 2) };
        var staff = new List<SupportStaffDto>
        {
            new() { StaffId = 1, Name = "Ana", Shifts = 3 },
            new() { StaffId = 9, Name = "The manager", Shifts = 1 },
        };
        var shifts = new[]
        {
            Shift(1, 1, ShiftState.Cancelled), Shift(1, -5), Shift(1, 26), Shift(9, 2), Shift(4, 3, name: " Bo "),
        };

        // Worker 1's cancelled shift and past shift drop out, leaving the one 26 hours ahead
        // (11:00 on the 13th). Worker 9 is the manager and is left out. Worker 4 has no staff
        // entry but has a booking, so a row is added for them with the name trimmed.
        var rows = MyTeamWords.Team(staff, shifts, now, managerId: 9);

        Assert.Equal([1, 4], rows.Select(r => r.StaffId));
        Assert.StartsWith("Tomorrow", rows[0].NextShift);
        // The count comes from the staff entry's Shifts figure of 3, not from the number of shift
        // cards passed in.
        Assert.Equal("3 shifts in the last six weeks", rows[0].Line);
        Assert.Equal(("Bo", "Booked with you"), (rows[1].Name, rows[1].Line));
    }
}
