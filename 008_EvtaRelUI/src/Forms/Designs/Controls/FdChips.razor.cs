/*
 * Renders a labelled group of toggle buttons, one per option, and marks each one whose key is in
 * Selected with aria-pressed, data-on and a check icon. A click only reports that chip's key
 * through Toggle. The parent owns the selection and must pass an updated Selected back before a
 * chip changes state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using EvtaRel.UI.Components;

namespace EvtaRel.UI.Forms.Designs.Controls;

public class FdChips : ComponentBase
{
    [Parameter, EditorRequired] public string Label { get; set; } = "";
    [Parameter, EditorRequired] public IReadOnlyList<(string Key, string Label)> Options { get; set; }
        = Array.Empty<(string, string)>();
    [Parameter] public IReadOnlyCollection<string> Selected { get; set; } = Array.Empty<string>();
    [Parameter] public EventCallback<string> Toggle { get; set; }
    [Parameter] public string? Empty { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "ds-chips");
        builder.AddAttribute(2, "role", "group");
        // Label is never shown as text; it only names the group for assistive technology.
        builder.AddAttribute(3, "aria-label", Label);
        foreach (var (key, text) in Options)
        {
            var on = Selected.Contains(key);
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "ds-chip");
            builder.AddAttribute(7, "aria-pressed", on ? "true" : "false");
            builder.AddAttribute(8, "data-on", on ? "1" : "0");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Toggle.InvokeAsync(key)));
            if (on)
            {
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "fd-chip-tick");
                builder.AddAttribute(12, "aria-hidden", "true");
                builder.OpenComponent<DsStrokeIcon>(13);
                builder.AddComponentParameter(14, "Kind", "check");
                builder.AddComponentParameter(15, "Size", "12px");
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.AddContent(16, text);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The hint goes after the group, not inside it, and only when there are no options and
        // Empty holds text; otherwise an empty group renders alone.
        if (Options.Count == 0 && !string.IsNullOrEmpty(Empty))
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "fd-k");
            builder.AddContent(19, Empty);
            builder.CloseElement();
        }
    }
}
