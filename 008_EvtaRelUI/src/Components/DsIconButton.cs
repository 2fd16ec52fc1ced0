using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// A button that shows only a glyph; its label is what a screen reader says and the tooltip shows.
/// </summary>
public class DsIconButton : ComponentBase
{
    [Parameter] public string? Icon { get; set; }
    [Parameter] public string? Label { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "type", "button");
        __builder.AddAttribute(2, "class", "ds-icon-btn");
        __builder.AddAttribute(3, "aria-label", Label);
        __builder.AddAttribute(4, "title", Label);
        __builder.AddAttribute(5, "disabled", Disabled);
        __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, () => OnClick.InvokeAsync()));
        __builder.AddContent(7, Icon);
        __builder.CloseElement();
    }
}
