/*
 * Exercises the team move rules over a small fixed tree. Refusal returns a sentence for each
 * reason a team cannot go under a chosen parent, or null when the move is allowed. TeamAndBelow
 * and ChainFrom must stop when the parent links form a loop.
 */
using Raldalio.Application.Services;
using Node = Raldalio.Application.Services.TeamMoveRules.Node;

namespace Raldalio.Tests.Application;

public class TeamMoveRulesTests
{
    // 1 > 2 > 3, 4 at the top, 5 archived at the top, 6 a system team.
    private static readonly Node[] Teams =
    [
        new(1, "North", null, true, false),
        new(2, "Kaitaia", 1, true, false),
        new(3, "Ahipara", 2, true, false),
        new(4, "South", null, true, false),
        new(5, "Old", null, false, false),
        new(6, "Everyone", null, true, true),
    ];

    [Theory]
    [InlineData(1, 3, "Ahipara sits under North, so North cannot be put under it.")]
    [InlineData(1, 1, "A team cannot sit under itself.")]
    [InlineData(2, 1, "Kaitaia already sits there.")]
    [InlineData(4, null, "South already sits at the top level.")]
    [InlineData(4, 5, "Old is archived, so no team can be put under it.")]
    [InlineData(4, 99, "The team picked to sit under no longer exists.")]
    [InlineData(6, 1, "Everyone is a team Raldalio uses itself, so it cannot be moved.")]
    [InlineData(3, 4, null)]
    [InlineData(3, null, null)]
    public void Refusal_names_why_a_move_cannot_be_done(int teamId, int? parentId, string? expected)
    {
        Assert.Equal(expected, TeamMoveRules.Refusal(Teams.Single(t => t.Id == teamId), parentId, Teams));
    }

    [Fact]
    public void A_cycle_in_the_links_ends_the_walks()
    {
        // Each team names the other as parent, so a walk that kept no record of visited ids would
        // never end, yet each id must still come back exactly once.
        Node[] loop = [new(1, "A", 2, true, false), new(2, "B", 1, true, false)];

        Assert.Equal([1, 2], TeamMoveRules.TeamAndBelow(1, loop).Order());
        Assert.Equal([2, 1], TeamMoveRules.ChainFrom(2, loop.ToDictionary(t => t.Id)));
    }
}
