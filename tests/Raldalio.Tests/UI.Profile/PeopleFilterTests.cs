/*
 * Checks PeopleQuickFilterRules.Both, which combines two optional lists. A null side leaves the
 * other as it is. Two lists give what they share. When they share nothing, the result is the given
 * none list.
 */
using Raldalio.Client.People;

namespace Raldalio.Tests.UI.Profile;

public class PeopleFilterTests
{
    [Theory]
    [InlineData(null, null, null)]
    [InlineData("a,b", null, "a,b")]        // one side alone stands
    [InlineData(null, "b", "b")]
    [InlineData("a,b", "b,c", "b")]         // both: what they share
    [InlineData("a", "c", "none")]          // nothing shared: the none value
    public void Two_narrowings_apply_together(string? first, string? second, string? applied)
    {
        // Comma-separated text becomes a list. Null stays null, meaning that side does not narrow.
        static IReadOnlyList<string>? List(string? s) => s?.Split(',');
        // The third argument is the list returned when the two sides share nothing.
        var both = PeopleQuickFilterRules.Both(List(first), List(second), ["none"]);
        Assert.Equal(applied, both is null ? null : string.Join(",", both));
    }
}
