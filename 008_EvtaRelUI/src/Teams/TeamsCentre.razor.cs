using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Modules;
using Raldalio.Client.Teams;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Teams.Workflows;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Teams;

/// <summary>
/// The Teams centre: the hierarchy as a list or an org chart with the selected team's detail
/// beside it, and the Requests, Access, History and Archived tabs. Every team workflow opens in
/// the one drawer, with the detail panel still beside it.
/// </summary>
public partial class TeamsCentre : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private SessionTrail Trail { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    [Inject] private IFileOpener Files { get; set; } = default!;

    [SupplyParameterFromQuery(Name = "tab")]
    public string? TabQuery { get; set; }

    [SupplyParameterFromQuery(Name = "team")]
    public int? TeamQuery { get; set; }

#pragma warning disable CS0618
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
#pragma warning restore CS0618
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// The pill may call from outside the render cycle, so the redraw goes through InvokeAsync.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await ReloadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private TeamsModel _model = new();
    private bool _loading = true;
    private KeptLoad? _kept;
    private string? _error;
    private string? _action;
    private IReadOnlyList<TeamsTabItem> _tabs = [];
    private TeamsTab _tab = TeamsTab.Hierarchy;
    private readonly HashSet<TeamsTab> _visited = [];
    private readonly Dictionary<TeamsTab, int?> _counts = [];
    private bool _createOpen;
    private bool _chartVisited;

    private string _view = "list";
    private int? _selectedId;
    private int _version;
    private string _filter = string.Empty;
    private readonly HashSet<int> _collapsed = [];
    private bool _showArchived;
    private List<TeamListDto>? _archived;
    private bool _archivedLoading;
    private string? _archivedFailure;
    private List<SystemTeamDto>? _systemTeams;
    private SystemTeamDto? _systemTeam;
    private LeaveCoverBoardDto? _covers;
    private KeptLoad? _keptCovers;
    private KeptLoad? _keptCounts;

    private RequestsPane? _requestsPane;
    private AccessPane? _accessPane;
    private TeamHistoryPane? _historyPane;
    private ArchivedPane? _archivedPane;

    /// <summary>
    /// One KeptLoad is resolved on first use and reused for every centre load.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>The chart is showing in the chart view and in the detail opened from it.</summary>
    private bool ChartShowing => _view is "chart" or "chart-detail";

    /// <summary>What the tree shows: the whole hierarchy when the filter is empty, else the paths to its matches.</summary>
    private IReadOnlyList<VisibleTeamNode> VisibleRows =>
        TeamHierarchyRules.Visible(_model.Rows, _filter, _collapsed);

    private IReadOnlyList<DsTabBar.Tab> BarTabs
    {
        get
        {
            var list = new List<DsTabBar.Tab>();
            list.AddRange(_tabs.Select(t => new DsTabBar.Tab(t.RouteKey, t.Label, CountText(t.Key), t.Icon, false, t.IsDanger, t.Note, false, false)));
            return list;
        }
    }

    private string? CurrentRouteKey => _tabs.FirstOrDefault(t => t.Key == _tab)?.RouteKey;

    private void PickTab(string routeKey)
    {
        if (_tabs.FirstOrDefault(t => t.RouteKey == routeKey) is { } found)
            SetTab(found.Key);
    }

    private string Show(TeamsTab tab) => _tab == tab ? "flex" : "none";

    /// <summary>
    /// A tab with no entry, or a null count, shows no badge. Counts use grouped digits, so 1234
    /// shows as "1,234" in an English culture.
    /// </summary>
    private string? CountText(TeamsTab tab) =>
        _counts.TryGetValue(tab, out var count) && count is { } n ? n.ToString("N0") : null;

    /// <summary>The header's second line: the last action's message, else the loading note, else the model's summary.</summary>
    private string? SecondLine => _action ?? (_loading ? "Loading…" : _model.MetaLine);

    protected override async Task OnInitializedAsync()
    {
        // The freshness pill re-runs the whole load.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Without a signed-in account the centre is not reached; without the surface, the account goes to People.
        var account = Auth.UserAccountId;
        if (account is null) { Nav.NavigateTo("/", forceLoad: false); return; }
        try
        {
            var allowed = await Api.GetCurrentUserPermissionsAsync();
            // A user without the Teams surface is sent to People before anything loads.
            if (!TeamCentreRules.Reveals(allowed.IsAdministrator, allowed.HasPermission,
                    ModuleSurfaces.SetOf(allowed)))
            {
                Nav.NavigateTo("/people", forceLoad: false);
                return;
            }
        }
        catch
        {
            // A failed permission read falls through to the load, which shows its own failure inline.
        }
        // The load runs both after a passed check and after a failed permission read.
        await LoadAsync();
    }

    /// <summary>Recovers from a failed load by loading the centre again.</summary>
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
            var loadedTabbed = false;
            await Kept.RunAsync("teams.centre",
                async () =>
                {
                    var fresh = new TeamsModel();
                    await fresh.LoadAsync(Api);
                    return fresh;
                },
                model =>
                {
                    _model = model;
                    _freshnessSource?.Loaded();
                    _tabs = TeamCentreRules.TabsFor(_model.Rank, _model.Rostered, _model.Access, _model.Modules);
                    _counts[TeamsTab.Hierarchy] = _model.Rows.Count;

                    // Selection: the deep-linked team, else the kept one while it still exists, else the first team.
                    if (TeamQuery is { } wanted && _model.Find(wanted) is not null) _selectedId = wanted;
                    if (_selectedId is { } current && _model.Find(current) is null) _selectedId = null;
                    _selectedId ??= _model.Rows.FirstOrDefault()?.Id;
                    _loading = false;
                    // The kept load can apply more than once; the landing tab and the side reads run once.
                    if (loadedTabbed) return;
                    loadedTabbed = true;
                    if (!string.IsNullOrEmpty(TabQuery) &&
                        _tabs.FirstOrDefault(t => t.RouteKey == TabQuery) is { } requested)
                    {
                        SetTab(requested.Key);
                    }
                    else SetTab(TeamsTab.Hierarchy);
                    _ = LoadTabCountsAsync();
                    _ = LoadCoversAsync();
                    _ = LoadSystemTeamsAsync();
                },
                StateHasChanged,
                null);
        }
        catch (Exception ex)
        {
            _loading = false;
            _error = ex.ToUserMessage(); // The centre never sits silently blank on a thrown handler.
        }
    }

    private async Task LoadSystemTeamsAsync()
    {
        // Cancellation propagates. Any other failure leaves no system teams rather than breaking
        // the page.
        try { _systemTeams = await Api.GetSystemTeamsAsync(); }
        catch (Exception ex) when (ex is not OperationCanceledException) { _systemTeams = null; }
        StateHasChanged();
    }

    private void SystemTeamSaved(SystemTeamDto saved)
    {
        // The saved team replaces only the entry with the same Role. With no list loaded, the
        // result is an empty list, not the saved team.
        _systemTeams = (_systemTeams ?? [])
            .Select(t => t.Role == saved.Role ? saved : t).ToList();
        _systemTeam = null;
    }

    /// <summary>Re-fetches the cover board.</summary>
    private async Task LoadCoversAsync()
    {
        try
        {
            await (_keptCovers ??= KeptLoad.For(Provider)).ShowAsync("teams.covers",
                () => Api.GetLeaveCoverBoardAsync(), board => _covers = board, StateHasChanged);
        }
        catch
        {
            // A failed board read leaves no cover flag or cover actions rather than failing the
            // centre.
            _covers = null;   // No flag rather than a page that will not load for it.
        }
        StateHasChanged();
    }

    private void OnCoversChanged(LeaveCoverBoardDto board)
    {
        _covers = board;
        StateHasChanged();
    }

    /// <summary>Ends or cancels one cover.</summary>
    private void EndCover(int coverId)
    {
        _action = null;
        if (_covers?.Covers.FirstOrDefault(c => c.Id == coverId) is { } cover)
        {
            Mount(new CoverEndWorkflow(Api, cover, NzClock.Today));
        }
    }

    /// <summary>
    /// The counts on the Requests and Access tabs; a tab recounts itself when the user lands on it.
    /// </summary>
    private async Task LoadTabCountsAsync()
    {
        try
        {
            MembershipRequestStatsDto? requests = null;
            await (_keptCounts ??= KeptLoad.For(Provider)).ShowAsync("teams.request-stats",
                () => Api.GetMembershipRequestStatsAsync(), read => requests = read, null);
            // The Requests count is the pending approvals plus the covers still waiting today. For
            // example, 3 approvals and 2 waiting covers show 5. With no board loaded, covers add
            // 0. If the read never assigns requests, this line throws and the catch leaves the tab
            // without a count.
            _counts[TeamsTab.Requests] = requests!.PendingApprovals + (_covers is null ? 0 : LeaveCoverBoard.Waiting(_covers, NzClock.Today).Count);
        }
        catch
        {
            // The tab shows no count.
        }

        // The Access count is read only when the model manages grants. Otherwise the tab has no
        // count.
        if (_model.ManagesGrants)
        {
            try { _counts[TeamsTab.Access] = (await Api.GetVisibilityGrantStatsAsync()).ActiveGrants; }
            catch
            {
                // The tab shows no count.
            }
        }

        StateHasChanged();
    }

    private void SetTab(TeamsTab tab)
    {
        _tab = tab;
        _action = null;
        _createOpen = false;
        _visited.Add(tab);
        SyncRoute(tab);
        // The hierarchy tab is the centre's default landing, so it adds no trail entry. Other tabs
        // record a place that links back with ?tab=.
        if (_tabs.FirstOrDefault(t => t.Key == tab) is { } descriptor && tab != TeamsTab.Hierarchy)
        {
            Trail.Record(new TrailEntry($"teams/{descriptor.RouteKey}", descriptor.Label, TrailKind.Place,
                "Teams", descriptor.Label, null, DateTimeOffset.Now, $"/teams?tab={descriptor.RouteKey}"));
        }
    }

    /// <summary>Changing a tab rewrites the url's tab parameter.</summary>
    private void SyncRoute(TeamsTab tab)
    {
        var routeKey = _tabs.First(t => t.Key == tab).RouteKey;
        // With no tab in the query the page is on the hierarchy, whose route key is compared as
        // "teams". When the url already names this tab, nothing is navigated. Otherwise replace:
        // true rewrites the entry so tab switches do not pile up in browser history.
        if ((TabQuery is { Length: > 0 } ? TabQuery : "teams") == routeKey) return;
        Nav.NavigateTo(tab == TeamsTab.Hierarchy ? "/teams" : $"/teams?tab={routeKey}",
            forceLoad: false, replace: true);
    }

    private void OnCount(TeamsTab tab, int count) { _counts[tab] = count; StateHasChanged(); }

    private void SetView(string view)
    {
        _view = view;
        _action = null;
        // The chart is built the first time it is shown and kept from then on.
        if (view == "chart") _chartVisited = true;
    }

    private void Pick(int teamId)
    {
        _selectedId = teamId;
        _view = "detail";
    }

    private void PickInChart(int teamId)
    {
        _selectedId = teamId;
        _view = "chart-detail";
    }

    private void ToggleExpand(int teamId)
    {
        // Remove returns false when the id was absent, so one call flips a team between collapsed
        // and expanded.
        if (!_collapsed.Remove(teamId)) _collapsed.Add(teamId);
    }

    private void SetFilter(string value) => _filter = value;

    private async Task ToggleArchivedAsync()
    {
        _showArchived = !_showArchived;
        // Hiding the list, or showing it again once loaded, makes no call. Only the first showing
        // after a reset reads the archived teams.
        if (!_showArchived || _archived is not null) return;
        _archivedLoading = true;
        _archivedFailure = null;
        try
        {
            _archived = await Api.GetArchivedTeamsAsync();
            _counts[TeamsTab.Archived] = _archived.Count;
        }
        catch (Exception ex)
        {
            _archivedFailure = ex.ToUserMessage();
        }
        finally
        {
            _archivedLoading = false;
        }
    }

    private async Task ObservedAsync(int teamId)
    {
        _model.MarkObserving(teamId);
        await ReloadTreeAsync();
    }

    private async Task ObservingChangedAsync((IReadOnlyList<int> Added, IReadOnlyList<int> Removed) change)
    {
        foreach (var id in change.Added) _model.MarkObserving(id);
        foreach (var id in change.Removed) _model.MarkNotObserving(id);
        // The tree is rebuilt only when the observing set actually changed.
        if (change.Added.Count + change.Removed.Count > 0) await ReloadTreeAsync();
    }

    /// <summary>End-state reload after any team mutation: rebuild, reselect.</summary>
    private async Task ReloadTreeAsync()
    {
        try
        {
            await _model.BuildTreeAsync(Api);
            _counts[TeamsTab.Hierarchy] = _model.Rows.Count;
            // A team that no longer exists is not left selected.
            if (_selectedId is { } current && _model.Find(current) is null)
                _selectedId = _model.Rows.FirstOrDefault()?.Id;
            // ToggleArchivedAsync only reads when _archived is null, so clearing it here makes the
            // next showing fetch again after a mutation.
            _archived = null;   // The archived list is read again when next shown.
            // _version is passed to the chart, the detail rail and every tab pane. Raising it
            // after each rebuild is how they see that the tree changed even when the selection did
            // not.
            _version++;
        }
        catch (Exception ex)
        {
            _action = ex.ToUserMessage();
        }
    }

    private List<TeamOption> TeamOptions() => _model.Rows.Select(r => TeamOption.From(r, _model.Rows)).ToList();

    /// <summary>
    /// Every opener mounts its workflow in the one drawer; the detail panel stays beside it.
    /// </summary>
    private async Task OpenFlow(string flow)
    {
        _createOpen = false;
        _action = null;
        switch (flow)
        {
            case "details":
                if (await SelectedTeamAsync() is { } edited)
                    Mount(new EditTeamWorkflow(Api, edited));
                break;
            case "move":
                if (await SelectedTeamAsync() is { } moved)
                    Mount(new MoveTeamWorkflow(Api, moved, _model.Rows));
                break;
            case "leader":
                if (await SelectedTeamAsync() is { } led)
                    Mount(new ChangeLeaderWorkflow(Api, led, _model));
                break;
            case "standard":
                // When the model does not manage members, the creator's own user id is passed to
                // the workflow. Otherwise null is passed.
                Mount(new CreateTeamWorkflow(Api, TeamOptions(), _selectedId, _model.ManagesMembers ? null : _model.MyUserId));
                break;
            case "members":
                if (await SelectedTeamAsync() is { } managed)
                    Mount(new ManageMembersWorkflow(Api, managed, _model,
                        TeamOptions().Where(t => t.Id != managed.Id).ToList()));
                break;
            case "archive":
                if (await SelectedTeamAsync() is { } archived)
                    Mount(new ArchiveTeamWorkflow(Api, archived, _model, TeamOptions().Where(t => t.Id != archived.Id).ToList()));
                break;
            case "request":
                Mount(new RequestWorkflow(Api, TeamOptions(), _selectedId));
                break;
            case "grant":
                Mount(new GrantWorkflow(Api, TeamOptions(), _selectedId, null));
                break;
            case "clone":
                Mount(new ComposeTeamWorkflow(Api, _model, TeamOptions(), ComposeMode.Clone, _selectedId));
                break;
            case "merge":
                Mount(new ComposeTeamWorkflow(Api, _model, TeamOptions(), ComposeMode.Merge, _selectedId));
                break;
            case "split":
                Mount(new ComposeTeamWorkflow(Api, _model, TeamOptions(), ComposeMode.Split, _selectedId));
                break;
            case "cover":
                if (_covers is { CanAsk: true } board) Mount(new CoverWorkflow(Api, board, DateTime.Today));
                break;
            case "tester":
                Mount(new VisibilityTesterWorkflow(Api));
                break;
            default:
                // Any flow name not listed here opens nothing and says so in the header.
                _action = "This is not available yet.";
                break;
        }
    }

    /// <summary>Restores an archived team through its workflow.</summary>
    private void Restore(TeamListDto team)
    {
        _action = null;
        Mount(new RestoreTeamWorkflow(Api, team, _model, TeamOptions()));
    }

    /// <summary>Export of the hierarchy as shown, filter included.</summary>
    private CsvExport? BuildHierarchyExport()
    {
        // This maps id to name so "Sits under" can name the parent. A parent that is not in the
        // rows falls back to "Top of the organisation". Duplicate ids would make ToDictionary
        // throw.
        var names = _model.Rows.ToDictionary(r => r.Id, r => r.Name);
        var rows = VisibleRows.Select(v => (IReadOnlyList<string>)new[] {
                v.Row.Name,
                v.Row.ShowSystemTag ? "System" : v.Row.IsCoordination ? "Coordination" : "Reporting",
                v.Row.LeaderName ?? "No leader recorded",
                v.Row.StaffCount.ToString("N0"),
                v.Row.ClientCount.ToString("N0"),
                v.Row.ChildCount.ToString("N0"),
                v.Row.ParentId is { } pid && names.TryGetValue(pid, out var pname) ? pname : "Top of the organisation",
                v.Row.YourTag ?? string.Empty,
            }).ToList();
        var filter = _filter.Trim();
        // For example, 12 visible rows out of 40 with the filter "north" read "12 of 40 teams ·
        // filtered by “north” · as shown in the hierarchy". Surrounding spaces in the filter are
        // trimmed before the length test.
        var detail = filter.Length > 0 ? $"{rows.Count:N0} of {_model.Rows.Count:N0} teams · filtered by “{filter}” · as shown in the hierarchy" : $"{rows.Count:N0} teams · as shown in the hierarchy";
        return new CsvExport("Teams", detail, ["Team", "Type", "Leader", "Staff", "Clients", "Teams under it", "Sits under", "You"], rows);
    }

    /// <summary>
    /// The open tab's list; the other tabs build their own exports with their own columns.
    /// </summary>
    private DsExportMenu.Item TabExport => new(
        "The list on this tab",
        DsExportMenu.CentreRun(Export, () => { var m = _action; _action = null; return m; }), "CSV file",
        "The open tab's list, as the centre has always exported it");

    private async Task<bool> Export()
    {
        _action = null;
        var export = _tab switch
        {
            TeamsTab.Hierarchy => BuildHierarchyExport(),
            TeamsTab.Requests => _requestsPane?.BuildExport(),
            TeamsTab.Access => _accessPane?.BuildExport(),
            TeamsTab.History => _historyPane?.BuildExport(),
            TeamsTab.Archived => _archivedPane?.BuildExport(),
            _ => null,
        };
        // A tab's pane and its @ref exist only after its first visit, so a null export means there
        // is no list yet rather than an empty one.
        if (export is null)
        {
            _action = "That tab has not finished loading, so there is nothing to write yet.";
            return false;
        }
        // An export with zero rows writes no file and reports why.
        if (export.RowCount == 0)
        {
            _action = "Nothing to export. This tab is showing no rows.";
            return false;
        }
        try
        {
            var name = CsvWriter.FileName(export, DateTime.Now);
            await Files.OpenAsync(name, "text/csv", CsvWriter.ToBytes(export));
            _action = $"{name} — {export.RowCount:N0} rows, written and opened.";
            return true;
        }
        catch (Exception ex)
        {
            _action = $"The export could not be written: {ex.ToUserMessage()}";
            return false;
        }
    }

    /// <summary>
    /// Reads the selected team in full for the flow that needs its details; a team that is gone
    /// says so instead.
    /// </summary>
    private async Task<TeamDetailDto?> SelectedTeamAsync()
    {
        // With no selection, the flows that need a team simply do not open, and no message is set.
        if (_selectedId is not { } teamId) return null;
        try
        {
            var detail = await Api.GetTeamByIdAsync(teamId);
            // A null detail means the team has gone since the tree was built. The opener gets null
            // and mounts nothing.
            if (detail is null) _action = "That team is not there any more.";
            return detail;
        }
        catch (Exception ex)
        {
            _action = ex.ToUserMessage();
            return null;
        }
    }

    /// <summary>Opens a grant workflow that replaces the given grant.</summary>
    private void ReplaceGrant(VisibilityGrantDto grant)
    {
        _action = null;
        Mount(new GrantWorkflow(Api, TeamOptions(), grant.FromTeamId, grant));
    }

    private void Mount(TeamWorkflow workflow)
    {
        workflow.Saved += OnWorkflowSaved;
        workflow.Closed += OnWorkflowClosed;
        _workflow = workflow;
    }

    /// <summary>
    /// Every mutation, archive included, lands here: the tree reloads, so a team that is gone
    /// leaves the side panel too.
    /// </summary>
    private void OnWorkflowSaved(int? teamId)
    {
        // Workflow events are raised by the workflow, not by the renderer. The reload is
        // marshalled through InvokeAsync so state changes and StateHasChanged run on the
        // component's context.
        _ = InvokeAsync(async () =>
        {
            // A saved team id becomes the selection before the reload. That lets a newly created
            // team be selected, and ReloadTreeAsync still clears it if the team is not in the new
            // tree.
            if (teamId is { } team) _selectedId = team;
            await ReloadTreeAsync();
            // The cover board is awaited before the counts start because the Requests count adds
            // the waiting covers from _covers. Run them the other way round and the count would
            // use the old board.
            await LoadCoversAsync();
            _ = LoadTabCountsAsync();
            StateHasChanged();
        });
    }

    private void OnWorkflowClosed()
    {
        if (_workflow is { } done)
        {
            // Detaching both handlers stops a closed workflow from reloading the page or closing
            // the next drawer if it raises an event later.
            done.Saved -= OnWorkflowSaved;
            done.Closed -= OnWorkflowClosed;
        }
        _workflow = null;
        _ = InvokeAsync(StateHasChanged);
    }

    private TeamWorkflow? _workflow;

    /// <summary>
    /// This unregisters from the freshness pill so a disposed page is not reloaded.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
