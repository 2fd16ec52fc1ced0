using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Client.Export;
using EvtaRel.UI.Admin.Workflows;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;
using Raldalio.Client.Teams;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The Admin centre: workforce administration in tabs, with edits made in drawers.
///
/// <para>
/// <b>WHICH TABS OPEN.</b> The tabs are <c>AdminCentreRules.TabsFor</c>'s answer
/// for the viewer's permissions. An administrator holds every permission.
/// </para>
///
/// <para>
/// <b>WHAT THE TABS SHOW.</b> Each mounted pane is handed the same permission
/// predicate, and that pane decides which rows it accepts and which buttons it
/// draws. The centre itself decides only which tabs to <i>offer</i>.
/// </para>
///
/// <para>
/// <b>ONLY A VISITED TAB LOADS.</b> A tab is mounted only once it has been
/// visited. After that it stays mounted while hidden, so switching back keeps
/// its state.
/// </para>
/// </summary>
[Layout(typeof(AppLayout))]
[Route("/admin")]
public class AdminCentre : ComponentBase, IDisposable
{
    /// <summary>The tab to open, from a deep link.</summary>
    [SupplyParameterFromQuery(Name = "tab")] public string? TabQuery { get; set; }

    /// <summary>Position to select when the Positions tab opens.</summary>
    [SupplyParameterFromQuery(Name = "position")] public int? PositionQuery { get; set; }

    /// <summary>Positions view to open with, when given.</summary>
    [SupplyParameterFromQuery(Name = "view")] public string? ViewQuery { get; set; }

    /// <summary>Access request to land on in the Positions tab, when given.</summary>
    [SupplyParameterFromQuery(Name = "request")] public int? RequestQuery { get; set; }

    /// <summary>Permissions mode the Positions tab opens with, when given.</summary>
    [SupplyParameterFromQuery(Name = "mode")] public string? ModeQuery { get; set; }

    /// <summary>Permissions key the Positions tab opens on, when given.</summary>
    [SupplyParameterFromQuery(Name = "key")] public string? KeyQuery { get; set; }

    [Inject] private ViewAsState ViewAs { get; set; } = default!;
    [Inject] private IFileOpener Files { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private SessionTrail Trail { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    private IReadOnlyList<AdminTabItem> _tabs = Array.Empty<AdminTabItem>();
    private readonly HashSet<AdminTab> _visited = [];
    private readonly Dictionary<AdminTab, int?> _counts = [];

    private bool _loading = true;
    private readonly TeamScopeTabs _teams = new();
    private Func<string, bool> _holds = _ => false;

    /// <summary>The viewer's role rank, handed to the Positions pane.</summary>
    private int _viewerRank = 10000;
    private KeptLoad? _keptScope;

    // Bumped after a drawer saves and after a view-as flip. Every pane is handed
    // it, so a change makes the panes read their data again.
    private int _version;

    /// <summary>Whether the viewer is an administrator. It is handed to the Positions pane.</summary>
    private bool _viewerIsAdministrator;

    /// <summary>The viewer's role name. Null until the permissions have been read.</summary>
    private string? _viewerRoleName;

    /// <summary>Whether the viewer may decide pending access requests.</summary>
    private bool _decidesRequests;

    AdminTab _tab;

    // The Logins pane's counts, carried up from LoginsPane.
    private LoginCounts _loginCounts;
    private string? _error;

    // One banner for every pane. It clears when the tab, the team scope or the
    // drawer changes, so a message about the old list does not sit over the new one.
    private string? _action;

    // The centre holds references to the child panes so the export can ask the
    // open one for its list.
    private LoginsPane? _logins;
    private DevicesPane? _devices;
    private PositionsPane? _positions;

    // The live Positions view. The band's Add follows it: "Add position" on the
    // first view, "Add a tier" on the tier views.
    private PositionsView _positionsView;
    private ReferencePane? _reference;
    private AccessHistoryPane? _history;
    private SettingsPane? _settings;
    private ModulesTab? _modulesTab;
    private OfflinePane? _offline;
    private AdminWorkflow? _workflow;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost");

        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "admin");
        builder.AddComponentParameter(4, "Title", "Admin");
        builder.AddComponentParameter(5, "Meta", SecondLine);
        builder.AddComponentParameter(6, "Actions", (RenderFragment)RenderActions);
        builder.CloseComponent();

        if (AdminCentreRules.ShowStrip(_tabs, _tab))
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "centre-strip");
            builder.OpenComponent<DsTabBar>(24);
            builder.AddComponentParameter(25, "Label", "Admin centre");
            builder.AddComponentParameter(26, "Tabs", BarTabs);
            builder.AddComponentParameter(27, "Value", CurrentRouteKey);
            builder.AddComponentParameter(28, "ValueChanged", EventCallback.Factory.Create<string>(this, PickTab));
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "centre-body");
        if (_error is { } error)
        {
            builder.OpenComponent<DsStateInlineError>(31);
            builder.AddComponentParameter(32, "Title", "The Admin centre could not open");
            builder.AddComponentParameter(33, "Message", error);
            builder.AddComponentParameter(34, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(35, "button");
                retry.AddAttribute(36, "class", "pctl");
                retry.AddAttribute(37, "type", "button");
                retry.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
                retry.AddContent(39, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_loading)
        {
            builder.OpenElement(40, "div");
            builder.AddAttribute(41, "class", "app-pad");
            builder.OpenComponent<DsStateLoading>(42);
            builder.AddComponentParameter(43, "Lines", 5);
            builder.AddComponentParameter(44, "Label", "Opening the Admin centre");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Each pane's sequence base leaves room for RenderPane's six offsets. For example
            // Logins uses 45 to 50 and Devices starts at 62, so the sequences never overlap.
            if (_visited.Contains(AdminTab.Logins)) RenderPane(builder, 45, AdminTab.Logins, LoginsContent);
            if (_visited.Contains(AdminTab.Devices)) RenderPane(builder, 62, AdminTab.Devices, DevicesContent);
            if (_visited.Contains(AdminTab.Positions)) RenderPane(builder, 79, AdminTab.Positions, PositionsContent);
            if (_visited.Contains(AdminTab.Reference)) RenderPane(builder, 101, AdminTab.Reference, ReferenceContent);
            if (_visited.Contains(AdminTab.Offline)) RenderPane(builder, 112, AdminTab.Offline, OfflineContent);
            if (_visited.Contains(AdminTab.History)) RenderPane(builder, 121, AdminTab.History, HistoryContent);
            if (_visited.Contains(AdminTab.Modules)) RenderPane(builder, 133, AdminTab.Modules, ModulesContent);
            if (_visited.Contains(AdminTab.Settings)) RenderPane(builder, 141, AdminTab.Settings, SettingsContent);
        }
        builder.CloseElement();

        builder.OpenComponent<DsWorkflowDrawer>(151);
        builder.AddComponentParameter(152, "Workflow", (WfWorkflow?)_workflow);
        builder.AddComponentParameter(153, "ChildContent", (RenderFragment)RenderDrawerBody);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>The header's buttons: export, the Positions Add, and the test person.</summary>
    private void RenderActions(RenderTreeBuilder builder)
    {
        // The export menu is hidden when no tab is offered, which is the case in the no-permission
        // error state.
        if (_tabs.Count > 0)
        {
            builder.OpenComponent<DsExportMenu>(7);
            builder.AddComponentParameter(8, "Fallback", TabExport);
            builder.CloseComponent();
        }

        if (AdminCentreRules.ShowAddPosition(_tab) && _holds("TENANT_ADMIN_MANAGE_ROLES"))
        {
            if (_positionsView == PositionsView.List)
            {
                builder.OpenComponent<DsButtonPrimary>(9);
                builder.AddComponentParameter(10, "Size", "band");
                builder.AddComponentParameter(11, "Label", "Add position");
                builder.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, AddPositionAsync));
                builder.AddComponentParameter(13, "data-tour", "admin-add-position");
                builder.CloseComponent();
            }
            else if (_positionsView is PositionsView.NoteTiers or PositionsView.ApprovalTiers)
            {
                builder.OpenComponent<DsButtonPrimary>(14);
                builder.AddComponentParameter(15, "Size", "band");
                builder.AddComponentParameter(16, "Label", "Add a tier");
                // Add a tier is ignored while the pane reference is still null.
                builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create(this, () => _positions?.AddTier()));
                builder.CloseComponent();
            }
        }

        if (AdminCentreRules.ShowMakeTestPerson(_tab, _holds))
        {
            builder.OpenComponent<DsButtonPrimary>(18);
            builder.AddComponentParameter(19, "Size", "band");
            builder.AddComponentParameter(20, "Label", "Make a test person");
            builder.AddComponentParameter(21, "OnClick", EventCallback.Factory.Create(this, MakeTestPersonAsync));
            builder.CloseComponent();
        }
    }

    /// <summary>One tab's pane, shown while its tab is open and hidden otherwise.</summary>
    private void RenderPane(RenderTreeBuilder builder, int sequence, AdminTab tab, RenderFragment content)
    {
        builder.OpenElement(sequence, "div");
        builder.AddAttribute(sequence + 1, "class", "centre-pane");
        // Hidden panes stay in the tree with display:none instead of being removed, which keeps
        // their component state and loaded data.
        builder.AddAttribute(sequence + 2, "style", "display:" + Show(tab));
        builder.OpenElement(sequence + 3, "div");
        builder.AddAttribute(sequence + 4, "class", "tm-body");
        builder.AddContent(sequence + 5, content);
        builder.CloseElement();
        builder.CloseElement();
    }

    private RenderFragment LoginsContent => builder =>
    {
        builder.OpenComponent<LoginsPane>(0);
        builder.AddComponentParameter(1, "Version", _version);
        builder.AddComponentParameter(2, "Holds", _holds);
        builder.AddComponentParameter(3, "Scope", ScopeOf("logins"));
        builder.AddComponentParameter(4, "TeamMenu", TeamMenuFor("logins"));
        builder.AddComponentParameter(5, "TeamLabel", LabelOf("logins"));
        builder.AddComponentParameter(6, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnCount(AdminTab.Logins, c)));
        builder.AddComponentParameter(7, "LoginCountsChanged", EventCallback.Factory.Create<LoginCounts>(this, OnLoginCounts));
        builder.AddComponentParameter(8, "OnFlow", EventCallback.Factory.Create<AdminWorkflow>(this, Mount));
        builder.AddComponentParameter(9, "OnOpenProfile", EventCallback.Factory.Create<int>(this, OpenProfile));
        builder.AddComponentParameter(10, "OnOpenHistory", OpenHistory);
        // The reference is kept only so that Export and the band buttons can call into the pane.
        // It stays null until the pane's tab has been visited.
        builder.AddComponentReferenceCapture(11, pane => _logins = (LoginsPane)pane);
        builder.CloseComponent();
    };

    private RenderFragment DevicesContent => builder =>
    {
        builder.OpenComponent<DevicesPane>(0);
        builder.AddComponentParameter(1, "Version", _version);
        builder.AddComponentParameter(2, "Holds", _holds);
        // Only the Devices pane is told whether it is on screen. The other panes stay mounted
        // while hidden and are not told.
        builder.AddComponentParameter(3, "IsVisible", _tab == AdminTab.Devices);
        builder.AddComponentParameter(4, "Scope", ScopeOf("devices"));
        builder.AddComponentParameter(5, "TeamMenu", TeamMenuFor("devices"));
        builder.AddComponentParameter(6, "TeamLabel", LabelOf("devices"));
        builder.AddComponentParameter(7, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnCount(AdminTab.Devices, c)));
        builder.AddComponentParameter(8, "OnFlow", EventCallback.Factory.Create<AdminWorkflow>(this, Mount));
        builder.AddComponentParameter(9, "OnOpenProfile", EventCallback.Factory.Create<int>(this, OpenProfile));
        builder.AddComponentParameter(10, "OnOpenHistory", OpenHistory);
        builder.AddComponentReferenceCapture(11, pane => _devices = (DevicesPane)pane);
        builder.CloseComponent();
    };

    private RenderFragment PositionsContent => builder =>
    {
        builder.OpenComponent<PositionsPane>(0);
        builder.AddComponentParameter(1, "Version", _version);
        builder.AddComponentParameter(2, "Holds", _holds);
        builder.AddComponentParameter(3, "ViewerRank", _viewerRank);
        builder.AddComponentParameter(4, "ViewerIsAdministrator", _viewerIsAdministrator);
        builder.AddComponentParameter(5, "ViewerRoleName", _viewerRoleName);
        builder.AddComponentParameter(6, "OnOpenProfile", EventCallback.Factory.Create<int>(this, OpenProfile));
        builder.AddComponentParameter(7, "Preselect", PositionQuery);
        builder.AddComponentParameter(8, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnCount(AdminTab.Positions, c)));
        builder.AddComponentParameter(9, "OnFlow", EventCallback.Factory.Create<AdminWorkflow>(this, Mount));
        builder.AddComponentParameter(10, "DecidesRequests", _decidesRequests);
        builder.AddComponentParameter(11, "InitialView", ViewQuery);
        builder.AddComponentParameter(12, "RequestPreselect", RequestQuery);
        builder.AddComponentParameter(13, "PermissionsMode", ModeQuery);
        builder.AddComponentParameter(14, "PermissionsKey", KeyQuery);
        builder.AddComponentParameter(15, "ViewChanged", EventCallback.Factory.Create<PositionsView>(this, OnPositionsView));
        builder.AddComponentReferenceCapture(16, pane => _positions = (PositionsPane)pane);
        builder.CloseComponent();
    };

    private RenderFragment ReferenceContent => builder =>
    {
        builder.OpenComponent<ReferencePane>(0);
        builder.AddComponentParameter(1, "Version", _version);
        builder.AddComponentParameter(2, "Holds", _holds);
        builder.AddComponentParameter(3, "OnFlow", EventCallback.Factory.Create<AdminWorkflow>(this, Mount));
        builder.AddComponentParameter(4, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnCount(AdminTab.Reference, c)));
        builder.AddComponentReferenceCapture(5, pane => _reference = (ReferencePane)pane);
        builder.CloseComponent();
    };

    private RenderFragment OfflineContent => builder =>
    {
        builder.OpenComponent<OfflinePane>(0);
        builder.AddComponentParameter(1, "Version", _version);
        builder.AddComponentParameter(2, "Holds", _holds);
        builder.AddComponentReferenceCapture(3, pane => _offline = (OfflinePane)pane);
        builder.CloseComponent();
    };

    private RenderFragment HistoryContent => builder =>
    {
        builder.OpenComponent<AccessHistoryPane>(0);
        builder.AddComponentParameter(1, "Version", _version);
        builder.AddComponentParameter(2, "Scope", ScopeOf("history"));
        builder.AddComponentParameter(3, "TeamMenu", TeamMenuFor("history"));
        builder.AddComponentParameter(4, "TeamLabel", LabelOf("history"));
        builder.AddComponentParameter(5, "CountChanged", EventCallback.Factory.Create<int?>(this, c => OnCount(AdminTab.History, c)));
        builder.AddComponentReferenceCapture(6, pane => _history = (AccessHistoryPane)pane);
        builder.CloseComponent();
    };

    private RenderFragment ModulesContent => builder =>
    {
        builder.OpenComponent<ModulesTab>(0);
        builder.AddComponentParameter(1, "Version", _version);
        builder.AddComponentReferenceCapture(2, pane => _modulesTab = (ModulesTab)pane);
        builder.CloseComponent();
    };

    private RenderFragment SettingsContent => builder =>
    {
        builder.OpenComponent<SettingsPane>(0);
        builder.AddComponentParameter(1, "Version", _version);
        builder.AddComponentParameter(2, "Holds", _holds);
        builder.AddComponentReferenceCapture(3, pane => _settings = (SettingsPane)pane);
        builder.CloseComponent();
    };

    /// <summary>The open drawer's body, chosen by the kind of workflow mounted.</summary>
    private void RenderDrawerBody(RenderTreeBuilder builder)
    {
        switch (_workflow)
        {
            case LoginEditWorkflow flow: RenderFlow<LoginEditBody>(builder, 154, flow); break;
            case LoginRecoveryWorkflow flow: RenderFlow<LoginRecoveryBody>(builder, 156, flow); break;
            case PhoneRemoveWorkflow flow: RenderFlow<PhoneRemoveBody>(builder, 158, flow); break;
            case SessionRevokeWorkflow flow: RenderFlow<SessionRevokeBody>(builder, 160, flow); break;
            case PositionEditorWorkflow flow: RenderFlow<PositionEditorBody>(builder, 162, flow); break;
            case PositionMoveWorkflow flow: RenderFlow<PositionMoveBody>(builder, 164, flow); break;
            case PositionDeleteWorkflow flow: RenderFlow<PositionDeleteBody>(builder, 166, flow); break;
            case ReferenceAddWorkflow flow: RenderFlow<ReferenceAddBody>(builder, 168, flow); break;
            case ReferenceRenameWorkflow flow: RenderFlow<ReferenceRenameBody>(builder, 170, flow); break;
            case ReferenceRetireWorkflow flow: RenderFlow<ReferenceRetireBody>(builder, 172, flow); break;
            case ReferenceSuccessorWorkflow flow: RenderFlow<ReferenceSuccessorBody>(builder, 174, flow); break;
            case ReferenceSettingWorkflow flow: RenderFlow<ReferenceSettingBody>(builder, 176, flow); break;
            case ReferenceAssessmentWorkflow flow: RenderFlow<ReferenceAssessmentBody>(builder, 178, flow); break;
            case TestPersonWorkflow flow: RenderFlow<TestPersonBody>(builder, 180, flow); break;
        }
    }

    private static void RenderFlow<TBody>(RenderTreeBuilder builder, int sequence, object flow) where TBody : IComponent
    {
        builder.OpenComponent<TBody>(sequence);
        builder.AddComponentParameter(sequence + 1, "Flow", flow);
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // A visitor who is not signed in is sent to the root page before the centre subscribes to
        // view-as changes or loads anything.
        if (Auth.UserAccountId is null)
        {
            Nav.NavigateTo("/");
            return;
        }

        // A view-as flip changes whose permissions the centre reads, so the
        // centre loads again.
        ViewAs.Changed += OnViewAsChanged;

        await LoadAsync();
    }

    /// <summary>
    /// The event may be raised off the renderer's context, so the work is marshalled through
    /// InvokeAsync.
    /// </summary>
    private void OnViewAsChanged() => InvokeAsync(async () =>
    {
        // Close first. A drawer open over the centre belongs to the person who
        // was being seen.
        OnWorkflowClosed();
        // _version is bumped after the reload, so panes re-read their data with the new viewer's
        // predicate rather than the old one.
        await ReloadAsync();
        _version++;
        StateHasChanged();
    });

    /// <summary>
    /// Unsubscribing stops the shared ViewAsState from holding on to this component after it is
    /// disposed.
    /// </summary>
    public void Dispose() => ViewAs.Changed -= OnViewAsChanged;

    private async Task ReloadAsync()
    {
        _error = null;
        _loading = true;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            var permissions = await Api.GetCurrentUserPermissionsAsync();

            // Administrator is the centre's one bypass. It opens every tab
            // without holding each tab's permission.
            var allAccess = permissions.IsAdministrator;
            // The predicate closes over this load's permissions, so a later reload swaps in a new
            // predicate rather than changing the old one. Panes handed the old one see the new one
            // on the next render.
            _holds = key => allAccess || permissions.HasPermission(key);
            _viewerRank = permissions.RoleRank;
            _viewerIsAdministrator = allAccess;
            // CanSeeAll is set before the scope loads, so the team menus are filled with the right
            // reach from the start.
            _teams.CanSeeAll = allAccess || permissions.HasPermission("TEAMS_MANAGE");
            // Deliberately not awaited. The tabs can open while the team scope is still loading,
            // and LoadScopeAsync re-renders the centre itself when the scope arrives.
            _ = LoadScopeAsync();

            _viewerRoleName = permissions.RoleName;
            _decidesRequests = permissions.DecidesAccessRequests;

            // An administrator gets every tab through allAccess even where HasPermission alone
            // would say no.
            _tabs = AdminCentreRules.TabsFor(allAccess, permissions.HasPermission, permissions.DecidesAccessRequests, null);

            _loading = false;
            // No tab means no administration permission. This is shown as an error so that SetTab
            // never runs with an empty list, where _tabs[0] would throw.
            if (_tabs.Count == 0)
            {
                _error = "You do not hold any administration permission, so there is nothing in this centre for you to open.";
                return;
            }

            // A known tab in the query opens that tab. An unknown tab falls back to
            // the first visible one.
            var q = TabQuery;
            // An empty tab query counts as no query. A route key that matches no offered tab gives
            // null here and falls back to the first tab, which also covers a tab the viewer may
            // not use.
            var tab = q is not null && q.Length > 0 ? _tabs.FirstOrDefault(t => t.RouteKey == q) : null;
            SetTab((tab?.Key) ?? _tabs[0].Key);
        }
        catch (Exception ex)
        {
            // _loading is cleared on failure as well, so the error panel shows in place of a
            // loader that never ends.
            _loading = false;
            _error = ex.ToUserMessage();
        }
    }

    /// <summary>Opens a tab, mounts its pane on the first visit, and records the tab in the session trail.</summary>
    private void SetTab(AdminTab tab)
    {
        _tab = tab;
        _action = null;
        // Adding to _visited mounts the pane on the next render. Panes are never removed from it,
        // so a visited tab keeps its state while hidden.
        _visited.Add(tab);

        // Changing tab changes the route, so Back and a shared link both land
        // where the person is.
        SyncRoute(tab);
        // The tab may be missing from _tabs after a reload with fewer permissions. In that case
        // nothing is written to the trail.
        var meta = _tabs.FirstOrDefault(t => t.Key == tab);
        if (meta is not null)
            Trail.Record(new("admin/" + meta.RouteKey, meta.Label, TrailKind.Place, "Admin", meta.Label, null, DateTimeOffset.Now, "/admin?tab=" + meta.RouteKey));
    }

    /// <summary>
    /// Keeps <c>tab</c> in the route in step with the open tab. The route is
    /// replaced rather than pushed, so Back leaves the centre instead of stepping
    /// through its tabs.
    /// </summary>
    private void SyncRoute(AdminTab tab)
    {
        // First throws if the tab is not in _tabs. Callers only pass keys taken from _tabs.
        var route = _tabs.First(t => t.Key == tab).RouteKey;
        var q = TabQuery;
        // The route already shows this tab when the query names it, or when the query is empty and
        // this is the first tab. Skipping then avoids a navigation that would only re-render the
        // same place.
        if ((q is { Length: > 0 } ? TabQuery : _tabs[0].RouteKey) == route) return;

        // The first tab is written as a bare "/admin", so a link without a tab and a link to the
        // first tab read the same.
        Nav.NavigateTo(tab == _tabs[0].Key ? "/admin" : $"/admin?tab={route}",
                       forceLoad: false, replace: true);
    }

    private void OnCount(AdminTab tab, int? visible)
    {
        _counts[tab] = visible;
        StateHasChanged();
    }

    private void OnLoginCounts(LoginCounts counts)
    {
        _loginCounts = counts;
        StateHasChanged();
    }

    private void OnPositionsView(PositionsView view)
    {
        _positionsView = view;
        StateHasChanged();
    }

    /// <summary>
    /// Loads the remembered team scope for the centre's team menus, then starts
    /// the tabs with the person's preference for keeping them together.
    /// </summary>
    private async Task LoadScopeAsync()
    {
        // The KeptLoad is made once and reused across reloads by the ??= assignment.
        await KeptTeamScope.LoadAsync(_teams, Api, _keptScope ??= KeptLoad.For(Provider), StateHasChanged);

        // GetService returns null when the preferences are not registered, and the tabs then start
        // kept apart.
        PersonalPreferences? preferences = Provider.GetService(typeof(PersonalPreferences)) as PersonalPreferences;
        _teams.Start(0, preferences?.TeamTabsTogether ?? false);
        StateHasChanged();
    }

    /// <summary>
    /// A pick on one of the centre's team menus. There is one menu per tab, so
    /// the keys already belong to a single tab. The shared
    /// <see cref="TeamScopeTabs.Apply"/> files them.
    /// </summary>
    private void ApplyScope(string tab, IReadOnlyList<string> keys)
    {
        _teams.Apply(tab, keys);
        _action = null;
    }

    /// <summary>Opens a person's record.</summary>
    private void OpenProfile(int userId) => Nav.NavigateTo($"/people/{userId}");

    /// <summary>The band's Add position. It hands over to the Positions pane once that pane has mounted.</summary>
    private Task AddPositionAsync()
    {
        _action = null;
        // Before the Positions pane has mounted there is nothing to hand the click to, so the
        // click completes without doing anything.
        return _positions is not null ? _positions.AddAsync() : Task.CompletedTask;
    }

    /// <summary>Hands a drawer to the centre and wires up its Saved and Closed events.</summary>
    private void Mount(AdminWorkflow workflow)
    {
        _action = null;
        // A newly mounted workflow replaces _workflow without unhooking an earlier one. Only
        // OnWorkflowClosed detaches handlers.
        workflow.Saved += OnWorkflowSaved;
        workflow.Closed += OnWorkflowClosed;
        _workflow = workflow;
    }

    private async Task MakeTestPersonAsync()
    {
        // The workflow loads before it is mounted, so the drawer opens already filled.
        var flow = new TestPersonWorkflow(Api);
        await flow.LoadAsync();
        Mount(flow);
    }

    private void OnWorkflowSaved(int? recordId)
    {
        // After a test person is made, the Logins pane opens the new record. This happens only if
        // that pane has been mounted, and only when the save reports an id.
        if (_workflow is TestPersonWorkflow && recordId is { } made && _logins is { } logins)
            _ = InvokeAsync(() => logins.OpenAsync(made));

        // A new version makes every mounted pane read its data again.
        _version++;
        _ = InvokeAsync(StateHasChanged);
    }

    private void OnWorkflowClosed()
    {
        // Unhooking the handlers stops a closed drawer from calling back into the centre. Without
        // it, a later Saved could bump the version or open a record.
        if (_workflow is { } flow)
        {
            flow.Saved -= OnWorkflowSaved;
            flow.Closed -= OnWorkflowClosed;
        }
        _workflow = null;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>The export menu's entry: the open tab's list, written as CSV.</summary>
    private DsExportMenu.Item TabExport => new(
        "The list on this tab",
        DsExportMenu.CentreRun(Export, () =>
        {
            // The pending message is read and then cleared, so the menu shows it once and the
            // header's second line drops it.
            var message = _action;
            _action = null;
            return message;
        }),
        "CSV file",
        "The open tab's list, as the centre has always exported it",
        null,
        false);

    /// <summary>Writes the open tab's list to a CSV file and opens it.</summary>
    private async Task<bool> Export()
    {
        _action = null;
        CsvExport? export = _tab switch
        {
            AdminTab.Logins => _logins?.BuildExport(),
            AdminTab.Devices => _devices?.BuildExport(),
            AdminTab.Positions => _positions?.BuildExport(),
            AdminTab.Reference => _reference?.BuildExport(),
            AdminTab.History => _history?.BuildExport(),
            AdminTab.Settings => _settings?.BuildExport(),
            AdminTab.Offline => _offline?.BuildExport(),
            AdminTab.Modules => _modulesTab?.BuildExport(),
            _ => null,
        };

        // A null export means either the pane has not mounted or, on Reference, no list is picked.
        // The two cases get different messages.
        if (export is null)
        {
            _action = _tab == AdminTab.Reference
                ? "Pick a list first — Export on this tab writes the selected list's values."
                : "That tab has not finished loading, so there is nothing to write yet.";
            return false;
        }

        // An empty list writes no file, so no header-only CSV is produced.
        if (export.RowCount == 0)
        {
            _action = "Nothing to export. This tab is showing no rows.";
            return false;
        }

        try
        {
            // The file name is built from the local time of the export.
            var name = CsvWriter.FileName(export, DateTime.Now);
            await Files.OpenAsync(name, "text/csv", CsvWriter.ToBytes(export));
            // N0 groups the thousands, so 12345 rows reads as "12,345 rows" under an English
            // culture.
            _action = $"{name} — {export.RowCount:N0} rows, written and opened.";
            return true;
        }
        catch (Exception ex)
        {
            _action = "The export could not be written: " + ex.ToUserMessage();
            return false;
        }
    }

    private string Show(AdminTab tab) => _tab == tab ? "flex" : "none";

    /// <summary>The strip's count for a tab. It shows once the pane has reported its rows and is absent before that.</summary>
    private string? CountText(AdminTab tab) => _counts.TryGetValue(tab, out var count) && count is { } c ? c.ToString("N0") : null;

    /// <summary>
    /// The header's second line. A pending action message comes first, then the
    /// loading note, and otherwise the open tab's line with the team scope while
    /// a filter is on.
    /// </summary>
    private string? SecondLine
    {
        get
        {
            // A pending action message takes priority over the loading note and the tab line,
            // until a tab, scope or drawer change clears it.
            if (_action is { } action) return action;
            if (_loading) return "Loading…";

            return AdminCentreRules.SecondLine(_tabs.FirstOrDefault(t => t.Key == _tab), ScopeLabel);
        }
    }

    /// <summary>The open tab's team scope label, while a team filter is on a scopable tab.</summary>
    private string? ScopeLabel =>
        Scopable(_tab) is var tab && tab && _teams.For(TeamTab(_tab)) is { IsEverything: false } state
            ? state.Label("all teams")
            : null;

    /// <summary>The three tabs whose rows follow a team: Logins, Devices and Access history.</summary>
    private static bool Scopable(AdminTab tab) => tab is AdminTab.Logins or AdminTab.Devices or AdminTab.History;

    /// <summary>The team menu key a tab's scope is filed under.</summary>
    private static string TeamTab(AdminTab tab) => tab switch
    {
        AdminTab.Devices => "devices",
        AdminTab.History => "history",
        _ => "logins",
    };

    private IReadOnlyList<string> ScopeOf(string tab) => _teams.For(tab).Scope;
    private string? LabelOf(string tab) => _teams.For(tab).Label("everyone");

    private RenderFragment TeamMenuFor(string tab)
    {
        // The state is captured once, when the fragment is built, so the menu shows what the scope
        // was at that render.
        var state = _teams.For(tab);
        return builder =>
        {
            builder.OpenComponent<DsMenuTeamScope>(0);
            builder.AddComponentParameter(1, "Teams", state.Teams);
            builder.AddComponentParameter(2, "Value", state.Selected);
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<IReadOnlyList<string>>(
                this, keys => ApplyScope(tab, keys)));
            builder.AddComponentParameter(4, "AllCount", state.Headcount);
            builder.AddComponentParameter(5, "CanSeeAll", state.CanSeeAll);
            builder.AddComponentParameter(6, "Note", state.Note);
            builder.AddComponentParameter(7, "Align", "start");
            builder.CloseComponent();
        };
    }

    /// <summary>
    /// The tabs as the tab bar's items, in centre order. Each item's id is the
    /// <c>/admin?tab=</c> key that deep links use.
    /// </summary>
    private IReadOnlyList<DsTabBar.Tab> BarTabs
    {
        get
        {
            var tabs = new List<DsTabBar.Tab>();
            tabs.AddRange(_tabs.Select(t => new DsTabBar.Tab(t.RouteKey, t.Label, CountText(t.Key), t.Icon, false, false, t.Note, false, false)));
            return tabs;
        }
    }

    /// <summary>The open tab's element id.</summary>
    private string? CurrentRouteKey => _tabs.FirstOrDefault(t => t.Key == _tab)?.RouteKey;

    /// <summary>A tab picked on the tab bar.</summary>
    private void PickTab(string routeKey)
    {
        // A route key that matches no offered tab is ignored, and the current tab stays open.
        var hit = _tabs.FirstOrDefault(t => t.RouteKey == routeKey);
        if (hit is not null)
            SetTab(hit.Key);
    }

    /// <summary>
    /// Opens Access history from a pane's row when this centre offers that tab.
    /// Otherwise it is an empty callback.
    /// </summary>
    private EventCallback OpenHistory => AdminCentreRules.LinksToHistory(_tabs) ? EventCallback.Factory.Create(this,
        () => SetTab(AdminTab.History)) : default;
}
