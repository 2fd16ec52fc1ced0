/*
 * Shows whether an edit was kept on this computer. SavePill.Line decides whether anything renders
 * at all, and the phase chooses between a Kept message and a Not kept message carrying the reason
 * from Why. In a non-Kept phase with CopyText present, a button copies that text to the browser
 * clipboard through JS interop and reads Copied for 1.5 seconds. One CancellationTokenSource is
 * shared between presses and disposal, so only the latest press resets the label.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Services.SaveStatus;

namespace EvtaRel.UI.Components;

public class DsSavePill : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Parameter] public SaveStatusPhase Phase { get; set; }
    [Parameter] public string? Why { get; set; }
    [Parameter] public string? CopyText { get; set; }

    private bool _copied;
    private CancellationTokenSource? _reset;

    private async Task CopyAsync()
    {
        // Nothing to copy, so there is no JS call and no label change.
        if (string.IsNullOrEmpty(CopyText)) return;
        // A failed or cancelled clipboard write returns before the label changes, so Copied
        // appears only after a successful write.
        try
        {
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", CopyText);
        }
        catch (JSException)
        {
            return;
        }
        catch (TaskCanceledException)
        {
            return;
        }

        // A second press within 1500 ms cancels the earlier delay, so its reset cannot flip the
        // label back early; the new source restarts the full interval.
        _reset?.Cancel();
        _reset?.Dispose();
        var cts = _reset = new CancellationTokenSource();
        _copied = true;
        StateHasChanged();
        try
        {
            await Task.Delay(1500, cts.Token);
        }
        catch (OperationCanceledException)
        {
            return; // Disposed or a newer press superseded this one - either way, no stale render.
        }
        _copied = false;
        StateHasChanged();
    }

    /// <summary>
    /// Cancelling here makes any pending delay in CopyAsync throw, so its final StateHasChanged
    /// never runs on a disposed component.
    /// </summary>
    public void Dispose()
    {
        _reset?.Cancel();
        _reset?.Dispose();
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        var line = SavePill.Line(Phase, Why);
        // A null line from SavePill.Line means this phase shows no pill at all.
        if (line == null) return;
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "kp");
        // Every phase other than Kept is styled as notkept.
        __builder.AddAttribute(2, "data-phase", Phase == SaveStatusPhase.Kept ? "kept" : "notkept");
        __builder.AddAttribute(3, "role", "status");
        __builder.AddAttribute(4, "title", line);
        __builder.OpenElement(5, "span");
        __builder.AddAttribute(6, "class", "kp-say");
        if (Phase == SaveStatusPhase.Kept)
        {
            __builder.OpenElement(7, "b");
            __builder.AddContent(8, "Kept on this computer.");
            __builder.CloseElement();
            __builder.AddContent(9, " It will be sent when Raldalio answers.");
        }
        else
        {
            __builder.OpenElement(10, "b");
            __builder.AddContent(11, "Not kept on this computer:");
            __builder.CloseElement();
            // A null Why falls back to a default reason before being passed through
            // SavePill.NotKeptRest.
            __builder.AddContent(12, " " + SavePill.NotKeptRest(Why ?? "it could not be written"));
        }
        __builder.CloseElement();
        // The copy button needs both the NotKept phase and non-empty CopyText; the label reflects
        // _copied on each render.
        if (Phase == SaveStatusPhase.NotKept && !string.IsNullOrEmpty(CopyText))
        {
            __builder.OpenElement(13, "button");
            __builder.AddAttribute(14, "type", "button");
            __builder.AddAttribute(15, "class", "kp-copy");
            __builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
            __builder.AddContent(17, _copied ? "Copied" : "Copy text");
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
