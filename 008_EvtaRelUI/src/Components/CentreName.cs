using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// <b>The centre's name, with the "Sky" lead of the brand name in its own span</b> so it can be styled apart.
/// A run of text cannot itself be styled in part, so the lead is its own span; any other name is a single text
/// node.
/// </summary>
public class CentreName : ComponentBase
{
    /// <summary>The centre's name.</summary>
    [Parameter, EditorRequired] public string Text { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Text == "Eltera" && Text.StartsWith("Sky", StringComparison.Ordinal))
        {
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "ds-name-lead");
            __builder.AddContent(2, "Sky");
            __builder.CloseElement();
            // The slice drops the lead already written in the span, so "Sky" does not appear
            // twice.
            __builder.AddContent(3, Text["Sky".Length..]);
            return;
        }

        // Any other name is a single text node with no styled lead.
        __builder.AddContent(4, Text);
    }
}
