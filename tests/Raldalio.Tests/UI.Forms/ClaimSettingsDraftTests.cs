/*
 * Checks that ClaimSettingsDraft parses the chosen keys into role ids and compares them with the
 * saved set, ignoring order.
 */
using EvtaRel.UI.Admin;
using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Tests.UI.Forms;

public class ClaimSettingsDraftTests
{
    [Fact]
    public void A_changed_set_is_one_change_and_picking_the_saved_set_back_clears_it()
    {
        var draft = new ClaimSettingsDraft(new ApptClaimSettingsDto { DirectReviewRoleIds = [3, 7] });

        // Adding 9 to the saved {3, 7} is one change. Choosing {7, 3} matches the saved set, so
        // the count goes back to 0.
        draft.SetKeys(new HashSet<string> { "3", "7", "9" });
        Assert.Equal(1, draft.Changes);
        Assert.Equal(new HashSet<int> { 3, 7, 9 }, draft.Positions);

        draft.SetKeys(new HashSet<string> { "7", "3" });
        Assert.Equal(0, draft.Changes);
        Assert.False(draft.PositionsChanged);
    }
}
