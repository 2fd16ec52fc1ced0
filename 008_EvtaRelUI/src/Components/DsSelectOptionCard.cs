using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Components;

/// <summary>
/// DsSelectOptionCard — single choice between N peers, each a hairline
/// open card carrying its own consequence (not a dropdown; not a segmented control).
/// Mark, when supplied, renders as a reference glyph/number and is the only
/// accent-reserved element — selection uses weight/edge/check, never a fill.
/// Part of a role=radiogroup; the caller owns Selected.
/// </summary>
public class DsSelectOptionCard : ComponentBase
{
    [Parameter] public string? Title { get; set; }
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public string? Mark { get; set; }
    [Parameter] public bool Selected { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button"); // ds-optioncard
        __builder.AddAttribute(1, "class", "ds-optioncard");
        __builder.AddAttribute(2, "type", "button");
        __builder.AddAttribute(3, "role", "radio");
        // bool.ToString gives "True"/"False"; ARIA expects lowercase "true"/"false".
        __builder.AddAttribute(4, "aria-checked", Selected.ToString().ToLowerInvariant());
        // A false boolean attribute is omitted by Blazor, so the disabled attribute appears only
        // when Disabled is true.
        __builder.AddAttribute(5, "disabled", Disabled);
        // Clicking never toggles Selected itself; the caller must update it, typically deselecting
        // the other cards in the group.
        __builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnClick));

        // Empty and null Mark both skip the glyph, so no hollow accent span is left in the layout.
        if (!string.IsNullOrEmpty(Mark))
        {
            __builder.OpenElement(7, "span"); // ds-optioncard-mark
            __builder.AddAttribute(8, "class", "ds-optioncard-mark");
            __builder.AddAttribute(9, "aria-hidden", "true");
            __builder.AddContent(10, Mark);
            __builder.CloseElement();
        }

        __builder.OpenElement(11, "span"); // ds-optioncard-body
        __builder.AddAttribute(12, "class", "ds-optioncard-body");
        __builder.OpenElement(13, "span"); // ds-optioncard-title
        __builder.AddAttribute(14, "class", "ds-optioncard-title");
        __builder.AddContent(15, Title);
        __builder.CloseElement();
        if (!string.IsNullOrEmpty(Subtitle))
        {
            __builder.OpenElement(16, "span"); // ds-optioncard-sub
            __builder.AddAttribute(17, "class", "ds-optioncard-sub");
            __builder.AddContent(18, Subtitle);
            __builder.CloseElement();
        }
        __builder.CloseElement(); // body

        __builder.AddMarkupContent(19, "\r\n    ");
        __builder.OpenElement(20, "span"); // ds-optioncard-tick
        __builder.AddAttribute(21, "class", "ds-optioncard-tick");
        __builder.AddAttribute(22, "aria-hidden", "true");
        // The tick span is always rendered, empty when unselected, so the card keeps the same
        // structure and width either way.
        __builder.AddContent(23, Selected ? "✓" : "");
        __builder.CloseElement();

        __builder.CloseElement(); // button
    }
}
