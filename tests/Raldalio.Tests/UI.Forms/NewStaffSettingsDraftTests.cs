/*
 * Checks the new staff settings draft. App ticks are compared with the saved ones, all changed
 * apps together count as one change, and a request carries apps only when they differ. Switching
 * every app off is reported as the problem.
 */
using EvtaRel.UI.Admin;
using Raldalio.Application.DTOs.Access;
using Raldalio.Core.Access;

namespace Raldalio.Tests.UI.Forms;

public class NewStaffSettingsDraftTests
{
    private static NewStaffSettingsDraft Draft() => new(new NewStaffSettingsDto(new AppTicks(true, true, false, false), false, []));

    [Fact]
    public void Two_apps_changed_are_one_change_and_ticking_back_clears_it()
    {
        var draft = Draft();
        draft.Set("Web", true);
        draft.Set("Pc", false);

        Assert.Equal(1, draft.Changes);
        Assert.True(draft.Changed("Web"));
        Assert.Equal(new AppTicks(true, false, true, false), draft.Request().Apps);

        draft.Set("Web", false);
        draft.Set("Pc", true);
        Assert.Equal(0, draft.Changes);
        // Once the ticks match the saved ones again, the request leaves apps null.
        Assert.Null(draft.Request().Apps);
    }

    [Fact]
    public void An_invitation_that_switches_nothing_on_is_the_problem_shown()
    {
        var draft = Draft();
        draft.Set("Phone", false);
        draft.Set("Pc", false);

        Assert.True(draft.NoApp);
        Assert.Equal(NewStaffSettingsDraft.NoAppLine, draft.Problem);
    }
}
