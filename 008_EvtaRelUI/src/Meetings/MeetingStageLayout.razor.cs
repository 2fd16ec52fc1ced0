using Raldalio.Client;
using EvtaRel.UI.Services;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// The layout a meeting's own page is drawn inside: the page within a boundary on the stage host.
/// The theme is attached once the stage has first rendered, for as long as the window lives.
/// </summary>
public class MeetingStageLayout : LayoutComponentBase
{
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] private ThemeState Themes { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Attached on the first render only, so the theme is hooked up once per window; with no
        // cascading lifetime it is never cancelled.
        if (firstRender) await Themes.AttachAsync(Js, Lifetime?.Closed ?? CancellationToken.None);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The sequence numbers are fixed per source position so the renderer can diff frames;
        // reusing one for a different element confuses the diff.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "mt-stagehost");
        __builder.OpenComponent<PageBoundary>(2);
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)(__builder2 =>
        {
            // Body is the routed page, drawn inside the boundary so a failure in the page stays
            // within the stage host.
            __builder2.AddContent(4, Body);
        }));
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
