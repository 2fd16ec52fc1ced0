using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>A confirm strip in two shapes: a modal that sits on a scrim and blocks the page, and a
/// <see cref="Floats">floating</see> panel without a scrim that lets the rest of the page carry on
/// and can be dragged by its head. Focus goes to the cancel button on opening; Esc cancels.</summary>
public class DsConfirm : ComponentBase, IAsyncDisposable
{
    /// <summary>The hint on the head of a floating panel — the only thing that says it can be moved.</summary>
    public const string FloatHint = "Drag to move. Double-click to put it back.";

    private ElementReference _cancelRef;
    private ElementReference _sheetRef;
    private bool _focused;
    private SurfaceOpener _opener;
    private IJSObjectReference _floatModule;
    private IJSObjectReference _moving;
    [Inject] private IJSRuntime Js { get; set; }
    [Parameter] public bool Open { get; set; }
    [Parameter] public string Title { get; set; } = "Are you sure?";
    [Parameter] public string Body { get; set; } = string.Empty;
    /// <summary>"Continue" is neutral — it only asks. "Delete" is the stress.</summary>
    [Parameter] public string ConfirmLabel { get; set; } = "Continue";
    [Parameter] public string CancelLabel { get; set; } = "Cancel";
    [Parameter] public bool ConfirmDisabled { get; set; }
    [Parameter] public bool Danger { get; set; }
    [Parameter] public EventCallback OnConfirm { get; set; }
    [Parameter] public EventCallback OnCancel { get; set; }
    /// <summary>A third way out, shown only when it has a name.</summary>
    [Parameter] public string AltLabel { get; set; }
    /// <summary>Gives the alt button the error tone.</summary>
    [Parameter] public bool AltDanger { get; set; }
    [Parameter] public EventCallback OnAlt { get; set; }
    /// <summary>Content that rides along inside the sheet, between the body and the buttons.</summary>
    [Parameter] public RenderFragment ChildContent { get; set; }
    /// <summary>The second shape of the panel: no scrim, the page stays usable, and the panel can be
    /// dragged by its head.</summary>
    [Parameter] public bool Floats { get; set; }

    /// <summary>
    /// Opening and closing are detected by comparing Open against _focused, so the focus and grip
    /// setup runs once per opening rather than on every render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (Open && !_focused)
        {
            _focused = true;
            await (_opener ??= new SurfaceOpener(Js)).OpenedAsync();
            // The cancel button takes focus so a stray Enter does not confirm. A failure to focus
            // is dropped so the dialog still opens.
            try { await _cancelRef.FocusAsync(); } catch { }
            if (Floats)
            {
                // The heading is the grip.
                try
                {
                    // The script module is imported once and reused across openings; only the drag
                    // handle is made fresh each time.
                    _floatModule ??= await Js.InvokeAsync<IJSObjectReference>(
                        "import", "./_content/EvtaRel.UI/float-panel.js");
                    // Any earlier handle is let go first so two drag handlers never hold the same
                    // sheet.
                    await LetGoAsync();
                    _moving = await _floatModule.InvokeAsync<IJSObjectReference>(
                        "movable", _sheetRef, ".ds-confirm-title", null);
                }
                catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException) { }
            }
        }
        else if (!Open && _focused)
        {
            _focused = false;
            await LetGoAsync();
            // The opener is told of the close only if it was ever created, which happens on the
            // first opening.
            if (_opener != null) await _opener.ClosedAsync();
        }
    }

    private Task Cancel() => OnCancel.InvokeAsync();
    private Task Confirm()
    {
        // The confirm button stays focusable and is only marked aria-disabled, so the block on
        // confirming lives here rather than in the markup.
        if (ConfirmDisabled) return Task.CompletedTask;
        return OnConfirm.InvokeAsync();
    }

    private Task Alt() => OnAlt.InvokeAsync();

    private Task OnKeyDown(KeyboardEventArgs e) => e.Key == "Escape" ? Cancel() : Task.CompletedTask;

    /// <summary>
    /// The field is cleared before the awaits so a second call arriving while the first is still
    /// disposing finds nothing to let go.
    /// </summary>
    private async Task LetGoAsync()
    {
        if (_moving == null) return;
        var held = _moving;
        _moving = null;
        try { await held.InvokeVoidAsync("dispose"); await held.DisposeAsync(); }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException or JSDisconnectedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        await LetGoAsync();
        // Only the errors of a lost connection are swallowed here; other failures surface.
        if (_floatModule != null) try { await _floatModule.DisposeAsync(); } catch (Exception ex) when (ex is JSDisconnectedException or TaskCanceledException) { }
        if (_opener != null) await _opener.DisposeAsync();
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder b)
    {
        if (!Open) return;
        // A float has no scrim: the page under it stays live and the click outside is not asked for.
        if (!Floats) { b.OpenElement(0, "div"); b.AddAttribute(1, "class", "ds-confirm-scrim"); b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel)); b.CloseElement(); }
        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "ds-confirm");
        b.AddAttribute(5, "role", "alertdialog");
        b.AddAttribute(6, "aria-modal", Floats ? "false" : "true");
        // The title id is fixed, so two open dialogs on one page would share it.
        b.AddAttribute(7, "aria-labelledby", "ds-confirm-title");
        b.AddAttribute(8, "data-floats", Floats ? "1" : null);
        b.AddAttribute(9, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnKeyDown));
        b.AddAttribute(10, "tabindex", "-1");
        b.AddElementReferenceCapture(11, r => _sheetRef = r);
        b.OpenElement(12, "h2");
        b.AddAttribute(13, "class", "ds-confirm-title");
        b.AddAttribute(14, "id", "ds-confirm-title");
        b.AddAttribute(15, "title", Floats ? FloatHint : null);
        b.AddContent(16, Title);
        b.CloseElement();
        b.AddMarkupContent(17, "\r\n        ");
        b.OpenElement(18, "p");
        b.AddAttribute(19, "class", "ds-confirm-body");
        b.AddContent(20, Body);
        b.CloseElement();
        b.AddMarkupContent(21, "\r\n        ");
        b.AddContent(22, ChildContent);
        b.AddMarkupContent(23, "\r\n        ");
        b.OpenElement(24, "div");
        b.AddAttribute(25, "class", "ds-confirm-actions");
        // Null hides the alt button. An empty string still shows a button with no text.
        if (AltLabel != null)
        {
            b.OpenElement(26, "button");
            b.AddAttribute(27, "type", "button");
            b.AddAttribute(28, "class", "pctl ds-confirm-alt");
            b.AddAttribute(29, "data-tone", AltDanger ? "error" : null);
            b.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Alt));
            b.AddContent(31, AltLabel);
            b.CloseElement();
        }
        b.OpenElement(32, "button");
        b.AddAttribute(33, "type", "button");
        b.AddAttribute(34, "class", "pctl");
        b.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Cancel));
        b.AddElementReferenceCapture(36, r => _cancelRef = r);
        b.AddContent(37, CancelLabel);
        b.CloseElement();
        b.AddMarkupContent(38, "\r\n            ");
        b.OpenElement(39, "button");
        b.AddAttribute(40, "type", "button");
        b.AddAttribute(41, "class", "pctl ds-confirm-go");
        b.AddAttribute(42, "data-tone", Danger ? "error" : null);
        b.AddAttribute(43, "aria-disabled", ConfirmDisabled ? "true" : null);
        b.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirm));
        b.AddContent(45, ConfirmLabel);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }
}
