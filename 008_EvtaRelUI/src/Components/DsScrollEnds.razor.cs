/*
 * Renders a labelled group of two buttons for going to the top or the bottom of the page. After
 * the first render it imports a JS module and starts a watcher on the captured rail element,
 * keeping the returned handle so that disposal can stop it and release both references. With
 * Static set, or when the JS side cannot be reached, no watcher runs and the rail keeps its
 * rendered state.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

public class DsScrollEnds : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Parameter] public string Label { get; set; } = "Go to the top or the bottom";

    /// <summary>
    /// The page at rest, every button lit. Dormant, not hidden: the buttons stay interactive,
    /// and no scroll watcher is started.
    /// </summary>
    [Parameter] public bool Static { get; set; }

    private ElementReference _rail;
    private IJSObjectReference? _module;
    private IJSObjectReference? _watch;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dse-anchor");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "dse");
        builder.AddAttribute(4, "role", "group");
        builder.AddAttribute(5, "aria-label", Label);
        // Static marks the rail as mid; otherwise null leaves data-at out of the markup.
        builder.AddAttribute(6, "data-at", Static ? "mid" : null);
        // The captured rail is what the JS watcher receives after the first render.
        builder.AddElementReferenceCapture(7, r => _rail = r);

        builder.OpenElement(8, "button");
        builder.AddAttribute(9, "type", "button");
        builder.AddAttribute(10, "class", "dse-b");
        // data-end is the only thing that tells the two buttons apart; neither has a click handler
        // in this class.
        builder.AddAttribute(11, "data-end", "top");
        builder.AddAttribute(12, "title", "Go to the top");
        builder.AddAttribute(13, "aria-label", "Go to the top");
        builder.OpenComponent<DsStrokeIcon>(14);
        builder.AddComponentParameter(15, nameof(DsStrokeIcon.Kind), "chev-up");
        builder.AddComponentParameter(16, nameof(DsStrokeIcon.Size), "14px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n    ");

        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "type", "button");
        builder.AddAttribute(20, "class", "dse-b");
        builder.AddAttribute(21, "data-end", "bottom");
        builder.AddAttribute(22, "title", "Go to the bottom");
        builder.AddAttribute(23, "aria-label", "Go to the bottom");
        builder.OpenComponent<DsStrokeIcon>(24);
        builder.AddComponentParameter(25, nameof(DsStrokeIcon.Kind), "chev-down");
        builder.AddComponentParameter(26, nameof(DsStrokeIcon.Size), "14px");
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The watcher is started once, on the first render only, and Static skips the JS work
        // entirely.
        if (!firstRender || Static) return;
        try
        {
            _module = await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/scroll-ends.js");
            // The returned object reference is the watcher handle, needed later to call its
            // dispose.
            _watch = await _module.InvokeAsync<IJSObjectReference>("watch", _rail);
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException
            or TaskCanceledException or JSDisconnectedException)
        {
            // Headless pre-render, or the circuit dropped before the observer came up. The anchor
            // stays at its every-end-lit fallback - still usable buttons, never a crashed layout.
        }
    }

    /// <summary>
    /// The watcher's own dispose runs before its reference is released, then the module is
    /// released; a reference that was never created, as with Static or a failed start, is skipped.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            if (_watch is not null)
            {
                await _watch.InvokeVoidAsync("dispose");
                await _watch.DisposeAsync();
            }
            if (_module is not null) await _module.DisposeAsync();
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException
            or TaskCanceledException or JSDisconnectedException)
        {
        }
    }
}
