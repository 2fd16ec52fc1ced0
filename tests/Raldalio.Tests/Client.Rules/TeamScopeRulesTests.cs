using Raldalio.Client.Teams;

namespace Raldalio.Tests.Client.Rules;

/// <summary>Where a team-scoped surface opens and what a selection resolves to.</summary>
public class TeamScopeRulesTests
{
    private static readonly IReadOnlyList<TeamScopeTeam> Teams =
    [
        new(TeamScopeRules.MyTeamKey, "My teams", 5, ["1", "2"]),
        new("1", "North", 3),
        new("2", "South", 2),
        new("3", "Night", 0),
    ];

    [Theory]
    [InlineData(0, "")]          // everyone was saved
    [InlineData(2, "2")]         // a saved team with people
    [InlineData(3, "my")]        // a saved team emptied since: My teams
    [InlineData(null, "my")]
    public void A_surface_opens_where_it_was_left(int? saved, string expected) =>
        Assert.Equal(expected, string.Join(",", TeamScopeRules.StartsAt(saved, Teams)));

    [Theory]
    [InlineData("2,9", true, "2")]      // a key no longer on offer is dropped
    [InlineData("9", true, "")]         // nothing left: everything, for one who sees all
    [InlineData("9", false, "1,2")]     // nothing left: all her teams, for one who does not
    public void The_effective_selection_keeps_what_is_on_offer(string selected, bool canSeeAll, string expected) =>
        Assert.Equal(expected, string.Join(",", TeamScopeRules.Effective(selected.Split(','), ["1", "2"], canSeeAll)));

    [Fact]
    public void My_teams_expands_to_the_teams_it_covers() =>
        Assert.Equal(["1", "2"], TeamScopeRules.Expand([TeamScopeRules.MyTeamKey, "1"], Teams));
}
