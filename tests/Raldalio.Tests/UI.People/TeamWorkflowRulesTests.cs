/*
 * Checks the team workflows. MoveTeamRules and MoveTeamWorkflow decide where a team may move,
 * GrantWorkflow makes visibility grants between teams, and ComposeTeamWorkflow splits members out
 * into a new team. Workflows that never reach the server here are built with a null client. The
 * rest get a stub that counts or fails named calls. Each workflow moves on through NextAsync
 * behind its CanNext gate.
 */
using EvtaRel.UI.Teams.Workflows;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client.Teams;
using EvtaRel.UI.Teams;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.People;

public class TeamWorkflowRulesTests
{
    /// <summary>
    /// Only the id and parent differ between nodes; every other argument is the same.
    /// </summary>
    private static TeamNode Node(int id, int? parent) =>
        new(id, "T" + id, "T", 0, parent, null, 1, 1, 0, false, false, null);

    private static TeamOption Option(int id) => new(id, "T" + id, "T", null, 1, 1, 0, false, 2);

    [Fact]
    public void A_team_cannot_move_under_itself_or_its_branch_even_in_a_damaged_tree()
    {
        // 4 and 1 point at each other: the walk must still end.
        var rows = new[] { Node(1, 4), Node(2, 1), Node(3, 2), Node(4, 1), Node(5, null) };
        // Team 1's branch holds 2 (under 1), 3 (under 2) and 4 (under 1), each listed once. Team 5
        // is outside it.
        Assert.Equal([1, 2, 3, 4], MoveTeamRules.TeamAndBelow(1, rows).Order());
    }

    [Fact]
    public void Moving_a_team_offers_only_teams_outside_its_branch()
    {
        var rows = new[] { Node(1, null), Node(2, 1), Node(3, 2), Node(5, null) };
        var team = new TeamDetailDto { Id = 2, Name = "T2", ParentTeamId = 1, ParentTeamName = "T1" };
        // Team 2's branch is 2 and 3, so the targets are 1 and 5. Team 2 now sits under 1, and the
        // top level is offered.
        var flow = new MoveTeamWorkflow(null!, team, rows);
        Assert.Equal([1, 5], flow.Targets.Select(t => t.Id));
        Assert.True(flow.TopLevelOffered);
    }

    [Fact]
    public async Task A_grant_needs_two_different_teams_and_a_reason()
    {
        // Team 1, the viewer's, starts as the source. Setting the target to 1 as well blocks the
        // step. At the reason step, a blank reason blocks too.
        var flow = new GrantWorkflow(null!, [Option(1), Option(2)], viewerTeamId: 1);
        Assert.True(flow.CanNext);
        await flow.NextAsync();
        flow.SetTarget(1);
        Assert.False(flow.CanNext);
        flow.SetTarget(2);
        await flow.NextAsync();
        Assert.False(flow.CanNext);
        flow.SetReason("  ");
        Assert.False(flow.CanNext);
        flow.SetReason("Cover for leave");
        Assert.True(flow.CanNext);
    }

    // Pressing finish again after the old grant could not be ended makes no second grant.
    [Fact]
    public async Task A_replacement_finished_twice_makes_one_grant()
    {
        var created = 0;
        var api = ApiStub.With((name, _) => name switch
        {
            "CreateVisibilityGrantAsync" => Task.FromResult<VisibilityGrantDto?>(new() { Id = ++created }),
            "DeleteVisibilityGrantAsync" => Task.FromException(new InvalidOperationException("The server did not answer.")),
            _ => null,
        });
        var old = new VisibilityGrantDto { Id = 9, FromTeamName = "T1", ToTeamName = "T2", ToTeamId = 2, Reason = "r" };
        var flow = new GrantWorkflow(api, [Option(1), Option(2)], viewerTeamId: 1, replacing: old);
        // The presses beyond the workflow's steps repeat finish while the old grant's delete keeps
        // failing, and only one create may happen.
        for (var i = 0; i < 5; i++) await flow.NextAsync();
        Assert.Equal(1, created);
    }

    [Fact]
    public void A_replacement_across_an_unseen_team_opens_with_a_failure()
    {
        // The old grant points at team 7, which is not among the options. So no target is set, and
        // Failure is filled as soon as the workflow is built.
        var old = new VisibilityGrantDto { Id = 9, FromTeamName = "A", ToTeamName = "Hidden", ToTeamId = 7, Reason = "r" };
        var flow = new GrantWorkflow(null!, [Option(1)], viewerTeamId: 1, replacing: old);
        Assert.Null(flow.TargetId);
        Assert.NotNull(flow.Failure);
    }

    // A split out of the source takes nobody out of it when an add to the new team failed.
    [Fact]
    public async Task A_split_whose_add_failed_leaves_everyone_in_the_source()
    {
        var removedFrom = new List<int>();
        // Batch records every team it removed members from. It reports an error only for team 2,
        // the team CreateTeamAsync returns.
        var api = ApiStub.With((name, args) => name switch
        {
            "GetTeamByIdAsync" => Task.FromResult<TeamDetailDto?>(new TeamDetailDto { Id = 1, Name = "T1", Members = [new() { UserId = 5, Name = "Ana" }] }),
            "CreateTeamAsync" => Task.FromResult(2),
            "BatchUpdateTeamMembersAsync" => Batch((int)args![0]!, (IEnumerable<int>)args[2]!),
            _ => null,
        });
        Task<BatchUpdateMembersResult> Batch(int team, IEnumerable<int> remove)
        {
            if (remove.Any()) removedFrom.Add(team);
            return Task.FromResult(new BatchUpdateMembersResult { Errors = team == 2 ? ["Ana could not be added."] : [] });
        }
        // The split runs from team 1: its members load, Ana is marked to move, the new team is
        // named T2 with her as leader, and the last presses finish.
        var flow = new ComposeTeamWorkflow(api, new TeamsModel(), [Option(1)], ComposeMode.Split, 1);
        await flow.NextAsync();
        flow.ToggleMover(flow.Members[0]);
        await flow.NextAsync();
        flow.SetName("T2");
        flow.PickLeader(new LeaderOption(5, "Ana", "A", ""));
        await flow.NextAsync();
        await flow.NextAsync();
        // Adding Ana to team 2 reported an error, so no batch call removed anyone from team 1.
        Assert.Empty(removedFrom);
    }
}
