using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

// The standalone connection/window control: mono, uppercase, quartz
// hairline, no fill at rest. Three sizes. With a Label it is a labeled pill
// (the home-tile + header connection control); without, a square icon button
// whose Title doubles as its aria-label (close, back). Optional Hotkey shows
// a bottom-left keycap affordance. Hex edges; focus = the brand halo.
// Markup/CSS: docs/Buttons/Controls.html, sidebar/app.css .ds-btn-control.
public class DsButtonControl : ComponentBase
{
    [Parameter] public string Label { get; set; }
    [Parameter(CaptureUnmatchedValues = true)]
    public Dictionary<string, object> Attributes { get; set; }
    [Parameter] public string Size { get; set; }
    [Parameter] public string Icon { get; set; }
    [Parameter] public string Title { get; set; }
    [Parameter] public string Hotkey { get; set; }
    [Parameter] public bool Disabled { get; set; }
    // While an action it started runs: disabled, and said so to assistive tools.
    [Parameter] public bool Busy { get; set; }
    [Parameter] public EventCallback OnClick { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // A null or empty Label switches to the square icon-only form.
        var square = string.IsNullOrEmpty(Label);

        __builder.OpenElement(0, "button");
        // Splatted first so the explicit attributes below win on a name clash. A caller's class or
        // type here is overridden.
        __builder.AddMultipleAttributes(1, Attributes);
        __builder.AddAttribute(2, "class", "ds-btn-control");
        __builder.AddAttribute(3, "data-size", Size);
        __builder.AddAttribute(4, "data-square", square ? "true" : "false");
        __builder.AddAttribute(5, "type", "button");
        // False omits the attribute entirely rather than rendering disabled="false".
        __builder.AddAttribute(6, "disabled", Disabled || Busy);
        __builder.AddAttribute(18, "aria-busy", Busy ? "true" : null);
        __builder.AddAttribute(7, "title", Title);
        __builder.AddAttribute(8, "data-key", Hotkey);
        // Square buttons have no visible text, so Title supplies the accessible name. Null drops
        // the attribute on labeled pills, whose span text names them.
        __builder.AddAttribute(9, "aria-label", square ? Title : null);
        // Wraps the parameterless callback so it is invoked through this component; an unset
        // OnClick does nothing.
        __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClick));
        // Only null skips the glyph; an empty Icon still renders an icon span.
        if (Icon != null)
        {
            __builder.OpenElement(11, "span");
            __builder.AddAttribute(12, "class", "ds-btn-control-glyph");
            __builder.OpenComponent<DsStrokeIcon>(13);
            __builder.AddComponentParameter(14, "Kind", Icon);
            __builder.AddComponentParameter(15, "Size", "14");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        if (!square)
        {
            __builder.OpenElement(16, "span");
            __builder.AddContent(17, Label);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
