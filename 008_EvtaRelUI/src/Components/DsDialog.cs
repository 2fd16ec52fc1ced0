using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Shell;

namespace EvtaRel.UI.Components;

/// <summary>
/// ds-dialog - a CENTRED modal for SHORT, bounded questions.
///
/// Anything past a few fields is a DRAWER (DsDrawer).
///
/// Set Large when the fields genuinely need the width.
/// </summary>
public class DsDialog : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The dialog renders nothing while false; flipping it to false is also what triggers focus
    /// restore and release of the key hold in OnAfterRenderAsync.
    /// </summary>
    [Parameter] public bool Open { get; set; }
    /// <summary>
    /// Invoked by the scrim, the X button and Esc; the dialog never closes itself, so the host must
    /// set Open to false here.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public string Title { get; set; } = "";
    [Parameter] public string? Sub { get; set; }
    [Parameter] public bool Wide { get; set; }
    [Parameter] public bool Large { get; set; }

    /// <summary>Narrower min/max around the content - a textarea or config form.</summary>
    [Parameter] public bool Fit { get; set; }
    [Parameter] public string? Class { get; set; }
    [Parameter] public string? DescribedBy { get; set; }

    /// <summary>A YES/NO prompt: role=alertdialog (SR announcement) + data-size=alert styling.</summary>
    [Parameter] public bool Alert { get; set; }

    /// <summary>
    /// Element id to receive focus on open - for prompts where the SAFE action
    /// (Cancel/No) must be focused, since focusing the panel's first focusable
    /// on a destructive "delete permanently?" hands Enter to the destructive
    /// button (the WCAG 2.4.3 / WAI alertdialog guidance). Falls back to the panel.
    /// </summary>
    [Parameter] public string? FocusId { get; set; }

    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public RenderFragment? Footer { get; set; }

    /// <summary>
    /// Unique per instance so aria-labelledby points at this dialog's own heading even when several
    /// dialogs are on the page; a random 8-hex-character slice of a GUID.
    /// </summary>
    private readonly string _titleId = "ds-dialog-" + Guid.NewGuid().ToString("N").Substring(0, 8);

    private ElementReference _panel;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    private IJSObjectReference? _module;
    private IJSObjectReference? _hold;
    private DotNetObjectReference<DsDialog>? _self;

    // Focus management rides SurfaceOpener: it captures the trigger on open and
    // puts focus back on it when the dialog closes (the WAI modal-dialog pattern).
    private SurfaceOpener? _opener;

    /// <summary>
    /// Tracks whether the open work has been done, so focus and the key hold run once per open
    /// rather than on every render.
    /// </summary>
    private bool _shown;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (Open)
        {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ds-dialog-scrim");
        __builder.AddAttribute(2, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseAsync));
        __builder.CloseElement();
        __builder.AddMarkupContent(3, "\r\n    ");
        __builder.OpenElement(4, "div");
        // An empty Class is treated like null, so the attribute never gets a trailing space.
        __builder.AddAttribute(5, "class", Class is { Length: > 0 } extraClass ? "ds-dialog " + extraClass : "ds-dialog");
        __builder.AddAttribute(6, "role", Alert ? "alertdialog" : "dialog");
        __builder.AddAttribute(7, "aria-modal", "true");
        __builder.AddAttribute(8, "aria-labelledby", _titleId);
        __builder.AddAttribute(9, "aria-describedby", DescribedBy);
        __builder.AddAttribute(10, "tabindex", "-1");
        // Alert wins over Large, which wins over Wide; null omits the attribute and leaves the
        // default size.
        __builder.AddAttribute(11, "data-size", Alert ? "alert" : Large ? "large" : Wide ? "wide" : null);
        // Fit only applies to the default and Wide sizes; Large and Alert ignore it.
        __builder.AddAttribute(12, "data-fit", Fit && !Large && !Alert ? "1" : null);
        __builder.AddElementReferenceCapture(13, __value => _panel = __value);
        __builder.OpenElement(14, "div");
        __builder.AddAttribute(15, "class", "ds-dialog-head");
        __builder.OpenElement(16, "span");
        __builder.AddAttribute(17, "class", "ds-dialog-t");
        __builder.OpenElement(18, "h2");
        __builder.AddAttribute(19, "class", "ds-dialog-title");
        __builder.AddAttribute(20, "id", _titleId);
        __builder.AddContent(21, Title);
        __builder.CloseElement();
        if (!string.IsNullOrEmpty(Sub))
        {
            __builder.OpenElement(22, "span");
            __builder.AddAttribute(23, "class", "ds-dialog-sub");
            __builder.AddContent(24, Sub);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(25, "\r\n            ");
        __builder.OpenElement(26, "button");
        __builder.AddAttribute(27, "type", "button");
        __builder.AddAttribute(28, "class", "ds-dialog-x");
        __builder.AddAttribute(29, "aria-label", "Close");
        __builder.AddAttribute(30, "title", "Close (Esc)");
        __builder.AddAttribute(31, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, CloseAsync));
        __builder.AddMarkupContent(32, "✕");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(33, "\r\n        ");
        __builder.OpenElement(34, "div");
        __builder.AddAttribute(35, "class", "ds-dialog-body");
        __builder.AddContent(36, ChildContent);
        __builder.CloseElement();
        if (Footer != null)
        {
            __builder.OpenElement(37, "div");
            __builder.AddAttribute(38, "class", "ds-dialog-foot");
            __builder.AddContent(39, Footer);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        }
    }

    private Task CloseAsync() => OnClose.InvokeAsync();

    /// <summary>
    /// Called from script on Esc, off the renderer's sync context, so it is marshalled back through
    /// InvokeAsync.
    /// </summary>
    [JSInvokable] public Task CloseFromKey() => InvokeAsync(CloseAsync);

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (Open && !_shown)
        {
            _shown = true;
            // The trigger is captured before focus moves into the dialog; doing it after would
            // record the dialog itself as the element to return to.
            await (_opener ??= new SurfaceOpener(Js)).OpenedAsync();
            try
            {
                _module ??= await Js.InvokeAsync<IJSObjectReference>(
                    "import", "./_content/EvtaRel.UI/shell.js");
                // A caller that needs the SAFE control focused (a YES/NO
                // "Delete permanently?", where Enter on the focused destructive
                // button DELETES) names it via FocusId; otherwise the panel is
                // focused.
                if (FocusId is { } focusId)
                    await _module.InvokeVoidAsync("focusById", focusId);
                else
                    await _panel.FocusAsync(preventScroll: true);
                // Esc closes via the .NET callback above.
                _self ??= DotNetObjectReference.Create(this);
                // The hold handle is kept so it can be disposed on close; the .NET reference is
                // created once and reused across opens.
                _hold = await _module.InvokeAsync<IJSObjectReference>("holdSurface", _panel, _self);
            }
            catch (JSException) { }
            catch (JSDisconnectedException) { }
            catch (InvalidOperationException) { }
        }
        else if (!Open && _shown)
        {
            // Cleared before the awaits so a render arriving mid-close does not run the close path
            // twice.
            _shown = false;
            await ReleaseAsync();
            if (_opener is not null)
                await _opener.ClosedAsync(Array.Empty<string>());
        }
    }

    private async Task ReleaseAsync()
    {
        // The field is cleared before awaiting, so a concurrent close and dispose release the hold
        // only once.
        var hold = _hold;
        _hold = null;
        if (hold is null) return;
        try { await hold.InvokeVoidAsync("dispose"); await hold.DisposeAsync(); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    public async ValueTask DisposeAsync()
    {
        // The hold is released before the module is disposed, since the hold belongs to that
        // module.
        await ReleaseAsync();
        if (_opener is not null) await _opener.DisposeAsync();
        try { if (_module is not null) await _module.DisposeAsync(); }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException) { }
        // Disposed last, after the script side has let go of its callback.
        _self?.Dispose();
    }
}
