/*
 * Checks the tiles that AssistantDashboardFigures.Tiles builds from a dashboard and the to-do
 * rows, and when a tile is left out.
 */
using EvtaRel.UI.Manager;
using Raldalio.Application.DTOs.Manager;

namespace Raldalio.Tests.UI.Roster;

public class AssistantDashboardFiguresTests
{
    /// <summary>
    /// A to-do row whose key and age both come from ageDays.
    /// </summary>
    private static ToDoListRow Row(int ageDays) => new(
        "k" + ageDays, "Agreement", 1, "Client", "Team", [], "Record", "", "Who", DateTime.Today, "",
        "Why", ageDays, "", false, "/people/1");

    [Theory]
    [InlineData(6, false, "All signed inside the last week.")]
    [InlineData(7, true, "1 signed more than a week ago.")]
    public void Send_tile_flags_a_week_old_agreement_and_opens_its_panel(int ageDays, bool warn, string sub)
    {
        var tile = Assert.Single(AssistantDashboardFigures.Tiles(new AssistantDashboardDto(), [Row(ageDays)]));

        Assert.Equal(AssistantDashboardFigures.PanelSend, tile.Key);
        Assert.Equal(warn, tile.Warn);
        Assert.Equal(sub, tile.Sub);
        Assert.Equal("", tile.Route);
    }

    [Fact]
    public void Missing_reports_leave_their_tiles_out_and_empty_ones_show()
    {
        // A null row list leaves the send tile out, and a null expiring list leaves its tile out;
        // empty lists still show both, in this order.
        Assert.Empty(AssistantDashboardFigures.Tiles(new AssistantDashboardDto(), null));

        var tiles = AssistantDashboardFigures.Tiles(new AssistantDashboardDto { ExpiringAuthorisations = [] }, []);

        Assert.Equal([AssistantDashboardFigures.PanelSend, AssistantDashboardFigures.PanelExpiring], tiles.Select(t => t.Key));
    }
}
