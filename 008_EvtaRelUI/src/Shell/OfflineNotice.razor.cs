namespace EvtaRel.UI.Shell;

using EvtaRel.UI.Maintenance;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.OfflineSignIn;
using EvtaRel.UI.Session;
using Raldalio.Client.Offline;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

/// <summary>
/// The "cannot reach us" explanation, shown while the app wears the
/// offline look.
///
/// It opens once, when the notice is due
/// (<see cref="OfflineLook.NoticeDue"/>), and closes on its button, the
/// scrim, or Escape.
/// </summary>
public class OfflineNotice : ComponentBase, IAsyncDisposable
{
    [Inject] private OfflineLook Look { get; set; } = default!;
    [Inject] private OfflineSignInFlow Offline { get; set; } = default!;
    [Inject] private SessionLockMonitor Lock { get; set; } = default!;
    [Inject] private MaintenanceMonitor Monitor { get; set; } = default!;
    [Inject] private PlannedOutage Planned { get; set; } = default!;

    private bool _open;
    private OfflineNoticeText? _text;
    private ElementReference _panel;
    private ElementReference _button;
    private bool _focused;
    private SurfaceOpener? _opener;

    private IJSObjectReference? _module;
    private IJSObjectReference? _hold;
    private DotNetObjectReference<OfflineNotice>? _self;

    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// True while the notice should be up: open, and not covered by a
    /// more important surface.
    /// </summary>
    private bool Shown => _open && !Covered;

    // A session lock, an offline sign-in step, or a system lockout is more
    // important than the notice and covers it.
    private bool Covered
    {
        get
        {
            // A session lock or an offline sign-in prompt always covers the notice, whatever the
            // system notice says.
            if (Lock.IsCovered || Offline.Phase is OfflineSittingPhase.SignInOffer or OfflineSittingPhase.AwaitingRelay)
            {
                return true;
            }

            // A lockout the planned outage puts aside does not cover the
            // notice; every other lockout does.
            return Monitor.Notice is { Kind: SystemNoticeKind.Locked } && !Planned.StepsLockoutAside;
        }
    }

    /// <summary>
    /// The ids that describe the dialog: the lead and works lines, plus the
    /// 'when' line when there is one.
    /// </summary>
    private string Described => _text?.When is null
        ? "offline-notice-lead offline-notice-works"
        : "offline-notice-lead offline-notice-works offline-notice-when";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Renders nothing while covered, but _open stays true, so the notice returns when the
        // covering surface goes.
        if (!Shown || _text is null)
        {
            return;
        }

        var text = _text;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-confirm-scrim");
        builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.CloseElement();
        builder.AddMarkupContent(3, "\r\n    ");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ds-confirm");
        builder.AddAttribute(6, "role", "dialog");
        builder.AddAttribute(7, "aria-modal", "true");
        builder.AddAttribute(8, "aria-labelledby", "offline-notice-title");
        builder.AddAttribute(9, "aria-describedby", Described);
        builder.AddAttribute(10, "tabindex", "-1");
        builder.AddElementReferenceCapture(11, element => _panel = element);

        builder.OpenElement(12, "h2");
        builder.AddAttribute(13, "class", "ds-confirm-title");
        builder.AddAttribute(14, "id", "offline-notice-title");
        builder.AddContent(15, "Cannot reach Raldalio");
        builder.CloseElement();
        builder.AddMarkupContent(16, "\r\n        ");

        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "ds-confirm-body");
        builder.AddAttribute(19, "id", "offline-notice-lead");
        builder.AddContent(20, text.Lead);
        builder.CloseElement();
        builder.AddMarkupContent(21, "\r\n        ");

        builder.OpenElement(22, "p");
        builder.AddAttribute(23, "class", "ds-confirm-body");
        builder.AddAttribute(24, "id", "offline-notice-works");
        builder.AddContent(25, text.Works);
        builder.CloseElement();

        if (text.When is { } when)
        {
            builder.OpenElement(26, "p");
            builder.AddAttribute(27, "class", "ds-confirm-body");
            builder.AddAttribute(28, "id", "offline-notice-when");
            builder.AddContent(29, when);
            builder.CloseElement();
        }

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "ds-confirm-actions");
        builder.OpenElement(32, "button");
        builder.AddAttribute(33, "type", "button");
        builder.AddAttribute(34, "class", "pctl ds-confirm-go");
        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddElementReferenceCapture(36, element => _button = element);
        builder.AddContent(37, "I understand");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        Look.Changed += OnChanged;
        Lock.Changed += OnChanged;
        Offline.Changed += OnChanged;
        Planned.Changed += OnChanged;
        Monitor.NoticeChanged += OnNoticeChanged;

        // Runs once at start so a notice already due opens on the first render without waiting for
        // an event.
        Refresh();
    }

    private void OnChanged()
    {
        _ = InvokeAsync(() =>
        {
            // Snapshot of visibility and text so a change event only re-renders when one of them
            // actually changed.
            var before = (Shown, _text);
            Refresh();

            // Reference comparison on _text: Refresh builds a new text whenever open, so an open
            // notice re-renders on every event.
            if (Shown != before.Item1 || _text != before.Item2)
            {
                StateHasChanged();
            }
        });
    }

    private void OnNoticeChanged(SystemNotice notice)
    {
        OnChanged();
    }

    private void Refresh()
    {
        // Leaving the offline look closes the notice but keeps the last text.
        if (!Look.Wears)
        {
            // Online again: the notice closes.
            _open = false;
            return;
        }

        // Opens only if not already open, not covered, and due; TakeNotice is last so the one-time
        // notice is claimed only when it will really show.
        if (!_open && !Covered && Look.NoticeDue && Look.TakeNotice())
        {
            _open = true;
        }

        if (_open)
        {
            // Rebuilt on each refresh while open, so the wording follows Look.Moment().
            _text = OfflineNoticeWords.Computer(Look.Moment());
        }
    }

    private void Close()
    {
        // Only clears _open; the next render hides the dialog and OnAfterRenderAsync releases the
        // hold and restores focus.
        _open = false;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // _focused tracks whether the open steps ran, so they run once per showing and the close
        // steps once per hiding.
        if (Shown && !_focused)
        {
            _focused = true;
            // The opener is created lazily and reused, so the same instance handles the later
            // ClosedAsync.
            await (_opener ??= new SurfaceOpener(Js)).OpenedAsync();

            try
            {
                await _button.FocusAsync(preventScroll: true);
            }
            catch
            {
                // An in-flight render can lose the element; the dialog is still up.
            }

            // Held after focus lands so the Tab trap starts from the button.
            await HoldAsync();
        }
        else if (!Shown && _focused)
        {
            _focused = false;

            // Released whether the notice closed or was only covered, so the covering surface is
            // not trapped out.
            await ReleaseAsync();

            // Only on a real close: while the notice is merely covered
            // (`_open` still true) the covering surface keeps focus.
            if (!_open && _opener is not null)
            {
                await _opener.ClosedAsync(Array.Empty<string>());
            }
        }
    }

    private async Task HoldAsync()
    {
        try
        {
            // Any earlier hold is dropped first so at most one holdSurface handle exists.
            await ReleaseAsync();
            _module ??= await Js.InvokeAsync<IJSObjectReference>(
                "import",
                "./_content/EvtaRel.UI/shell.js");
            // One object reference for this component's life; disposed in DisposeAsync.
            _self ??= DotNetObjectReference.Create(this);
            _hold = await _module.InvokeAsync<IJSObjectReference>(
                "holdSurface",
                _panel,
                _self);
        }
        catch (JSException)
        {
            // The panel may be unreachable; the Tab trap is polish.
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone.
        }
        catch (InvalidOperationException)
        {
            // No circuit to import through: the same fallback.
        }
    }

    private async Task ReleaseAsync()
    {
        // Cleared before awaiting so a concurrent call sees no hold and does not dispose it twice.
        var hold = _hold;
        _hold = null;

        if (hold is null)
        {
            return;
        }

        try
        {
            // The JS side's dispose runs before the reference itself is released.
            await hold.InvokeVoidAsync("dispose");
            await hold.DisposeAsync();
        }
        catch (JSException)
        {
            // Best-effort teardown: a browser fault cannot make the next
            // surface any better.
        }
        catch (JSDisconnectedException)
        {
            // The circuit is gone.
        }
    }

    // The dialog's own Escape; holdSurface calls back here.
    [JSInvokable]
    public Task CloseFromKey()
    {
        // Called from JS off the renderer's context; StateHasChanged is needed because this is not
        // a Blazor event handler.
        return InvokeAsync(() =>
        {
            Close();
            StateHasChanged();
        });
    }

    public async ValueTask DisposeAsync()
    {
        // Every service handler is unhooked before any await so no event lands on a disposing
        // component.
        Look.Changed -= OnChanged;
        Lock.Changed -= OnChanged;
        Offline.Changed -= OnChanged;
        Planned.Changed -= OnChanged;
        Monitor.NoticeChanged -= OnNoticeChanged;

        await ReleaseAsync();

        // Disposed after the hold is released so JS can no longer call CloseFromKey.
        _self?.Dispose();

        try
        {
            if (_module is not null)
            {
                await _module.DisposeAsync();
            }
        }
        catch (JSException)
        {
            // Teardown through a faulted transport.
        }
        catch (JSDisconnectedException)
        {
            // Same.
        }

        if (_opener is not null)
        {
            await _opener.DisposeAsync();
        }
    }
}
