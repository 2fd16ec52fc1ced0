using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// A region that takes files dropped on it: the files go to the file input inside it, as if
/// chosen there, so the input's own change handler reads them. While not enabled a drop does
/// nothing. Other attributes (data-drop-hint, data-drop-line, ...) land on the region.
/// </summary>
public sealed class DsFileDrop : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = default!;

    [Parameter] public string? Class { get; set; }

    [Parameter] public bool Enabled { get; set; } = true;

    // Files pasted while the focus is inside the region are taken as if dropped.
    [Parameter] public bool Paste { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }

    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? Attributes { get; set; }

    private ElementReference _zone;
    private IJSObjectReference? _module;
    private IJSObjectReference? _watch;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddMultipleAttributes(1, Attributes);
        builder.AddAttribute(2, "class", string.IsNullOrEmpty(Class) ? "ds-drop" : "ds-drop " + Class);
        builder.AddAttribute(3, "data-drop-on", Enabled ? "1" : null);
        builder.AddElementReferenceCapture(4, r => _zone = r);
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        try
        {
            _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/filedrop.js");
            _watch = await _module.InvokeAsync<IJSObjectReference>("watch", _zone, Paste);
        }
        catch (Exception e) when (e is JSException or JSDisconnectedException or InvalidOperationException or TaskCanceledException)
        {
        }
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_watch is not null) { await _watch.InvokeVoidAsync("dispose"); await _watch.DisposeAsync(); }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (Exception e) when (e is JSException or JSDisconnectedException or TaskCanceledException)
        {
        }
    }
}
