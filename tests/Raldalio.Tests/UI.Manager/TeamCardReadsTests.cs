/*
 * Checks the team-requests-waiting card. AreaCardReads reads the reader's permissions, their teams
 * and the organisation's actions from a stubbed client, then keeps only the open actions that
 * concern those teams. The stub answers those three calls by name and returns null for anything
 * else.
 */
using EvtaRel.UI.Manager;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Users;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Manager;

// /dashboard (job 8): the team requests card reads the reader's teams and the open actions.
public class TeamCardReadsTests
{
    [Fact]
    public async Task Team_requests_list_the_open_actions_of_the_readers_teams_and_what_waits_on_the_reader()
    {
        // The reader is user 7, on team North in Home support. The first action has Home support
        // as its program and user 7 as its approver. The second names North in its request. The
        // third is closed, and the fourth names only South.
        var api = ApiStub.With((name, _) => name switch
        {
            "GetCurrentUserPermissionsAsync" => Task.FromResult(new UserPermissionsDto { UserId = 7 }),
            "GetUserTeamsAsync" => Task.FromResult(new List<TeamListDto> { new() { Name = "North", ServiceName = "Home support" } }),
            "GetOrgActionsAsync" => Task.FromResult(new List<OrgActionDto>
            {
                new() { ActionType = "Roster", Request = "Extra hours", Program = "Home support", Status = ActionWords.AwaitingApproval, ApproverId = 7 },
                new() { ActionType = "Car", Request = "Pool car for North", Program = "Transport", Status = "open" },
                new() { ActionType = "Roster", Request = "Swap", Program = "Home support", Status = ActionWords.Closed },
                new() { ActionType = "Car", Request = "Pool car for South", Program = "Transport", Status = "open" },
            }),
            _ => null,
        });

        var figure = await new AreaCardReads().ReadAsync("team-requests-waiting", api);

        // Number counts the two rows kept. The first action awaits approval with the reader as its
        // approver, so its note reads Waiting on your go.
        Assert.Equal("2", figure.Number);
        Assert.Equal(["Roster · Extra hours", "Car · Pool car for North"], figure.Rows.Select(r => r.Title));
        Assert.Equal("Waiting on your go", figure.Rows[0].Note);
    }
}
