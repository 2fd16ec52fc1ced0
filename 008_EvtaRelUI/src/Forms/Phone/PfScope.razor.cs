/*
 * Wraps child content in a single div with class pf, adding data-frame="1" only when Frame is set.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Phone;

public class PfScope : ComponentBase
{
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>Marks the scope with <c>data-frame</c> for the framed look.</summary>
    [Parameter] public bool Frame { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf");
        // Null drops the attribute, so selectors on data-frame match framed scopes only.
        builder.AddAttribute(2, "data-frame", Frame ? "1" : null);
        builder.AddAttribute(3, "b-oto3fiqzrh");
        builder.AddContent(4, ChildContent);
        builder.CloseElement();
    }
}
