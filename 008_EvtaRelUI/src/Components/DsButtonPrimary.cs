/*
 * Renders the primary action button, whose output depends on Busy. While busy, the button is
 * disabled, marked aria-busy, drops its glyph and shows a spinner after the label. Size, FullWidth
 * and Busy are exposed as data- attributes for the stylesheet, and Type lets the button act as a
 * form submit.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

// The primary action button: a half-open L bracket (physical corners), solid
// --surface-inverted fill, mono uppercase label with optional glyph/spinner.
// hover = fill + --surface-invert-hover + the brand halo ring; the bracket's
// extensions reach out when Size="large" (data-size).
// Markup/CSS: docs/Buttons/Primary.html, sidebar/app.css .ds-btn-primary.
public class DsButtonPrimary : ComponentBase
{
    [Parameter] public string Label { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object> Attributes { get; set; }
    [Parameter] public string Size { get; set; } = "default";
    [Parameter] public string Type { get; set; } = "button";
    [Parameter] public string Title { get; set; }
    [Parameter] public string Hotkey { get; set; }
    [Parameter] public string Glyph { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool FullWidth { get; set; }
    [Parameter] public bool Busy { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "button");
        __builder.AddMultipleAttributes(1, Attributes);
        __builder.AddAttribute(2, "class", "ds-btn-primary");
        __builder.AddAttribute(3, "data-size", Size);
        // bool.ToString gives "True" or "False", which is lowercased here so the data attributes
        // read "true" or "false".
        __builder.AddAttribute(4, "data-full", FullWidth.ToString().ToLowerInvariant());
        __builder.AddAttribute(5, "data-busy", Busy.ToString().ToLowerInvariant());
        // Defaults to "button"; passing "submit" lets the button submit an enclosing form.
        __builder.AddAttribute(6, "type", Type);
        __builder.AddAttribute(7, "title", Title);
        __builder.AddAttribute(8, "data-key", Hotkey);
        // Busy disables the button as well, so a click can't start OnClick again while busy; for
        // example, Disabled=false with Busy=true still renders disabled.
        __builder.AddAttribute(9, "disabled", Disabled || Busy);
        // A null value removes the attribute, so aria-busy appears only while busy.
        __builder.AddAttribute(10, "aria-busy", Busy ? "true" : null);
        __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // The glyph is suppressed while busy so the spinner takes its place rather than both
        // showing; an empty Glyph renders nothing.
        if (!string.IsNullOrEmpty(Glyph) && !Busy)
        {
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "ds-btn-primary-glyph");
            __builder.AddAttribute(14, "aria-hidden", "true");
            __builder.AddContent(15, Glyph);
            __builder.CloseElement();
        }
        __builder.OpenElement(16, "span");
        __builder.AddContent(17, Label);
        __builder.CloseElement();
        // The spinner comes after the label span, and aria-hidden keeps it out of what assistive
        // tools read.
        if (Busy)
        {
            __builder.AddMarkupContent(18, "<span class=\"ds-btn-primary-spin\" aria-hidden=\"true\"></span>");
        }
        __builder.CloseElement();
    }
}
