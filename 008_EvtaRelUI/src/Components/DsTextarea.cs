using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// A labelled field around a caller's own textarea, with an optional hint under it (styles in `.field`).
/// </summary>
public class DsTextarea : ComponentBase
{
    [Parameter] public string? Label { get; set; }
    [Parameter] public string? Class { get; set; }
    /// <summary>The textarea itself, bound by the caller.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public RenderFragment? Hint { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "label");
        __builder.AddAttribute(1, "class", "field " + Class);
        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "field-label");
        __builder.AddContent(4, Label);
        __builder.CloseElement();
        __builder.AddContent(5, ChildContent);
        if (Hint is not null)
        {
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "field-help");
            __builder.AddContent(8, Hint);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
