/*
 * Calls AreaCardReads.ReadAsync for several dashboard cards against ApiStub, whose lambda answers
 * client methods by name and gives null for any other name. Each test checks the figure a card
 * builds: its number, warning flag, rows, counts or line. The roster cards are dated from
 * ThisMonday, so those tests follow the current week. One test reaches the non-public
 * PeopleMyManagerAsync by reflection.
 */
using System.Reflection;
using EvtaRel.UI.Manager;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Training;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Manager;

// /dashboard (job 8): the reads behind the area cards (AreaCard over AreaCardReads).
public class AreaCardReadsTests
{
    [Fact]
    public async Task Forms_on_you_puts_the_overdue_first_and_warns()
    {
        var api = ApiStub.With((name, _) => name switch
        {
            "GetCurrentUserPermissionsAsync" => Task.FromResult(new UserPermissionsDto { UserId = 7 }),
            "GetFormsOwedAsync" => Task.FromResult(new List<FormOwedDto>
            {
                new() { TypeName = "Incident", Reason = FormOwedReason.AwaitingStep, Since = new DateTime(2025, 3, 1) },
                new() { TypeName = "Complaint", Reason = FormOwedReason.SentBack, Overdue = true, Since = new DateTime(2025, 3, 5) },
            }),
            _ => null,
        });

        var figure = await new AreaCardReads().ReadAsync("forms-on-you", api);

        Assert.Equal("2", figure.Number);
        Assert.True(figure.Warn);
        // The overdue complaint comes before the incident even though the incident has the earlier
        // Since, and the overdue form is what sets Warn.
        Assert.Equal(["Complaint", "Incident"], figure.Rows.Select(r => r.Title));
        Assert.Equal("Sent back to you", figure.Rows[0].Note);
    }

    [Fact]
    public async Task Training_levels_count_the_staff_holding_level_two_or_above()
    {
        // Builds a sector training record that is complete unless a stage is given.
        TrainingRecordDto Sector(int user, int level, TrainingStage stage = TrainingStage.Complete) =>
            new() { UserId = user, Type = TrainingType.Sector, Level = level, Stage = stage };
        var centre = new TrainingCentreDto
        {
            People = [new() { UserId = 1 }, new() { UserId = 2 }, new() { UserId = 3 }],
            Records = [Sector(1, 3), Sector(2, 1), Sector(3, 4, TrainingStage.InProgress)],
        };
        var api = ApiStub.With((name, _) => name == "GetTrainingCentreAsync" ? Task.FromResult<TrainingCentreDto?>(centre) : null);

        var figure = await new AreaCardReads().ReadAsync("training-levels", api);

        // Of three people, only user 1 holds a complete level of two or more. User 2 stops at
        // level 1, and user 3's level 4 is still in progress, so user 3 is listed as having no
        // level.
        Assert.Equal("1 of 3", figure.Number);
        Assert.Equal(["Level 3", "Level 0 or 1", "No level"], figure.Rows.Select(r => r.Title));
    }

    [Fact]
    public async Task A_card_that_is_not_an_area_card_is_refused_and_a_level_is_read_only_for_someone()
    {
        var api = ApiStub.With((_, _) => null);
        var reads = new AreaCardReads();

        // An unknown card key is refused with ArgumentOutOfRangeException, and LevelAsync with no
        // one to read for throws ArgumentNullException.
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => reads.ReadAsync("no-such-card", api));
        await Assert.ThrowsAsync<ArgumentNullException>(() => reads.LevelAsync("pay-run", "2025-03-10", api));
    }

    [Theory]
    [InlineData(3, "3", "3 places left in open teams.")]
    [InlineData(0, "0", "No place left in open teams, nobody waiting.")]
    public async Task Teams_health_counts_a_team_s_places_left_not_its_places_taken(int left, string number, string line)
    {
        // With 3 left of a limit of 10, the figure must read 3 and not the 7 taken. With 0 left,
        // the line that says nobody is waiting is used.
        var centre = new TrainingCentreDto { Teams = [new() { Name = "A", Left = left, Limit = 10 }] };
        var api = ApiStub.With((name, _) => name == "GetTrainingCentreAsync" ? Task.FromResult<TrainingCentreDto?>(centre) : null);

        var figure = await new AreaCardReads().ReadAsync("teams-health", api);

        Assert.Equal((number, line), (figure.Number, figure.Line));
    }

    // The Monday that starts this week, as the roster cards count it.
    private static DateTime ThisMonday => NzClock.Today.AddDays(-(((int)NzClock.Today.DayOfWeek + 6) % 7));

    [Fact]
    public async Task Your_week_counts_only_the_shifts_of_this_week()
    {
        ApptShiftCardDto Shift(DateTime start, int hours) => new() { WorkerId = 7, State = ShiftState.Planned, Start = start, End = start.AddHours(hours) };
        // The first shift starts two hours before this Monday, so it belongs to last week even
        // though it runs into this one. Only the 3-hour Wednesday shift counts, giving 1 shift and
        // 3 hours.
        var roster = new ApptRosterDto { Shifts = [Shift(ThisMonday.AddHours(-2), 8), Shift(ThisMonday.AddDays(2).AddHours(9), 3)] };
        var api = ApiStub.With((name, _) => name switch
        {
            "GetCurrentUserPermissionsAsync" => Task.FromResult(new UserPermissionsDto { UserId = 7 }),
            "GetRosterAsync" => Task.FromResult(roster),
            _ => null,
        });

        var figure = await new AreaCardReads().ReadAsync("roster-my-week", api);

        Assert.Equal("1", figure.Number);
        Assert.Equal("3", figure.Counts.Single(c => c.Word == "hours").Number);
    }

    [Fact]
    public async Task Your_next_shifts_reach_into_next_week()
    {
        // This Monday plus 9 days is next week's Wednesday.
        var nextWeek = new ApptShiftCardDto { WorkerId = 7, State = ShiftState.Planned, Start = ThisMonday.AddDays(9).AddHours(9), End = ThisMonday.AddDays(9).AddHours(12) };
        var api = ApiStub.With((name, args) => name switch
        {
            "GetCurrentUserPermissionsAsync" => Task.FromResult(new UserPermissionsDto { UserId = 7 }),
            "GetRosterAsync" => Task.FromResult(new ApptRosterDto { Shifts = nextWeek.Start <= ((DateTime)args![1]!).AddDays(1) ? [nextWeek] : [] }),
            _ => null,
        });

        var figure = await new AreaCardReads().ReadAsync("roster-my-next-shifts", api);

        Assert.Single(figure.Rows);
    }

    [Fact]
    public async Task Your_teams_give_a_team_with_sales_its_own_summary_when_an_earlier_team_has_none()
    {
        DashboardOverviewTeamDto Team(int id, string name, bool sales) => new()
        {
            Team = new ServiceTeamRef { Id = id, ServiceId = 10, Value = name, HasSales = sales }, TeamName = name, ManagerId = 7, TimesheetLines = 2,
        };
        var api = ApiStub.With((name, _) => name switch
        {
            "GetCurrentUserPermissionsAsync" => Task.FromResult(new UserPermissionsDto { UserId = 7 }),
            "GetDashboardOverviewAsync" => Task.FromResult(new DashboardOverviewDto { Teams = [Team(1, "Alpha", false), Team(2, "Bravo", true)] }),
            "GetServiceTimesheetApprovalLinesAsync" => Task.FromResult(new List<TimesheetApprovalLineDto> { new() { UserId = 7, RosteredHours = 8 } }),
            "GetTimesheetSummaryAsync" => Task.FromResult(new TimesheetSummaryDto { LineSubtotals = [new() { Total = 0 }, new() { Total = 0 }] }),
            "GetTeamParticipationAsync" => Task.FromResult(new TeamParticipationDto()),
            _ => null,
        });
        // PeopleMyManagerAsync is non-public, so it is found by name through reflection, and
        // renaming it fails this test at run time rather than at compile time.
        var read = typeof(AreaCardReads).GetMethod("PeopleMyManagerAsync", BindingFlags.NonPublic | BindingFlags.Instance)!;

        var figure = await (Task<AreaFigure>)read.Invoke(new AreaCardReads(), [api])!;

        // The team with sales comes after a team without any. The fourth row must still carry its
        // own summary note, built from two timesheet lines whose subtotals are both zero.
        Assert.Equal("0/2 signed", figure.Rows[3].Note);
    }
}
