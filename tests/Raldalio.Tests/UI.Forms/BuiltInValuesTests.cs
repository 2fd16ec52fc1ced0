/*
 * Checks BuiltInValues: the admin search finds the tab holding a value, Matches agrees with TabOf,
 * and no behaviour or claim status is listed twice.
 */
using EvtaRel.UI.Admin;

namespace Raldalio.Tests.UI.Forms;

public class BuiltInValuesTests
{
    [Theory]
    [InlineData("Dates to correct", "claims")]
    [InlineData("Pay to check-out", "review")]
    [InlineData("xyzzy no such value", null)]
    public void The_admin_search_sends_a_value_to_the_tab_that_holds_it(string needle, string? tab)
    {
        // TabOf gives null for an unknown value, and Matches is true exactly when a tab is found.
        Assert.Equal(tab, BuiltInValues.TabOf(needle)?.Key);
        Assert.Equal(tab is not null, BuiltInValues.Matches(needle));
    }

    [Fact]
    public void Every_behaviour_and_every_claim_status_is_listed_once()
    {
        // Behaviours has no duplicates, and the claim-status choices number the same as the
        // distinct ServiceClaimStatus values.
        Assert.Equal(BuiltInValues.Behaviours.Count, BuiltInValues.Behaviours.Distinct().Count());
        var statuses = BuiltInValues.Items.Single(i => i.Name == "Claim status").Choices;
        Assert.Equal(Enum.GetValues<Raldalio.Core.Enums.ServiceClaimStatus>().Distinct().Count(), statuses.Count);
    }
}
