/*
 * Checks AppointmentTabs.For, which builds a viewer's tab list and warning flags from their rights
 * and the counts, and HasPrimary, which decides whether a tab shows the primary action.
 */
using EvtaRel.UI.Appointments;
using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Tests.UI.Roster;

public class AppointmentTabsTests
{
    /// <summary>
    /// A leader who holds every team right; only whether they are rostered changes.
    /// </summary>
    private static ApptViewerDto Leader(bool rostered = false) => new()
    {
        IsRostered = rostered, IsLeader = true, CanSeeTeams = true, CanReview = true, CanChange = true,
    };

    [Fact]
    public void A_rostered_viewer_gets_only_their_own_roster()
    {
        // Even with every right and open cover, a rostered viewer gets only the Mine tab.
        var tabs = AppointmentTabs.For(Leader(rostered: true), new ApptCountsDto { CoverOpen = 3 });

        Assert.Equal([AppointmentTabs.Mine], tabs.Select(t => t.Key));
    }

    [Theory]
    [InlineData(true, 0, 0, true, false, false)]
    [InlineData(false, 2, 1, false, true, true)]
    public void The_cover_review_and_holiday_tabs_warn_only_when_their_counts_call_for_it(
        bool coverCritical, int toCheck, int holidaysShort, bool coverWarn, bool reviewWarn, bool holidaysWarn)
    {
        var tabs = AppointmentTabs.For(Leader(), new ApptCountsDto
        {
            CoverOpen = 1, CoverCritical = coverCritical, ReviewToCheck = toCheck, HolidaysShort = holidaysShort,
        }).ToDictionary(t => t.Key);

        Assert.Equal(coverWarn, tabs[AppointmentTabs.Cover].Warn);
        Assert.Equal(reviewWarn, tabs[AppointmentTabs.Review].Warn);
        Assert.Equal(holidaysWarn, tabs[AppointmentTabs.Holidays].Warn);
    }

    [Theory]
    [InlineData(AppointmentTabs.Team, false, true)]
    [InlineData(AppointmentTabs.Trends, false, false)]
    [InlineData(AppointmentTabs.Mine, true, false)]
    public void The_primary_action_shows_on_the_working_tabs_for_staff_who_can_change(string tab, bool client, bool shown)
    {
        var viewer = Leader();
        viewer.IsClient = client;

        Assert.Equal(shown, AppointmentTabs.HasPrimary(viewer, tab));
    }
}
