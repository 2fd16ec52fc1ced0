/*
 * Checks which teams a member reaches in the team tree, by depth, by the teams they lead, and by
 * authority band.
 */
using Raldalio.Core.Enums;
using Raldalio.Core.Visibility;

namespace Raldalio.Tests.Core;

public class ReachRulesTests
{
    // 1 is the head office; 2 and 3 sit under it; 4 under 2; 5 under 4 but archived.
    private static readonly TeamTree Tree = new([
        new(1, null, true, 100), new(2, 1, true, 200), new(3, 1, true, null),
        new(4, 2, true, null), new(5, 4, false, null)]);

    [Theory]
    [InlineData(ReachDepth.TheirTeams, new[] { 2 })]
    [InlineData(ReachDepth.OneBelow, new[] { 2, 4 })]
    [InlineData(ReachDepth.AllBelow, new[] { 2, 4 })]
    [InlineData(ReachDepth.WorkedWith, new int[0])]
    public void A_member_reaches_down_to_the_depth_and_never_an_archived_team(ReachDepth depth, int[] expected)
    {
        // Starting from team 2, OneBelow adds team 4, and AllBelow stops there too because team 5
        // is archived. WorkedWith reaches nothing when its lists are empty.
        var reached = ReachRules.TeamsReached(Tree, 999, [2], [], [], depth);
        Assert.Equal(expected.OrderBy(t => t), reached.OrderBy(t => t));
    }

    [Fact]
    public void A_leader_reaches_the_teams_they_lead()
    {
        // Leader 100 belongs to team 1 and reaches it and the teams one below, 2 and 3, but not 4,
        // which is two below.
        var reached = ReachRules.TeamsReached(Tree, 100, [], [], [], ReachDepth.OneBelow);
        Assert.Equal(new[] { 1, 2, 3 }, reached.OrderBy(t => t));
        // Ancestors run from the nearest parent upward.
        Assert.Equal(new[] { 2, 1 }, Tree.Ancestors(4));
    }

    /// <summary>
    /// Staff and Management have no fixed reach; only the three bands between them do.
    /// </summary>
    [Theory]
    [InlineData(AuthorityLevel.Staff, false)]
    [InlineData(AuthorityLevel.Supervisor, true)]
    [InlineData(AuthorityLevel.Finance, true)]
    [InlineData(AuthorityLevel.HrAdmin, true)]
    [InlineData(AuthorityLevel.Management, false)]
    public void Supervisor_through_finance_and_hr_have_a_fixed_reach(AuthorityLevel band, bool isFixed)
    {
        Assert.Equal(isFixed, ReachRules.IsFixed(band));
    }
}
