using EvtaRel.UI.Maintenance;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Updates;

/// <summary>
/// The line that appears above a screen once an update has arrived in the background. It never
/// restarts anything and never takes the screen away. Dismissing it remembers the version, so
/// it stays gone until something newer arrives, and leaving signed in is what installs it.
/// </summary>
public class UpdateNotice : ComponentBase, IDisposable
{
    private const string DismissedKeyPrefix = "evtarel.updateDismissed.";

    private string? _available;
    private string? _dismissed;
    private bool _checkingHolds;

    /// <summary>Starts the actual install. The shell wires this to sign-out, which is where the data is saved.</summary>
    [Parameter] public EventCallback OnSignOut { get; set; }

    /// <summary>
    /// Equal strings mean this exact version was dismissed; a newer version differs and shows
    /// again.
    /// </summary>
    private bool Show =>
        !string.IsNullOrEmpty(_available)
        && _available != _dismissed
        // Nothing invites an installation while a maintenance notice is up.
        && Maintenance.Notice is null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Show) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "upd-band");
        builder.AddAttribute(2, "role", "status");
        builder.AddMarkupContent(3, "<span class=\"upd-dot\" aria-hidden=\"true\"></span>");

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "upd-text");
        builder.OpenElement(6, "b");
        builder.AddContent(7, "Version ");
        builder.AddContent(8, _available);
        builder.AddContent(9, " is ready to install.");
        builder.CloseElement();
        builder.AddContent(10, " You are on ");
        builder.AddContent(11, Updates.CurrentVersion);
        builder.AddContent(12, ". ");
        // The hold sentence, when there is one, replaces the default wording so the band never
        // contradicts a hold.
        builder.AddContent(13, UpdateHoldWording.Band(Holds.LastHold)
            ?? "It installs when you next close Raldalio or sign in — never while you have a record open.");
        builder.CloseElement();

        builder.AddMarkupContent(14, "<span class=\"upd-gap\"></span>");

        // Without a sign-out handler the band offers only Not now, since the install needs a
        // sign-out to run.
        if (OnSignOut.HasDelegate)
        {
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "upd-go");
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SignOutAndUpdateAsync));
            builder.AddContent(19, "Sign out and update");
            builder.CloseElement();
        }

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "type", "button");
        builder.AddAttribute(22, "class", "upd-later");
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DismissAsync));
        builder.AddAttribute(24, "aria-label", "Dismiss the notice about version " + _available);
        builder.AddContent(25, "Not now");
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        _available = Watch.AvailableVersion;
        Watch.AvailableChanged += OnAvailableChanged;
        Maintenance.NoticeChanged += OnMaintenanceChanged;

        // A band already on screen has to hear when a hold changes, or its words go stale.
        Holds.LastHoldChanged += OnHoldChanged;

        // Starting the watch is this component's own business. Starting one already running is
        // asking again, which is cheap.
        Watch.Start();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // localStorage is only reachable through JS after the first render, so the dismissed
        // version is read here, then rendered again.
        if (firstRender && !string.IsNullOrEmpty(_available))
        {
            await ReadDismissedAsync();
            StateHasChanged();
        }
    }

    public void Dispose()
    {
        Watch.AvailableChanged -= OnAvailableChanged;
        Maintenance.NoticeChanged -= OnMaintenanceChanged;
        Holds.LastHoldChanged -= OnHoldChanged;
    }

    /// <summary>
    /// Raised off the render thread; the dismissed flag is read for the new version before the band
    /// renders, so a dismissed version does not flash.
    /// </summary>
    private void OnAvailableChanged(string version) => _ = InvokeAsync(async () =>
    {
        _available = version;
        await ReadDismissedAsync();
        StateHasChanged();
    });

    /// <summary>
    /// Only re-renders; Show reads the maintenance notice itself on each render.
    /// </summary>
    private void OnMaintenanceChanged(SystemNotice? _) => InvokeAsync(StateHasChanged);

    private void OnHoldChanged() => InvokeAsync(StateHasChanged);

    private async Task ReadDismissedAsync()
    {
        if (string.IsNullOrEmpty(_available)) return;

        try
        {
            _dismissed = await Js.InvokeAsync<string?>("localStorage.getItem", DismissedKeyPrefix + _available);
        }
        catch
        {
            // Storage being unreachable just means this notice has to be dismissed again.
            _dismissed = null;
        }
    }

    /// <summary>
    /// Asks the holds before signing out for the install. A hold is remembered and nobody is
    /// signed out; otherwise the install is asked for and the sign-out runs.
    /// </summary>
    private async Task SignOutAndUpdateAsync()
    {
        // Guards against a second press starting another hold check while the first is awaited.
        if (_checkingHolds) return;

        _checkingHolds = true;
        UpdateHold held;
        try
        {
            held = await Holds.BeforeSignOutForUpdateAsync(RequiredAsync);
        }
        finally
        {
            _checkingHolds = false;
        }

        // A hold stops both the install request and the sign-out, so nobody is signed out for an
        // update that will not run.
        if (held.Holds)
        {
            Holds.Remember(held);
            return;
        }

        // Asked for before signing out, so the next gate run finds the request and installs
        // without the launch policy.
        Watch.AskToInstall();
        await OnSignOut.InvokeAsync();
    }

    /// <summary>
    /// Whether the feed requires this build. Silence is an answer and it is No, and so is any failure
    /// to ask.
    /// </summary>
    private async Task<bool> RequiredAsync()
    {
        try
        {
            var (below, _) = await Updates.CheckMinimumVersionAsync().WaitAsync(LaunchUpdateRules.DecisionLimit);
            return below;
        }
        catch
        {
            // Any failure, including the timeout, answers No so that a sign-out is not forced by
            // an unanswered question.
            return false;
        }
    }

    private async Task DismissAsync()
    {
        if (string.IsNullOrEmpty(_available)) return;

        // Captured before the await, so a version arriving meanwhile does not change which version
        // is marked dismissed.
        string remembered = _available;
        try { await Js.InvokeVoidAsync("localStorage.setItem", DismissedKeyPrefix + _available, _available); }
        catch
        {
            // Storage being unreachable just means the notice comes back.
        }

        // Set even when storage failed, so the band hides for this session either way.
        _dismissed = remembered;
    }

    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private UpdateHolds Holds { get; set; } = null!;
    [Inject] private MaintenanceMonitor Maintenance { get; set; } = null!;
    [Inject] private IUpdateService Updates { get; set; } = null!;
    [Inject] private UpdateWatch Watch { get; set; } = null!;
}
