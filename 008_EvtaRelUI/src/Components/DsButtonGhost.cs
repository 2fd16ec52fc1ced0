using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

// The quiet button: text only, no fill or border at rest, for a secondary act inside a row
// (a grid cell's "Download again"). Small sets the compact size of a dense row.
public class DsButtonGhost : ComponentBase
{
    [Parameter] public string Label { get; set; }
    [Parameter] public bool Small { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "ds-btn-ghost");
        __builder.AddAttribute(2, "data-size", Small ? "small" : null);
        __builder.AddAttribute(3, "type", "button");
        __builder.AddAttribute(4, "disabled", Disabled);
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        __builder.AddContent(6, Label);
        __builder.CloseElement();
    }
}
