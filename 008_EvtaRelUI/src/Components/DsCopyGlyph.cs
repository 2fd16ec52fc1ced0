using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>A borderless copy button that writes <see cref="Value"/> to the clipboard
/// through navigator.clipboard and gives one quiet moment of acknowledgement — the
/// glyph becomes a tick for 1.2s, no toast. The click stops propagation so a copy
/// glyph sitting inside a clickable row copies and stays.</summary>
public class DsCopyGlyph : ComponentBase
{
    [Inject] private IJSRuntime Js { get; set; }

    [Parameter] [EditorRequired] public string Value { get; set; } = string.Empty;
    [Parameter] public string Title { get; set; } = "Copy";
    [Parameter] public string Size { get; set; } = "13px";

    private bool _done;

    private async Task CopyAsync()
    {
        // Nothing is written for an empty or blank value, and no tick is shown.
        if (string.IsNullOrWhiteSpace(Value)) return;
        // When the clipboard refuses, for example without permission or focus, no tick is shown,
        // so the tick only ever means the copy took.
        try { await Js.InvokeVoidAsync("navigator.clipboard.writeText", Value); } catch { return; }
        _done = true; StateHasChanged();
        await Task.Delay(1200);
        // No render follows this reset, so the tick stays until something else renders the
        // component.
        _done = false;
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "class", "ds-copy");
        b.AddAttribute(2, "type", "button");
        b.AddAttribute(3, "title", Title);
        b.AddAttribute(4, "aria-label", Title);
        b.AddAttribute(5, "data-done", _done ? "1" : null);
        b.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(b, 7, "onclick", true);
        if (_done)
        {
            b.AddMarkupContent(8, "<span class=\"ds-copy-tick\" aria-hidden=\"true\">✓</span>");
        }
        else
        {
            b.OpenComponent<DsStrokeIcon>(9);
            b.AddComponentParameter(10, "Kind", "copy");
            b.AddComponentParameter(11, "Size", Size);
            b.CloseComponent();
        }
        b.CloseElement();
    }
}
