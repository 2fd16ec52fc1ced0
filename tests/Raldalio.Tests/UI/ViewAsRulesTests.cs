/*
 * Tests ViewAsRules, which decides when viewing as a position or as a person is offered. It checks
 * this against the viewer's rank, the keys they hold, whether a view is already on, and the rank
 * and name of the position viewed.
 */
using EvtaRel.UI.Services.ViewAs;

namespace Raldalio.Tests.UI;

public class ViewAsRulesTests
{
    /// <summary>
    /// Rank 10,000 is offered with no keys. Rank 50 needs ROLES_IMPERSONATE written in capitals,
    /// since the lower-case key is refused. Rank 50 with no keys is refused.
    /// </summary>
    [Theory]
    [InlineData(10_000, null, true)]
    [InlineData(50, new[] { "ROLES_IMPERSONATE" }, true)]
    [InlineData(50, new[] { "roles_impersonate" }, false)]
    [InlineData(50, null, false)]
    public void A_position_view_is_offered_to_administrators_and_holders_of_the_key(int rank, string[]? keys, bool offered)
        => Assert.Equal(offered, ViewAsRules.IsOffered(rank, keys));

    [Fact]
    public void A_person_view_needs_its_own_key()
    {
        // The role key does not open the person view; only USERS_IMPERSONATE does.
        Assert.False(ViewAsRules.IsPersonOffered(50, ["ROLES_IMPERSONATE"]));
        Assert.True(ViewAsRules.IsPersonOffered(50, ["USERS_IMPERSONATE"]));
    }

    /// <summary>
    /// With "Manager" as the last argument: refused while a view is already on, and refused when
    /// the position's rank is above the viewer's. A position named "manager" is also refused, so
    /// its name is compared with "Manager" ignoring case.
    /// </summary>
    [Theory]
    [InlineData(false, 5, 5, "Nurse", true)]
    [InlineData(true, 5, 5, "Nurse", false)]
    [InlineData(false, 6, 5, "Nurse", false)]
    [InlineData(false, 5, 5, "manager", false)]
    public void A_view_never_widens_what_is_seen(bool viewActive, int positionRank, int viewerRank, string position, bool offered)
        => Assert.Equal(offered, ViewAsRules.IsOfferedOnRecord(true, viewActive, positionRank, viewerRank, position, "Manager"));

    [Theory]
    [InlineData(4, 5, true)]
    [InlineData(5, 5, false)]
    public void People_are_offered_only_below_the_viewers_rank(int positionRank, int viewerRank, bool offered)
        => Assert.Equal(offered, ViewAsRules.IsPersonOfferedOnPosition(true, positionRank, viewerRank));
}
