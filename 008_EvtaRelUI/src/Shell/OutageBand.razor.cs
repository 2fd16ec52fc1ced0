namespace EvtaRel.UI.Shell;

using EvtaRel.UI.Services.Connectivity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

/// <summary>The full-width notice that a system-wide outage is in effect.</summary>
public class OutageBand : ComponentBase, IDisposable
{
    /// <summary>
    /// The band redraws on the banner's own Changed: having no parameters, it is not drawn again
    /// when its parent re-renders.
    /// </summary>
    [Inject] private OutageBanner Outage { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The band always renders; showing it only during an outage is left to whoever places it.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mx-band ob-band");
        builder.AddAttribute(2, "data-tone", "info");
        builder.AddMarkupContent(3, "<span class=\"mx-band-bar\" aria-hidden=\"true\"></span>\r\n    ");
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "mx-band-lead");
        builder.AddContent(6, Outage.Lead);
        builder.CloseElement();
        builder.AddMarkupContent(7, "\r\n    ");
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "mx-band-verb");
        builder.AddContent(10, Outage.Rest);
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized() => Outage.Changed += OnChanged;

    public void Dispose() => Outage.Changed -= OnChanged;

    /// <summary>Changed may be raised off the renderer's context, so the redraw is marshalled
    /// through InvokeAsync.</summary>
    private void OnChanged() => InvokeAsync(StateHasChanged);
}
