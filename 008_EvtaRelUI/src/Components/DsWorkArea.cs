using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// A pane's work area: the main content, marked while a <see cref="DsDetail"/> panel stands beside it
/// (styles in `.ds-workarea`).
/// </summary>
public class DsWorkArea : ComponentBase
{
    /// <summary>Whether a detail panel is open beside the main content.</summary>
    [Parameter] public bool Detail { get; set; }

    /// <summary>The main content, the detail panel included.</summary>
    [Parameter] public RenderFragment? Main { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ds-workarea");
        __builder.AddAttribute(2, "data-detail", Detail ? "1" : null);
        __builder.AddContent(3, Main);
        __builder.CloseElement();
    }
}
