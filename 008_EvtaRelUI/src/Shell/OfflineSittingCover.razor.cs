/*
 * Draws a modal lock page only while the offline sign-in flow is Locked. The page offers unlock
 * with the offline PIN or sign-out, and adds window caption buttons when the host can control its
 * window. On each Changed from the flow it records the new phase and clears any unlock error once
 * the phase is no longer Locked. It raises OnEnded when the phase moves from anything else to
 * None. After the first render, if the flow is on, it starts a JavaScript idle watch that calls
 * OnIdle, which reports recent activity to the flow. Disposal unsubscribes, stops the watch,
 * releases the module and frees the .NET reference.
 */
namespace EvtaRel.UI.Shell;

using EvtaRel.UI.Services;
using EvtaRel.UI.Services.OfflineSignIn;
using EvtaRel.UI.Session;
using Raldalio.Client.Offline;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using Microsoft.JSInterop;

/// <summary>The screen-shape offline re-login page.</summary>
/// <remarks>
/// The user has no way on but to unlock with the offline PIN or sign out.
/// </remarks>
public class OfflineSittingCover : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;

    [Inject] private IWindowHost ShellWindow { get; set; } = null!;

    [Inject] private OfflineSignInFlow Offline { get; set; } = null!;

    [CascadingParameter] public PopoutWindowContext? Popped { get; set; }

    /// <summary>
    /// A cascaded popout context takes precedence, so the caption buttons act on the popped-out
    /// window. Without one they act on the shell window.
    /// </summary>
    private IWindowHost Host => Popped?.Window ?? ShellWindow;

    [Parameter, EditorRequired] public EventCallback OnSignOut { get; set; }
    [Parameter] public EventCallback OnEnded { get; set; }

    /// <summary>
    /// Set for the length of an unlock attempt. It blocks a second attempt and drives the primary
    /// button's Busy and Disabled state.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// The sentence from an unlock that ended Stopped. It is cleared when a new attempt starts and
    /// when the phase leaves Locked.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// The phase seen at the last Changed. It lets OnChanged tell a real move into None from a
    /// repeat.
    /// </summary>
    private OfflineSittingPhase _shown;
    /// <summary>
    /// These JavaScript handles stay null until OnAfterRenderAsync gets them. DisposeAsync releases
    /// each one that is set.
    /// </summary>
    private IJSObjectReference? _module;
    private IJSObjectReference? _watch;
    private DotNetObjectReference<OfflineSittingCover>? _self;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Outside Locked nothing is drawn, but the component stays subscribed. It appears as soon
        // as a Changed brings the phase to Locked.
        if (Offline.Phase != OfflineSittingPhase.Locked)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lk");
        builder.AddAttribute(2, "role", "alertdialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.AddAttribute(4, "aria-labelledby", "ofl-lk-title");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "lk-caption");
        builder.OpenComponent<ConnectionCaption>(7);
        builder.AddComponentParameter(8, "WithTryNow", false);
        builder.CloseComponent();
        // The minimise, maximise and close buttons exist only when the host reports it can control
        // the window.
        if (Host.CanControlWindow)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "ds-caption-buttons");

            builder.OpenElement(11, "button");
            builder.AddAttribute(12, "class", "ds-caption-btn");
            builder.AddAttribute(13, "data-kind", "minimise");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "aria-label", "Minimise");
            // Host is read at render time, so the handlers follow whichever window is current at
            // each render.
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Host.Minimise));
            builder.AddContent(17, "─");
            builder.CloseElement();
            builder.AddMarkupContent(18, "\r\n                    ");

            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "class", "ds-caption-btn");
            builder.AddAttribute(21, "data-kind", "maximise");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "aria-label", "Maximise");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Host.ToggleMaximise));
            builder.AddContent(25, "◻");
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n                    ");

            builder.OpenElement(27, "button");
            builder.AddAttribute(28, "class", "ds-caption-btn");
            builder.AddAttribute(29, "data-kind", "close");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "aria-label", "Close");
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Host.Close));
            builder.AddContent(33, "✕");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(34, "\r\n\r\n        ");

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "lk-col");

        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "lk-head");
        builder.AddMarkupContent(39, "<span class=\"lk-eyebrow\"><span class=\"lk-eyebrow-bar\" aria-hidden=\"true\"></span>\r\n                    <span class=\"lk-eyebrow-word\">Offline</span></span>\r\n                ");
        builder.OpenElement(40, "h1");
        builder.AddAttribute(41, "class", "lk-title");
        builder.AddAttribute(42, "id", "ofl-lk-title");
        builder.AddContent(43, "Locked");
        builder.CloseElement();
        builder.AddMarkupContent(44, "\r\n                ");
        builder.OpenElement(45, "p");
        builder.AddAttribute(46, "class", "lk-say");
        builder.AddContent(47, "This computer locked to keep the offline copy safe. Enter your offline PIN to carry on, or sign out.");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(48, "\r\n\r\n            <div class=\"lk-rule\"></div>\r\n\r\n            ");

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "lk-panel");
        // The field is read once into a local, so the test and the displayed text use the same
        // value.
        var problem = _problem;
        if (!string.IsNullOrEmpty(problem))
        {
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "lk-bad");
            builder.AddAttribute(53, "role", "alert");
            builder.OpenElement(54, "span");
            builder.AddAttribute(55, "class", "lk-bad-lead");
            builder.AddContent(56, problem);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(57, "\r\n                    <div class=\"lk-rule\"></div>");
        }

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "lk-act");
        builder.OpenElement(60, "span");
        builder.AddAttribute(61, "class", "lk-act-say");
        builder.AddContent(62, SessionLockRules.SignOutSay);
        builder.CloseElement();
        builder.AddMarkupContent(63, "\r\n                    ");
        builder.OpenComponent<DsButtonControl>(64);
        builder.AddComponentParameter(65, "Label", "Sign out");
        builder.AddComponentParameter(66, "OnClick", EventCallback.Factory.Create(this, SignOutAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(67, "\r\n                    ");
        builder.OpenComponent<DsButtonPrimary>(68);
        builder.AddComponentParameter(69, "Label", "Unlock with your PIN");
        builder.AddComponentParameter(70, "Busy", _busy);
        builder.AddComponentParameter(71, "Disabled", _busy);
        builder.AddComponentParameter(72, "OnClick", EventCallback.Factory.Create(this, UnlockAsync));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Seeding with the current phase means a flow that is already at None never raises
        // OnEnded. Only a later move from another phase to None does.
        _shown = Offline.Phase;
        Offline.Changed += OnChanged;
    }

    // The page watches keyboard and pointer activity and reports it only if there was some recently.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The watch starts only on the first render, and only if the flow is on at that moment. If
        // the flow is off then, this instance never starts one.
        if (!firstRender || !Offline.IsOn)
        {
            return;
        }

        try
        {
            // The reference is what lets the script call OnIdle on this instance. It is created
            // before the import, so DisposeAsync frees it even if the import fails.
            _self = DotNetObjectReference.Create(this);
            _module = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/shell.js");
            _watch = await _module.InvokeAsync<IJSObjectReference>("observeIdle", _self, 3_600_000);
        }
        catch
        {
            // No idle watch is a missed courtesy, not a dead login page.
        }
    }

    [JSInvokable]
    public Task OnIdle(double idleMs)
    {
        // Activity is reported only when the last input was under ten seconds ago. For example,
        // 4,000 ms reports and 25,000 ms does nothing.
        if (idleMs < 10_000)
        {
            Offline.ReportActivity();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The whole handler runs on the renderer's context via InvokeAsync. _shown is updated before
    /// the redraw and before OnEnded, so a nested Changed sees the new phase.
    /// </summary>
    private void OnChanged() => _ = InvokeAsync(async () =>
    {
        var now = Offline.Phase;
        var was = _shown;
        _shown = now;
        if (now != OfflineSittingPhase.Locked) _problem = null;

        StateHasChanged();

        // For example, Locked to None raises OnEnded, while None to None, or Locked to Sitting,
        // does not.
        if (now == OfflineSittingPhase.None && was != OfflineSittingPhase.None)
        {
            await OnEnded.InvokeAsync();
        }
    });

    private async Task UnlockAsync()
    {
        // This is a second guard besides the disabled button, because a click can arrive before
        // the disabled state has rendered.
        if (_busy)
        {
            return;
        }

        _busy = true;
        _problem = null;

        try
        {
            var r = await Offline.UnlockAsync();
            // Only a Stopped ending leaves a message on the page. Other endings leave _problem
            // empty, and any phase change reaches the page through Changed.
            if (r.Ending == OfflineSignInEnding.Stopped)
            {
                _problem = r.Sentence;
            }
        }
        finally
        {
            // The flag is reset even if UnlockAsync throws, and the exception still propagates to
            // the renderer.
            _busy = false;
        }
    }

    private async Task SignOutAsync()
    {
        // The flow signs out first. If it throws, OnSignOut is never raised.
        await Offline.SignOutAsync();
        await OnSignOut.InvokeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        // Unsubscribing first stops Changed from queuing redraws into a component that is being
        // torn down.
        Offline.Changed -= OnChanged;

        if (_watch is not null)
        {
            // The script side may already be gone when the page unloads, so failures here are
            // ignored.
            try { await _watch.InvokeVoidAsync("dispose"); }
            catch { /* The page is going. */ }
        }

        if (_module is not null)
        {
            try { await _module.DisposeAsync(); }
            catch { /* The page is going. */ }
        }

        // The .NET reference is freed last, after the script has been told to drop its watch.
        _self?.Dispose();
    }
}
