using EvtaRel.UI.Profile;

namespace Raldalio.Tests.UI.Profile;

public class MyRecordTests
{
    [Theory]
    [InlineData("plans", "?tab=notes&x=1", "/me/plans?x=1")]   // the tab argument alone decides the tab
    [InlineData("", "?TAB=notes", "/me")]                       // a blank tab opens the default, any case of tab= dropped
    [InlineData(null, "?x=1&y=2", "/me?x=1&y=2")]               // other pairs keep their order
    public void The_own_record_opens_on_the_tab_asked_for(string? tab, string? query, string route)
        => Assert.Equal(route, MyRecord.RouteFor(tab, query));

    [Theory]
    [InlineData("/me", true)]
    [InlineData("/me/notes/", true)]
    [InlineData("/meeting", false)]
    public void Only_me_paths_are_the_own_record(string path, bool own)
        => Assert.Equal(own, MyRecord.IsOwnRoute(path));

    [Fact]
    public void Clearing_an_empty_rail_raises_nothing()
    {
        var record = new MyRecord();
        var raised = 0;
        record.Changed += () => raised++;
        record.Clear();
        Assert.Equal(0, raised);
    }
}
