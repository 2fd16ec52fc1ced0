using Raldalio.Application.DTOs.Visitors;
using Raldalio.Client;
using Raldalio.Client.Visitors;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Visitors;

/// <summary>
/// The Visitors centre, reception's desk: the visitors on site right now, the
/// roll call, the record of who has been in, and each office's kiosk.
///
/// The rights read as the bookings centres read them: the log reader watches,
/// the reception manager checks in, signs out and corrects (`CanManageLog`), and
/// whoever owns the kiosks decides when one goes live.
/// </summary>
[Layout(typeof(AppLayout))]
[Route("/visitors")]
public class VisitorsCentre : ComponentBase, IDisposable
{
    [Inject] private IConnectionState Connection { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;

    private FreshnessSource? _freshnessSource;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// A link may land the centre on a tab (`?tab=offices`), so "manage the
    /// offices" is one link to send.
    /// </summary>
    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }

    /// <summary>
    /// `?do=sign-in` opens the sign-in form: the reception shortcut for signing a
    /// visitor in straight from the desk.
    /// </summary>
    [SupplyParameterFromQuery(Name = "do")] public string? DoQuery { get; set; }

    private VisitorsViewer? _viewer;

    /// <summary>Which surfaces the tenancy holds on; it narrows the strip too.</summary>
    private Raldalio.Core.Modules.ModuleSet _modules = Raldalio.Core.Modules.ModuleSet.Everything;

    /// <summary>The tab shown.</summary>
    private string _tab = "onsite";
    private string? _failure;
    private string? _action;

    private List<VisitorOfficeDto>? _offices;
    private List<Raldalio.Application.DTOs.Roles.RoleNameDto> _roles = new();
    private List<VisitorLogEntryDto> _onSite = new();

    /// <summary>When the board was read: the roll call states its age.</summary>
    private DateTime _readAt = DateTime.UtcNow;

    /// <summary>Which office the board is pinned to; "all" is every office.</summary>
    private string _officeKey = "all";

    // The Offices tab keeps its own load, its own problem and its own editing.
    private List<VisitorOfficeDto>? _detail;
    private string? _detailFailure;
    private bool _signingIn;
    private int? _editing;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost vi");
        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "users");
        builder.AddComponentParameter(4, "Title", "Visitors");
        builder.AddComponentParameter(5, "Meta", MetaLine);
        builder.AddAttribute(6, "Actions", (RenderFragment)(actions =>
        {
            if (_viewer is { CanView: true } && (_tab is "onsite" or "history"))
            {
                actions.OpenComponent<DsExportMenu>(7);
                actions.CloseComponent();
            }
            if (_viewer is { CanManageLog: true } && _tab == "onsite" && _offices is { Count: > 0 })
            {
                actions.OpenComponent<DsButtonPrimary>(8);
                actions.AddComponentParameter(9, "Size", "band");
                actions.AddComponentParameter(10, "Label", "Sign someone in");
                actions.AddComponentParameter(11, "OnClick", EventCallback.Factory.Create(this, () => { _signingIn = true; }));
                actions.CloseComponent();
                // Returning here skips the office button. That button is only offered on the
                // Offices tab, so the two never compete.
                return;
            }
            if (_viewer is { CanManageOffices: true } && _tab == "offices")
            {
                actions.OpenComponent<DsButtonPrimary>(12);
                actions.AddComponentParameter(13, "Size", "band");
                actions.AddComponentParameter(14, "Label", "Add an office");
                actions.AddComponentParameter(15, "OnClick", EventCallback.Factory.Create(this, AddOffice));
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();

        // With one tab or none, the strip would offer no choice, so it is left out.
        if (_viewer is { } viewer && VisitorsCentreRules.TabsFor(viewer, _modules).Count > 1)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "centre-strip");
            builder.OpenComponent<DsTabBar>(18);
            builder.AddComponentParameter(19, "Label", "Visitors centre");
            builder.AddComponentParameter(20, "Tabs", StripTabs);
            builder.AddComponentParameter(21, "Value", _tab);
            builder.AddComponentParameter(22, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(23, "div");
        builder.AddAttribute(24, "class", "centre-body");
        // A failure is checked before loading, so a failed first load shows its error and retry
        // rather than an endless spinner.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(25);
            builder.AddComponentParameter(26, "Title", "The Visitors centre did not load");
            builder.AddComponentParameter(27, "Message", failure);
            builder.AddAttribute(28, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(29, "button");
                retry.AddAttribute(30, "class", "pctl");
                retry.AddAttribute(31, "type", "button");
                retry.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _viewer is null ? OnInitializedAsync() : LoadAsync()));
                retry.AddContent(33, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_viewer is null || _offices is null)
        {
            builder.OpenComponent<DsStateLoading>(34);
            builder.AddComponentParameter(35, "Label", "Loading the visitor log");
            builder.CloseComponent();
        }
        else
        {
            if (_action is { } action)
            {
                builder.OpenElement(36, "p");
                builder.AddAttribute(37, "class", "vi-action");
                builder.AddAttribute(38, "role", "status");
                builder.AddContent(39, action);
                builder.CloseElement();
            }
            switch (_tab)
            {
                case "onsite":
                    builder.OpenComponent<VisitorsOnSitePane>(40);
                    builder.AddComponentParameter(41, "OnSite", _onSite);
                    builder.AddComponentParameter(42, "Offices", _offices);
                    builder.AddComponentParameter(43, "OfficeKey", _officeKey);
                    builder.AddComponentParameter(44, "OfficeKeyChanged", EventCallback.Factory.Create<string>(this, SetOffice));
                    builder.AddComponentParameter(45, "CanManage", _viewer.CanManageLog);
                    builder.AddComponentParameter(46, "OnSignedOut", EventCallback.Factory.Create<VisitorLogEntryDto>(this, SignedOutAsync));
                    builder.CloseComponent();
                    break;
                case "rollcall":
                    builder.OpenComponent<VisitorsRollCallPane>(47);
                    builder.AddComponentParameter(48, "OnSite", _onSite);
                    builder.AddComponentParameter(49, "Offices", _offices);
                    builder.AddComponentParameter(50, "OfficeKey", _officeKey);
                    builder.AddComponentParameter(51, "OfficeKeyChanged", EventCallback.Factory.Create<string>(this, SetOffice));
                    builder.AddComponentParameter(52, "ReadAt", _readAt);
                    builder.CloseComponent();
                    break;
                case "history":
                    builder.OpenComponent<VisitorsHistoryPane>(53);
                    builder.AddComponentParameter(54, "Offices", _offices);
                    builder.CloseComponent();
                    break;
                case "offices":
                    builder.OpenComponent<VisitorsOfficesPane>(55);
                    builder.AddComponentParameter(56, "Offices", _detail);
                    builder.AddComponentParameter(57, "Roles", _roles);
                    builder.AddComponentParameter(58, "Failure", _detailFailure);
                    builder.AddComponentParameter(59, "OnRetry", EventCallback.Factory.Create(this, LoadOfficesAsync));
                    builder.AddComponentParameter(60, "Editing", _editing);
                    builder.AddComponentParameter(61, "EditingChanged", EventCallback.Factory.Create<int?>(this, (int? e) => { _editing = e; }));
                    builder.AddComponentParameter(62, "OnChanged", EventCallback.Factory.Create<string>(this, OfficesChangedAsync));
                    builder.CloseComponent();
                    break;
            }
        }
        builder.CloseElement();

        if (_signingIn && _offices is { } offices)
        {
            builder.OpenComponent<VisitorSignInDrawer>(63);
            builder.AddComponentParameter(64, "Offices", offices);
            // The drawer starts on the office the board is pinned to.
            builder.AddComponentParameter(65, "OfficeId", VisitorsCentreRules.OfficeOf(_officeKey));
            builder.AddComponentParameter(66, "OnClose", EventCallback.Factory.Create(this, () => { _signingIn = false; }));
            builder.AddComponentParameter(67, "OnSignedIn", EventCallback.Factory.Create<VisitorLogEntryDto>(this, SignedInAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>The header's line: how many are on site, and how many need help.</summary>
    private string MetaLine
    {
        get
        {
            if (_viewer is null) return "Reception's desk for the visitor log";
            if (!_viewer.CanView) return "Set up each office's kiosk";
            // The header counts every office, whatever the board is pinned to.
            var onSite = VisitorsCentreRules.AtOffice(_onSite, null);
            var help = VisitorsCentreRules.NeedHelpLine(onSite.Count(e => e.NeedsAssistance));
            return VisitorsCentreRules.OnSiteLine(onSite.Count) + (help is null ? "" : " · " + help);
        }
    }

    /// <summary>
    /// Only the on-site and offices tabs carry a count; the others pass null.
    /// </summary>
    private IReadOnlyList<DsTabBar.Tab> StripTabs =>
        _viewer is not { } viewer
            ? new List<DsTabBar.Tab>()
            : VisitorsCentreRules.TabsFor(viewer, _modules).Select(t => new DsTabBar.Tab(
                t.Item1,
                t.Item2,
                t.Item1 == "onsite"
                    ? VisitorsCentreRules.AtOffice(_onSite, null).Count.ToString("N0")
                    : t.Item1 == "offices" && _offices is { } offices ? offices.Count.ToString("N0") : null,
                null, false, false, null, false, false)).ToList();

    protected override async Task OnInitializedAsync()
    {
        // A member's own profile answers the screen's rights; an admin holds every one.
        if (Auth.UserAccountId is not { } userId) { Nav.NavigateTo("/", forceLoad: false); return; }

        // Registered once, so the freshness pill can ask for the board to be read again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        try
        {
            var permissions = await Api.GetCurrentUserPermissionsAsync();
            var administrator = permissions.IsAdministrator;
            // Reception is narrowed to the tenancy's surfaces, the administrator too.
            _modules = Raldalio.Client.Modules.ModuleSurfaces.SetOf(permissions);

            var viewer = VisitorsViewer.For(administrator, permissions.HasPermission, _modules);
            // The viewer is built first but assigned only after the check passes. While _viewer
            // stays null, LoadAsync and every action return early.
            if (!VisitorsCentreRules.Reveals(administrator, permissions.HasPermission, _modules))
            {
                _failure = "You do not hold a visitor log permission.";
                return;
            }

            _viewer = viewer;
            _tab = VisitorsCentreRules.Pick(viewer, TabQuery, _modules);
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); return; }

        // Loading happens outside the try above, so a permission failure has already returned and
        // never reaches the load.
        await LoadAsync();

        // A link to "sign someone in" opens the form once the offices have
        // loaded to pick between; the desk opens from the band.
        if (DoQuery == "sign-in" && _viewer is { CanManageLog: true } && _tab == "onsite" &&
            _offices is { Count: > 0 })
            _signingIn = true;

        if (!_disposed) StartPolling();
    }

    /// <summary>
    /// The freshness pill's refresh: re-read the board and render it again.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The pill may call in from outside a render, so the render is marshalled through
        // InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        if (_viewer is null) return;
        _failure = null;
        try
        {
            // Both requests start before either is awaited, so the two reads overlap. When the
            // viewer cannot view the log, the board is an empty list rather than a request.
            var officesTask = VisitorLogApi.GetVisitorOfficesAsync(Api);
            var onSiteTask = _viewer.CanView
                ? VisitorLogApi.GetVisitorsOnSiteAsync(Api)
                : Task.FromResult(new List<VisitorLogEntryDto>());
            _offices = await officesTask;
            _onSite = await onSiteTask;
            // The read time is stamped only after both reads succeed, so the roll call never
            // claims an age for data that failed to load.
            _readAt = DateTime.UtcNow;
            _freshnessSource?.Loaded();
            // An office still on can lapse (deactivated, or its kiosk taken
            // away): the pin cannot name one no kiosk can reach any longer.
            var pinned = VisitorsCentreRules.OfficeOf(_officeKey);
            // For example, a board pinned to an office that the new list no longer contains falls
            // back to "all" instead of filtering to nothing.
            if (pinned is { } id && !_offices.Any(o => o.Id == id)) _officeKey = "all";
        }
        catch (Exception ex)
        {
            // With no offices yet, there is nothing to show, so the whole centre shows the error
            // and its retry. After a successful load, the last board stays and only the action
            // line reports the failure.
            if (_offices is null) _failure = ex.ToUserMessage();
            else _action = "The list was not read again: " + ex.ToClause();
        }

        // The Offices tab keeps its own load: opening it is enough to refresh.
        if (_tab == "offices") await LoadOfficesAsync();
    }

    /// <summary>
    /// The board is read and allowed to fail on its own: a poll that lost the
    /// link keeps what it last showed, and this read does not mark the
    /// freshness pill as loaded.
    /// </summary>
    private async Task ReadOnSiteAsync()
    {
        if (_viewer is not { CanView: true }) return;
        try
        {
            var nowOnSite = await VisitorLogApi.GetVisitorsOnSiteAsync(Api);
            _onSite = nowOnSite;
            _readAt = DateTime.UtcNow;
            _action = null;
            // No Loaded() here: the board's read is not the freshness pill's question.
        }
        catch
        {
            // Keeps what it last showed; the feed says reconnecting or offline for itself.
        }
        // A poll reaches here through InvokeAsync, where nothing re-renders on its own, so the
        // render is asked for explicitly, even after a failed read.
        StateHasChanged();
    }

    private async Task LoadOfficesAsync()
    {
        if (_viewer is not { CanManageOffices: true }) return;
        _detailFailure = null;
        try
        {
            var detailTask = VisitorLogApi.GetVisitorOfficeDetailAsync(Api);
            // The offices pane picks roles by name, so the offices tab reads them too.
            var rolesTask = Api.GetRoleNamesAsync();
            _detail = await detailTask;
            _roles = await rolesTask;
        }
        catch (Exception ex) { _detailFailure = ex.ToUserMessage(); }
    }

    private async Task SetTab(string key)
    {
        // Records the tab left and the tab shown, before it changes.
        NavigationTracker.TabShown(Provider, "/visitors", _tab, key);
        _tab = key;
        _action = null;
        // The detail is read lazily on first visit and kept afterwards. Later reloads come from
        // the pane's retry, a save, or LoadAsync while this tab is shown.
        if (key == "offices" && _detail is null) await LoadOfficesAsync();
    }

    private void SetOffice(string key) => _officeKey = key;

    /// <summary>A new office: open the editor on an empty form.</summary>
    private void AddOffice() => _editing = 0;

    /// <summary>
    /// An office was saved: refresh both, because a rename changes the rooms
    /// the desks pick from.
    /// </summary>
    private async Task OfficesChangedAsync(string done)
    {
        _action = done;
        await LoadAsync();
        // LoadAsync already reloads the offices detail while the Offices tab is shown. This call
        // covers the other tabs, so the detail is never read twice.
        if (_tab != "offices") await LoadOfficesAsync();
    }

    private async Task SignedInAsync(VisitorLogEntryDto entry)
    {
        _signingIn = false;
        var done = entry.HostAlerted
            ? $"{entry.FullName} is signed in, and {entry.HostName} has been told."
            : $"{entry.FullName} is signed in. {entry.HostName} could not be told in Raldalio: let them know.";
        await ReadOnSiteAsync();
        _action = done;
    }

    private async Task SignedOutAsync(VisitorLogEntryDto entry)
    {
        await ReadOnSiteAsync();
        _action = $"{entry.FullName} is signed out.";
    }

    /// <summary>How often the roster tabs read the board again.</summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(30);

    /// <summary>The board is live: a reception desk should see someone signed in, and a sign-out, without a reload.</summary>
    private void StartPolling()
    {
        // Any earlier loop is cancelled first, so at most one poll runs per component.
        StopPolling();
        var cts = new CancellationTokenSource();
        _poll = cts;
        // The loop runs off the render thread and is stopped only through the token. It reaches
        // the component through InvokeAsync, so each read runs on the renderer's context.
        _ = Task.Run(async () =>
        {
            try
            {
                while (!cts.IsCancellationRequested)
                {
                    // The wait comes first, so the first poll lands 30 seconds after the initial
                    // load rather than repeating it. Cancelling during the wait throws
                    // OperationCanceledException, which ends the loop quietly below.
                    await Task.Delay(PollInterval, cts.Token);
                    // Only the roster tabs use the on-site list. History and Offices skip the
                    // read, but the loop keeps ticking so the reads resume as soon as a roster tab
                    // is shown again.
                    if (_tab is "onsite" or "rollcall")
                        await PollTurns.WhenReachableAsync(Connection,
                            () => InvokeAsync(ReadOnSiteAsync));
                }
            }
            catch (OperationCanceledException) { }
        }, cts.Token);
    }

    private void StopPolling()
    {
        // The order matters: cancel the token before disposing its source, then drop the reference
        // so a second StopPolling does nothing.
        _poll?.Cancel();
        _poll?.Dispose();
        _poll = null;
    }

    private CancellationTokenSource? _poll;
    private bool _disposed;

    public void Dispose()
    {
        _disposed = true;
        // Stopping the poll here keeps the loop from calling into a component that has left the
        // page. Disposing the freshness source removes this screen's refresh from the pill.
        StopPolling();
        _freshnessSource?.Dispose();
    }
}
