/*
 * Renders DsShellRail with a single People item and a stubbed DsSessionBlock, then drives its
 * menus and checks the JS interop calls they make. Those calls are FocusAsync into the group-name
 * field, focusFirst on the shell module when the account menu opens, and rail.place carrying the
 * pointer position when a context menu opens. Loose mode lets calls that were not set up succeed.
 */
using Bunit;
using EvtaRel.UI.Shell;

namespace Raldalio.Tests.UI;

/// <summary>The left rail's entry menus.</summary>
public class DsShellRailTests
{
    [Fact]
    public void Making_a_group_puts_focus_in_the_name_field()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // The session block is replaced by a stub, so its own content is not rendered.
        ctx.ComponentFactories.AddStub<DsSessionBlock>();
        var rail = ctx.Render<DsShellRail>(p => p
            .Add(r => r.Items, [new DsShellRail.RailItem("people", "People", "people")])
            .Add(r => r.OnArrange, (DsShellRail.RailArrange _) => { }));

        // A right-click opens the entry menu, and the item marked aria-haspopup=dialog opens the
        // group dialog.
        rail.Find("button.ds-rail-item").ContextMenu();
        rail.Find("[aria-haspopup=dialog]").Click();

        ctx.JSInterop.VerifyFocusAsyncInvoke();
    }

    [Fact]
    public void Opening_the_account_menu_puts_focus_on_its_first_item()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // The module is set up loose, so its calls are recorded without setting up each method.
        var shell = ctx.JSInterop.SetupModule("./js/shell.js");
        shell.Mode = JSRuntimeMode.Loose;
        ctx.ComponentFactories.AddStub<DsSessionBlock>();
        var rail = ctx.Render<DsShellRail>(p => p
            .Add(r => r.Items, [new DsShellRail.RailItem("people", "People", "people")])
            .Add(r => r.AccountName, "Ada"));

        rail.Find("button.ds-rail-account").Click();

        shell.VerifyInvoke("focusFirst");
    }

    [Fact]
    public void An_entry_menu_is_placed_at_the_pointer()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var shell = ctx.JSInterop.SetupModule("./js/shell.js");
        shell.Mode = JSRuntimeMode.Loose;
        ctx.ComponentFactories.AddStub<DsSessionBlock>();
        var rail = ctx.Render<DsShellRail>(p => p
            .Add(r => r.Items, [new DsShellRail.RailItem("people", "People", "people")])
            .Add(r => r.OnArrange, (DsShellRail.RailArrange _) => { }));

        rail.Find("button.ds-rail-item").ContextMenu(new Microsoft.AspNetCore.Components.Web.MouseEventArgs { ClientX = 40, ClientY = 300 });

        var placed = shell.VerifyInvoke("rail.place");
        // The first argument is skipped; the next two are the pointer's x and y as doubles.
        Assert.Equal([40.0, 300.0], placed.Arguments.Skip(1).Take(2));
    }
}
