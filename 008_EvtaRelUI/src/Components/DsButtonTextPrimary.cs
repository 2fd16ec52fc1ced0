using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

// No border or fill at rest; text in --content-primary.
// State transitions: hover → --content-hover; active → --content-active;
// focus → brand focus ring; disabled → --content-disabled.
// Square geometry on all state changes.
// Markup/CSS: docs/Buttons/Outline & Text.html,
// sidebar/app.css .ds-btn-text.
public class DsButtonTextPrimary : ComponentBase
{
    [Parameter] public string Label { get; set; }
    [Parameter] public string Glyph { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string AriaLabel { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // No attribute splatting here, so callers can't add classes or other attributes.
        __builder.OpenElement(0, "button");
        __builder.AddAttribute(1, "class", "ds-btn-text");
        __builder.AddAttribute(2, "type", "button");
        // False omits the attribute entirely.
        __builder.AddAttribute(3, "disabled", Disabled);
        // Null omits the attribute, so the Label text names the button.
        __builder.AddAttribute(4, "aria-label", AriaLabel);
        __builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // Null and empty Glyph both skip the span.
        if (!string.IsNullOrEmpty(Glyph))
        {
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "ds-btn-text-glyph");
            // The glyph is decorative text and is hidden so it isn't read with the label.
            __builder.AddAttribute(8, "aria-hidden", "true");
            __builder.AddContent(9, Glyph);
            __builder.CloseElement();
        }
        __builder.OpenElement(10, "span");
        __builder.AddContent(11, Label);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
