using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Shell;

/// <summary>Wraps whatever the page shows in a slow-server test notice — the one line that says the numbers are artificial.</summary>
/// <remarks>
/// The wrap is here, on the page root, rather than in MainLayout around
/// @Body, because the router is a sibling of it there and an outlet cannot
/// be inside someone else's wrapper. Components wrapping their entire output
/// is the same pattern as SessionLockModal and EvictionGuard elsewhere in
/// the shell, so nothing new is being introduced.
///
/// Visibility rides on the live simulation's own event, so turning it on or
/// off on the Speed tab updates this at once without a render having to be
/// cascaded or polled.
/// </remarks>
public class SlowServerBand : ComponentBase, IDisposable
{
    [Inject] private IServiceProvider Services { get; set; } = null!;

    [Parameter] public RenderFragment? ChildContent { get; set; }

    private Raldalio.Client.SlowServerSimulation? _slow;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var slow = _slow;
        // While the simulation is on, the notice replaces the page content completely, because
        // ChildContent is not rendered in that branch.
        if (slow is not null && slow.IsOn)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "mx-band");
            builder.AddAttribute(2, "data-tone", "warning");
            builder.AddAttribute(3, "role", "status");
            builder.AddMarkupContent(4, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>");
            builder.AddMarkupContent(5, "<span class=\"mx-band-word\">Slow server test</span>");
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "mx-band-lead");
            // Whole seconds with no decimals; 2.6 s is shown as "3 s".
            builder.AddContent(8, $"{slow.Delay.TotalSeconds:0} s");
            builder.CloseElement();
            builder.AddMarkupContent(10, "<span class=\"mx-band-verb\">Every call this app makes waits before it is sent. Turn it off on the Fault centre's Speed tab.</span><span class=\"mx-band-gap\"></span>");
            builder.CloseElement();
            return;
        }

        builder.AddContent(11, ChildContent);
    }

    protected override void OnInitialized()
    {
        // The simulation is optional; without it the band always renders the child content and
        // subscribes to nothing.
        _slow = Services.GetService(typeof(Raldalio.Client.SlowServerSimulation)) as Raldalio.Client.SlowServerSimulation;
        if (_slow is not null) _slow.Changed += OnChanged;
    }

    /// <summary>
    /// Changed may be raised off the render thread, so the re-render is sent through InvokeAsync.
    /// </summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        if (_slow is not null) _slow.Changed -= OnChanged;
    }
}
