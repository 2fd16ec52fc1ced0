/*
 * Checks that the plan alert draft reads a switch as on when its saved since-date is set. A change
 * counts only while a switch differs from what was saved.
 */
using EvtaRel.UI.Admin;
using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Tests.UI.Forms;

public class PlanAlertSettingsDraftTests
{
    [Fact]
    public void A_switch_reads_the_saved_since_date_and_moving_it_back_leaves_no_change()
    {
        var draft = new PlanAlertSettingsDraft(new PlanAlertSettingsDto { BarriersOnSince = new DateTime(2026, 1, 5) });
        Assert.True(draft.BarriersOn);
        Assert.False(draft.StalledOn);

        draft.SetBarriers(false);
        draft.SetStalled(true);
        Assert.Equal(2, draft.Changes);
        Assert.True(draft.BarriersChanged);
        Assert.False(draft.BarriersOn);

        // With barriers back to saved, only the stalled switch remains changed.
        draft.SetBarriers(true);
        Assert.Equal(1, draft.Changes);
        Assert.False(draft.BarriersChanged);
    }
}
