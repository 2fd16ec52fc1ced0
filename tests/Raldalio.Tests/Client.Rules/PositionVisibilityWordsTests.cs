/*
 * Checks the words for which approval tiers a position can act on. Each line from ApprovalLines
 * has a word and a list of tier names, and the test flattens the lines into one string so a whole
 * result is compared at once.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client.Admin;

namespace Raldalio.Tests.Client.Rules;

/// <summary>Which approval steps a position can act on: its own tier and every tier below it.</summary>
public class PositionVisibilityWordsTests
{
    /// <summary>
    /// There are three tiers ranked 1 to 3, so a rank decides which tiers fall at or below a
    /// position.
    /// </summary>
    private static readonly ApprovalTierDto[] Tiers =
        [new() { Name = "Staff", Rank = 1 }, new() { Name = "Leads", Rank = 2 }, new() { Name = "Board", Rank = 3 }];

    /// <summary>
    /// Rank 2 can act on Leads and Staff (ranks 2 and 1, highest first) but not on Board.
    /// Administering puts every tier under "Can act", and no "Cannot act" line follows.
    /// </summary>
    [Theory]
    [InlineData(2, false, "Can act: Leads, Staff | Cannot act: Board")]
    [InlineData(1, false, "Can act: Staff | Cannot act: Board, Leads")]
    [InlineData(1, true, "Can act: Board, Leads, Staff")]
    public void A_position_acts_at_its_own_tier_and_below(int ownRank, bool administers, string expected) =>
        Assert.Equal(expected, string.Join(" | ",
            PositionVisibilityWords.ApprovalLines(Tiers, ownRank, administers).Select(l => l.Word + ": " + string.Join(", ", l.Names))));
}
