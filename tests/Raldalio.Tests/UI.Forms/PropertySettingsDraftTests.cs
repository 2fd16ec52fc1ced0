/*
 * Checks that the property settings draft stops counting a value set back to its saved one.
 * Setting 1000 undoes the warning-distance change, so the default settings hold 1000.
 */
using EvtaRel.UI.Admin;
using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Property;

namespace Raldalio.Tests.UI.Forms;

public class PropertySettingsDraftTests
{
    [Fact]
    public void A_servicing_value_set_back_to_the_saved_one_is_no_change()
    {
        var draft = new PropertySettingsDraft(new PropertySettingsDto());
        draft.SetWarnKm(2000);
        draft.SetRule(VehicleServiceRule.Distance);
        Assert.Equal(2, draft.Changes);

        draft.SetWarnKm(1000);
        Assert.Equal(1, draft.Changes);
    }
}
