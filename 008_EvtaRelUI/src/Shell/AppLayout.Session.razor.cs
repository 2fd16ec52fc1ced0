using EvtaRel.UI.Appointments.Supervision;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ActingFor;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.OneClient;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Manager;
using Raldalio.Client;
using Raldalio.Client.Modules;
using Raldalio.Core.Interfaces;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Shell;

public partial class AppLayout : LayoutComponentBase, IAsyncDisposable
{
    [Inject] private EvtaRel.UI.ValraNix.ValraNixState ValraNixShell { get; set; } = null!;
    [Inject] private ActingForState ActingFor { get; set; } = null!;
    [Inject] private OneClientState OneClient { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.PageHistory Pages { get; set; } = null!;
    [Inject] private EvtaRel.UI.Help.HelpState Help { get; set; } = null!;
    [Inject] private EvtaRel.UI.AppFeedback.FeedbackAnswers FeedbackNew { get; set; } = null!;
    [Inject] private EvtaRel.UI.AppFeedback.RecentSteps Steps { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.OfflineSignIn.OfflineSignInFlow Offline { get; set; } = null!;

    // Refresh the count of pharmacy requests waiting.
    private async Task RefreshPharmacyWaitingAsync() => await PharmacyWaiting.RefreshAsync(Api, _levelZero);
    // Refresh the unread mail count.
    private async Task RefreshMailUnreadAsync() => await MailUnread.RefreshAsync(Api, _levelZero);
    private Task RefreshToDoListAsync() => ToDoListCount.RefreshAsync(Api, _levelZero);
    private Task RefreshFormsOwedAsync() => FormsOwed.RefreshAsync(Api, _levelZero);
    private Task RefreshPersonalPinsAsync() => Pins.LoadAsync(Api);
    // Sends the form answers held back while the service could not take them.
    private Task AwardFirstFormAsync() => HeldForms.SendAllAsync();
    // The viewer's own record on the rail: its tabs for a client, the bare link otherwise.
    private Task RefreshMyRecordAsync() => MyRecord.LoadAsync(Api, _ownUserId, _readerIsClient);
    private int _ownUserId;

    private void OnViewAsChanged() => InvokeAsync(async () =>
    {
        // The disposed shell must not start an asynchronous shell refresh.
        if (_leaving) return;

        // Remember the page View As starts on, so leaving it can return there.
        if (ViewAs.IsActive) _viewAsStartedOn = Nav.ToBaseRelativePath(Nav.Uri);

        // Every permission is reset to false before the shell reopens. While it loads, the other
        // identity's rights are never shown.
        _isPlatformStaff = false;
        _canViewAs = false;
        _canViewAsPerson = false;
        _canSeeFaults = false;
        _hasOwnWork = false;
        // Stop watching faults, and show nothing until it is re-established.
        StopFaultWatch();
        Help.ForgetMine();
        // Null, not empty, so the centre list reads as not yet known.
        _visibleCentres = null;
        // Show the loading state while the shell reopens, except on a phone or where the last read is open.
        _opening = !Form.IsPhone && !Last.Opened;
        StateHasChanged();
        await OpenShellAsync();
        // The shell may have been left while OpenShellAsync was awaited, and then navigation must
        // not happen.
        if (_leaving) return;
        // Back into your own session: suggestions were yours, so ask again.
        if (!ViewAs.IsActive) _ = FeedbackNew.RefreshAsync(Api);
        // Leaving View As returns by the role kept when the user went in; otherwise to /people.
        Nav.NavigateTo(!ViewAs.IsActive && ViewAs.ReturnRoleId.HasValue
            ? ViewAsRules.ReturnRoute(ViewAs.ReturnRoleId, _hasPositionsTab, _viewAsStartedOn)
            : "/people");
        // The refresh comes after navigation, so the page being left is not refreshed for nothing.
        await _freshness.RefreshAllAsync();
        // Repaint now that the shell knows what the caller may see.
        StateHasChanged();
    });

    /// <summary>Open settings as a page - it has outgrown a panel menu.</summary>
    private void OpenSettings() => Nav.NavigateTo("/settings");

    /// <summary>The signed-in identity to lock back to: user name and Tenant, with the session's account id as fallback.
    /// Null when there is no real login (the login page itself, or an offline session).</summary>
    private EvtaRel.UI.Session.LockedIdentity? LockIdentity
    {
        get
        {
            var who = Auth.Username;
            // An empty user name also covers the login page, where no one is signed in yet, so
            // there is nothing to lock back to.
            if (string.IsNullOrEmpty(who) || Offline.InSitting) return null;
            // The user name is passed both as the display name and as the login name.
            return new EvtaRel.UI.Session.LockedIdentity(who, Auth.TenantName, who, Auth.UserAccountId ?? SessionStore.UserAccountId, SessionStore.TenantId);
        }
    }

    // Putting the screen away locks it where it stands.
    private void OnPutAway() => InvokeAsync(() =>
    {
        LockNow();
        StateHasChanged();
    });

    /// <summary>Lock now; an offline sitting locks through its own flow.</summary>
    private void LockNow()
    {
        // The offline sitting's lock is used instead of the session monitor. Only one of the two
        // is ever asked to lock.
        if (Offline.InSitting) Offline.LockNow();
        else Lock.LockNow(DateTime.UtcNow);
    }

    // The diagnostics below are optional, so they are resolved from the provider by hand
    // rather than injected; a host without them still works.
    private ScreenLoadLog? ScreenLoads => Provider.GetService(typeof(ScreenLoadLog)) as ScreenLoadLog;
    private ResponsivenessLog? ScreenLags => Provider.GetService(typeof(ResponsivenessLog)) as ResponsivenessLog;
    private EditorTrailLog? EditorTrails => Provider.GetService(typeof(EditorTrailLog)) as EditorTrailLog;
    private FeedbackOpenLog? FeedbackOpens => Provider.GetService(typeof(FeedbackOpenLog)) as FeedbackOpenLog;
    private SittingHealthLog? SittingHealth => Provider.GetService(typeof(SittingHealthLog)) as SittingHealthLog;
    private SittingMeter? Sitting => Provider.GetService(typeof(SittingMeter)) as SittingMeter;
    private ConnectionLog? ConnectionCounts => Provider.GetService(typeof(ConnectionLog)) as ConnectionLog;
    private ConnectionMeter? ConnectionMeter => Provider.GetService(typeof(ConnectionMeter)) as ConnectionMeter;
    private UiSignalLog? UiSignals => Provider.GetService(typeof(UiSignalLog)) as UiSignalLog;
    // A rapid or repeated command, counted where the command now lives.
    private FrictionMeter? Friction => Provider.GetService(typeof(FrictionMeter)) as FrictionMeter;

    private ResponsivenessMeter? LagMeter => Provider.GetService(typeof(ResponsivenessMeter)) as ResponsivenessMeter;

    public override Task SetParametersAsync(ParameterView parameters)
    {
        // A render request is counted both here and in ShouldRender. A parameter set that leads to
        // a render is therefore counted twice.
        _renderMeter.Asked();
        return base.SetParametersAsync(parameters);
    }

    // Measured, not prevented - still renders whatever it is asked for.
    protected override bool ShouldRender()
    {
        _renderMeter.Asked();
        // Always true, so counting never changes what renders.
        return true;
    }

    protected override void OnAfterRender(bool firstRender) =>
        _renderMeter.Drawn(RenderedPart.AppLayout);

    /// <summary>
    /// Only the exact text "true", in any case, turns dev mode on. A missing key or any other value
    /// leaves it off.
    /// </summary>
    private bool DevMode => string.Equals(Config["DevMode:Enabled"], "true", StringComparison.OrdinalIgnoreCase);

    /// <summary>Dev-only: end the session as if it had timed out.</summary>
    private void DevSignOff() => Lock.EndSession(DateTime.UtcNow);

    /// <summary>
    /// Sign out, first asking about a shift still checked in. Not asked while viewing as someone else,
    /// in a one-client sitting, or in a second window.
    /// </summary>
    private async Task AskSignOutAsync()
    {
        // The cheap check against the visits already held runs first. The list is refreshed only
        // when that check finds a shift still open, so most sign-outs go straight through without
        // an API call.
        if (!ViewAs.IsActive && !OneClient.IsOn && Popped is null && AttendancePromptRules.StillCheckedIn(ToDoListCount.Visits, NzClock.Now) is not null)
        {
            await ToDoListCount.RefreshAsync(Api);
            // The prompt rests on the refreshed visits, not the stale ones. A shift checked out
            // elsewhere meanwhile lets sign-out proceed with no question.
            _signOutShift = AttendancePromptRules.StillCheckedIn(ToDoListCount.Visits, NzClock.Now);
            // Setting _signOutShift and repainting shows the question instead of signing out.
            // Sign-out then waits for the user's answer.
            if (_signOutShift is not null) { StateHasChanged(); return; }
        }
        await SignOutAsync();
    }

    /// <summary>Sign out on purpose, without ending the shift.</summary>
    private Task SignOutWithoutCheckingOutAsync()
    {
        _signOutShift = null;
        return SignOutAsync();
    }

    /// <summary>The organisations the menu offers. None in a second window, an offline sitting or a
    /// one-client sitting.</summary>
    private IReadOnlyList<DsShellRail.MenuChoice> OrganisationChoices =>
        Popped is null && !Offline.InSitting && !OneClient.IsOn
            ? OrganisationSwitch.Choices(Auth.Tenants, SessionStore.TenantId, DemoDoorHere)
                .Select(c => new DsShellRail.MenuChoice(c.Key, c.Label)).ToList()
            : new();

    /// <summary>Whether the demo organisation may be offered here: not while viewing as someone else,
    /// nor to a ValraNix worker.</summary>
    private bool DemoDoorHere => _demoDoor && !ViewAs.IsActive && !Auth.IsValraNix;

    private async Task OpenOrganisationAsync(string key)
    {
        // Any earlier demo refusal is cleared, so an old message does not stay beside a fresh
        // attempt.
        _demoDoorRefusal = null;
        // The choices are rebuilt here rather than trusted from the menu. A key the menu offered
        // but that is no longer allowed, such as the demo door after View As began, finds nothing
        // and does nothing.
        var choice = OrganisationSwitch.Choices(Auth.Tenants, SessionStore.TenantId, DemoDoorHere)
            .FirstOrDefault(c => c.Key == key);
        if (choice is null) return;
        // Switching needs a signed-in account to re-authenticate with; without one the choice is
        // ignored.
        if (Auth.UserAccountId is not { } account) return;

        var name = Auth.Username ?? string.Empty;
        var tenants = Auth.Tenants;

        // The demo door is not a membership, so its tenant is opened on first use.
        if (OrganisationSwitch.NeedsDoor(choice, tenants))
        {
            // The opened demo tenant is added to a local copy of the list. Auth keeps its old list
            // until re-authentication below.
            try { tenants = OrganisationSwitch.WithDemo(tenants, await Api.OpenDemoAsync()); }
            catch (Exception ex)
            {
                // Say why instead of moving on with no word: a closed door (403 or 404) names itself;
                // anything else is said the usual way.
                var closed = ex is ApiException { StatusCode: System.Net.HttpStatusCode.Forbidden or System.Net.HttpStatusCode.NotFound };
                // Only a 403 or 404 shows the server's own message. Every other failure goes
                // through ToUserMessage.
                _demoDoorRefusal = closed ? ex.Message : ex.ToUserMessage();
                StateHasChanged();
                return;
            }
        }

        // Leave this sitting, then sign back in with the new tenant list.
        await EndSittingHereAsync(flushDrafts: true);
        // Signing back in uses the account and name captured before EndSittingHereAsync cleared
        // Auth. Reading them from Auth after this point would find them gone.
        Auth.Authenticated(account, name, tenants);
        // A choice with no tenant id sends the user to pick one from the tenant list.
        Nav.NavigateTo(choice.TenantId is { } tenantId
            ? OrganisationSwitch.OpenAddress(tenantId)
            : "/tenants?choose=true");
    }

    /// <summary>Forget the sitting and return to the login page - the only place to sign in again.</summary>
    private async Task SignOutAsync()
    {
        // Manual sign-out is an explicit user decision: do not ask this device to resume later.
        await WebAlertsSignOut.ForgetHereAsync();
        // Drafts are not awaited here: the flush is started and left running, since the device is
        // forgotten and the login page follows at once.
        await EndSittingHereAsync(flushDrafts: false);
        Nav.NavigateTo("/");
    }

    /// <summary>
    /// End this sitting here: stop the lock, flush the drafts, send what the diagnostics hold, and clear
    /// the session, the trail and the cache.
    /// </summary>
    /// <param name="flushDrafts">
    /// Wait for the drafts to reach local storage; otherwise the flush is started and not awaited.
    /// </param>
    private async Task EndSittingHereAsync(bool flushDrafts)
    {
        // Before the awaits below: any shell refresh still in flight bails once this is set.
        _leaving = true;

        // A ValraNix worker's screens send no readings.
        var readings = !Auth.IsValraNix;

        // End the offline sitting too, when this is one. No-op when there isn't one.
        if (Offline.InSitting) await Offline.SignOutAsync();

        // The lock monitor is stopped before the awaits below, so it cannot fire a lock or end the
        // session partway through tearing down.
        Lock.Stop();

        if (flushDrafts) await Drafts.FlushAsync();
        else Drafts.FlushAsync();

        // What was measured during the sitting - best effort, none of it may block closing.
        if (readings) ScreenLoads?.SendAsync();
        // The meters are closed or flushed whether or not readings are sent, so their timers and
        // state end with the sitting. Only the sending is skipped for a ValraNix worker.
        LagMeter?.Close();
        if (readings) ScreenLags?.SendAsync();
        Friction?.Close();
        if (readings) UiSignals?.SendAsync();
        if (readings) EditorTrails?.SendAsync();
        if (readings) FeedbackOpens?.SendAsync();
        Sitting?.Ended();
        ConnectionMeter?.Flush();
        if (readings) SittingHealth?.SendAsync();
        if (readings) ConnectionCounts?.SendAsync();

        // Auth, the trail and the cache are cleared last, after the diagnostics have been handed
        // their data.
        Auth.Clear();
        Trail.Clear();
        // Cached records are keyed by id and do not know a Tenant, so nothing survives into the next sitting.
        Cache.Clear();
    }

    private Task OnSittingEndedAsync()
    {
        // With no account there is no sitting to end, so a repeated or late end signal does
        // nothing.
        if (Auth.UserAccountId is null) return Task.CompletedTask;

        // A sitting ended elsewhere must not keep the drafts, cached data or trail of the sitting that ended.
        Drafts.FlushAsync();
        Auth.Clear();
        Trail.Clear();
        Cache.Clear();
        Nav.NavigateTo("/");
        return Task.CompletedTask;
    }

    [Inject] private EvtaRel.UI.Visitors.VisitorArrivals AlertArrivals { get; set; } = null!;
    [Inject] private NotificationFeed AlertFeed { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.PresenceAlerts Presence { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.IDesktopAlerts DesktopAlerts { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.DesktopMessageAlerts MessageAlerts { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.DesktopAttendanceAlerts AttendanceAlerts { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.DeviceAlertBridge DeviceAlerts { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.ShellActions ShellActs { get; set; } = null!;
    [Inject] private FormFactor Form { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private IConnectionState Connection { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.PersonalPreferences Prefs { get; set; } = null!;
    [Inject] private RailArrangement Arrangement { get; set; } = null!;
    [Inject] private UpNextPins Pins { get; set; } = null!;
    [Inject] private EvtaRel.UI.Platform.FaultLiveCount FaultLive { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.LastRead Last { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.CentreWarmup Warmup { get; set; } = null!;
    [Inject] private EvtaRel.UI.Mail.MailReplyPanel MailReply { get; set; } = null!;
    /// <summary>The Skywire unread-inbox count, for the inbox badge.</summary>
    [Inject] private EvtaRel.UI.Mail.MailUnread MailUnread { get; set; } = null!;
    /// <summary>Pharmacy requests awaiting an answer.</summary>
    [Inject] private EvtaRel.UI.Residential.PharmacyRequestsWaiting PharmacyWaiting { get; set; } = null!;
    /// <summary>Forms owed from schedules.</summary>
    [Inject] private EvtaRel.UI.Forms.FormsOwed FormsOwed { get; set; } = null!;
    /// <summary>The signed-in person's own record.</summary>
    [Inject] private EvtaRel.UI.Profile.MyRecord MyRecord { get; set; } = null!;
    /// <summary>The signed-in worker's own visits - read for the sign-out shift prompt.</summary>
    [Inject] private EvtaRel.UI.Manager.ToDoListCount ToDoListCount { get; set; } = null!;
    [Inject] private IConfiguration Config { get; set; } = null!;
    [Inject] private ICacheService Cache { get; set; } = null!;
    [Inject] private ViewAsState ViewAs { get; set; } = null!;
    [Inject] private EvtaRel.UI.Forms.HeldFormAnswers HeldForms { get; set; } = null!;
    [Inject] private IDraftInventory Drafts { get; set; } = null!;
    [Inject] private PutAwaySignal PutAway { get; set; } = null!;
    [Inject] private EvtaRel.UI.Session.SessionLockMonitor Lock { get; set; } = null!;
    [Inject] private ISessionStorage SessionStore { get; set; } = null!;
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private EvtaRel.UI.Updates.WhatsNewHub WhatsNewHub { get; set; } = null!;
    [Inject] private EvtaRel.UI.Updates.IUpdateService Updates { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.ThemeState Themes { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.NavigationTracker NavTracker { get; set; } = null!;
    [Inject] private SessionTrail Trail { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.IRecordPopout Popout { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.IWebAlertsSignOut WebAlertsSignOut { get; set; } = null!;
    [Inject] private EvtaRel.UI.Services.RecordPopoutHub Hub { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;

    [Inject] private AuthFlow Auth { get; set; } = null!;

    // The shell's width class.
    private string _width = "expanded";
    private readonly EvtaRel.UI.Services.ExportHub _exportHub = new();
    /// <summary>The viewport's width, unknown until measured.</summary>
    private int _windowWidth = int.MaxValue;
    // The Your work tab exists only for a caller who holds some position - assumed
    // optimistically, so it does not flash away between answers.
    private bool _hasPositionsTab = true;
    /// <summary>The caller's rank - and therefore who they may act as.</summary>
    private int _viewerRank = 10000;
    private readonly SupervisionQuiet _quiet = new();
    private readonly ModuleOffBand _offBand = new();
}
