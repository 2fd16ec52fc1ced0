/*
 * Renders an outline button as one button element. Caller-supplied extra attributes go in first,
 * then the fixed class, size, type and accessibility attributes, then an optional stroke-icon
 * glyph span and a label span. Clicks are forwarded to OnClick.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

// Transparent fill, border in --line-primary, text in --content-primary;
// hover/active shift the surface to --surface-tertiary. Leading icon
// optional. Square geometry, mono uppercase, hex-clip. Focus = the brand
// halo. Markup/CSS: docs/Buttons/Outline & Text.html,
// sidebar/app.css .ds-btn-outline.
public class DsButtonOutlinePrimary : ComponentBase
{
    [Parameter] public string Label { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object> Attributes { get; set; }
    [Parameter] public string Size { get; set; } = "default";
    [Parameter] public string Title { get; set; }
    [Parameter] public string AriaLabel { get; set; }
    [Parameter] public string Hotkey { get; set; }
    [Parameter] public string Icon { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        // Unmatched attributes are added before the explicit ones, so a caller value for class,
        // type, title or onclick is replaced by the one set below.
        __builder.AddMultipleAttributes(1, Attributes);
        __builder.AddAttribute(2, "class", "ds-btn-outline");
        __builder.AddAttribute(3, "data-size", Size);
        // Fixed to "button" so that placing it inside a form never submits the form.
        __builder.AddAttribute(4, "type", "button");
        __builder.AddAttribute(5, "title", Title);
        // A null AriaLabel, Title or Hotkey leaves that attribute off the element rather than
        // rendering it empty.
        __builder.AddAttribute(6, "aria-label", AriaLabel);
        __builder.AddAttribute(7, "data-key", Hotkey);
        __builder.AddAttribute(8, "disabled", Disabled);
        __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // Only null is checked, so an empty Icon still renders the glyph span and passes "" to
        // DsStrokeIcon at size 14.
        if (Icon != null)
        {
            __builder.OpenElement(10, "span");
            __builder.AddAttribute(11, "class", "ds-btn-outline-glyph");
            __builder.OpenComponent<DsStrokeIcon>(12);
            __builder.AddComponentParameter(13, "Kind", Icon);
            __builder.AddComponentParameter(14, "Size", "14");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        // The label span is always rendered, even when Label is null.
        __builder.OpenElement(15, "span");
        __builder.AddContent(16, Label);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
