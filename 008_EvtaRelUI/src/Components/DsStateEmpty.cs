using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// DsStateEmpty — quiet one-line empty-state notice (e.g. "No sessions
/// here yet"). Default cascade inside `.ds-stateBlock`; NOT the card-borderless
/// variant (that's `.ds-empty-state`, H).
/// </summary>
public class DsStateEmpty : ComponentBase
{
    [Parameter, EditorRequired] public string? Text { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "p"); // ds-empty
        __builder.AddAttribute(1, "class", "ds-empty");
        // role=status makes the text a polite live region, so a notice that appears after loading
        // is announced without taking focus.
        __builder.AddAttribute(2, "role", "status");
        __builder.AddContent(3, Text);
        __builder.CloseElement();
    }
}
