using Bunit;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;

namespace Raldalio.Tests.UI;

// What the C# tells the UI's scripts, and what it does with their answers.
public class ScriptCallsTests
{
    // shell.js watchPopover says "escape" for Escape and "press" for a press outside; only Escape is passed on
    // to focusBack as by-Escape, so focus goes back to the trigger.
    [Fact]
    public async Task PopoverDismissPassesEscapeOnToFocusBack()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var shell = ctx.JSInterop.SetupModule("./_content/EvtaRel.UI/shell.js");
        var dismissed = 0;
        var dismiss = new PopoverDismiss(ctx.JSInterop.JSRuntime, () => { dismissed++; return Task.CompletedTask; });
        await dismiss.SyncAsync(true);

        await dismiss.Dismiss("press");
        await dismiss.FocusBackAsync(default, default);
        await dismiss.Dismiss("escape");
        await dismiss.FocusBackAsync(default, default);

        Assert.Equal(2, dismissed);
        Assert.Equal(new[] { false, true }, shell.Invocations["focusBack"].Select(i => (bool)i.Arguments[2]!));
    }

    // A step that waits for a press is shown as a doing step with its When and index; tour.js's WhenDone for
    // that index moves the tour on to the next step, and a stale index does not.
    [Fact]
    public async Task TourStepWaitingForAPressMovesOnWhenDone()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.JSInterop.SetupModule("./_content/EvtaRel.UI/shell.js");
        var tour = ctx.JSInterop.SetupModule("./_content/EvtaRel.UI/tour.js");
        tour.Setup<bool[]>("showing", _ => true).SetResult([true, true]);
        tour.Setup<bool>("focusPart", _ => true).SetResult(true);
        var cut = ctx.Render<DsTour>(p => p
            .Add(t => t.Key, "t")
            .Add(t => t.Steps, [new DsTour.Step("#a", "A", "Press it", When: "press"), new DsTour.Step("#b", "B", "Then this")]));

        await cut.InvokeAsync(cut.Instance.StartAsync);
        cut.WaitForAssertion(() => Assert.Single(tour.Invocations["show"]));
        var first = tour.Invocations["show"].Single().Arguments;
        Assert.Equal(("#a", true, "press", 0), ((string)first[2]!, (bool)first[4]!, (string?)first[5], (int)first[6]!));

        await cut.Instance.WhenDone(1);
        Assert.Single(tour.Invocations["show"]);
        await cut.Instance.WhenDone(0);
        cut.WaitForAssertion(() => Assert.Equal("#b", tour.Invocations["show"].Last().Arguments[2]));
    }
}
