using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Client.Export;
using Raldalio.Client.People;
using Raldalio.Core;
using EvtaRel.UI.Components;
using EvtaRel.UI.Admin.Workflows;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.ViewAs;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The positions pane of administration: the position grid, the detail
/// pane of the picked position (identity, holders, switches and actions,
/// then its permissions, visibility or holders), and the level views for
/// bands, who sees what, record access, tiers, alerts, dashboards and
/// access requests. The workflows (create, edit, duplicate, move, delete)
/// are launched by buttons here and handed to the page through
/// <see cref="OnFlow"/>.
/// </summary>
public partial class PositionsPane : ComponentBase, IDisposable
{
    [Inject] private ViewAsState ViewAs { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Bumped by the page when the positions changed elsewhere; a new
    /// value refetches the list.
    /// </summary>
    [Parameter] public int Version { get; set; }
    [Parameter] public EventCallback<int?> CountChanged { get; set; }
    [Parameter] public EventCallback<AdminWorkflow?> OnFlow { get; set; }
    [Parameter] public EventCallback<int> OnOpenProfile { get; set; }
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;
    [Parameter] public EventCallback<PositionsView> ViewChanged { get; set; }
    [Parameter] public int ViewerRank { get; set; } = 10000;
    [Parameter] public bool ViewerIsAdministrator { get; set; }
    [Parameter] public string? ViewerRoleName { get; set; }

    /// Which position to open, when a caller already knows it. Read once
    /// per value, so picking another row afterwards is not overridden.
    [Parameter] public int? Preselect { get; set; }

    /// Whether this caller decides access requests.
    [Parameter] public bool DecidesRequests { get; set; }

    /// <summary>
    /// Which view to open first: "requests", "dashboards" (administrators
    /// only) or "perms". Read only once per value, so switching views
    /// afterwards stays where the user put it.
    /// </summary>
    [Parameter] public string? InitialView { get; set; }

    /// <summary>
    /// The request (not the position) to open Requests on, when the
    /// link named one.
    /// </summary>
    [Parameter] public int? RequestPreselect { get; set; }

    /// The mode the permissions editor opens in when <see cref="InitialView"/>
    /// is "perms".
    [Parameter] public string? PermissionsMode { get; set; }

    /// The key that goes with <see cref="PermissionsMode"/>.
    [Parameter] public string? PermissionsKey { get; set; }

    private int? _appliedPreselect;
    private string? _appliedView;
    public const string DashboardsView = "dashboards";
    private string? _permsMode;
    private string? _permsKey;

    /// How many access requests wait; the Requests tab wears it.
    private int? _waiting;
    private int _headcount;
    private PositionBundlesDto? _detail;
    private int? _selectedId;
    private bool _detailLoading;
    private string? _failure;
    private string? _detailFailure;
    private PositionTab _tab;
    private PermissionEditorDto? _editor;
    private string? _editorFailure;
    private List<PositionHolderDto>? _holders;
    private bool _holdersFailed;
    private int? _permsFor;
    private string? _permsBand;
    private string? _bandsOpen;
    private bool _showDetail;
    private PositionsView _view;
    private int? _boardFocus;
    private RecordAccessDto? _access;
    private NoteTiersDto? _tiers;
    private ApprovalTiersDto? _approval;
    private BriefingGateDto? _gate;
    private bool _gateBusy;
    private bool _gateRead;
    private bool _adminBusy;
    private string? _adminRefusal;
    private PositionsView? _toldView;
    private NoteTiersBoard? _tiersBoard;

    private List<PositionSummaryDto> _all = new();
    private List<BundleDto> _catalogue = new();
    private List<KeyValuePair<string, List<PositionRow>>> _groups = new();
    private string _search = string.Empty;
    private bool _loading = true;
    private int _loadedVersion = -1;

    /// Whether this caller only decides requests and manages no positions.
    private bool RequestsOnly => DecidesRequests && !CanManage;

    /// <summary>
    /// Counts show on the Permissions and Holders tabs; Visibility has none.
    /// </summary>
    private static IReadOnlyList<DsSegmentScope.Segment> PositionTabs(int held, int holders) =>
    [
        new("Permissions", "Permissions", held),
        new("Visibility", "Visibility"),
        new("Holders", "Holders", holders),
    ];

    private async Task LoadEditorAsync()
    {
        _editorFailure = null;
        try
        {
            _editor = await Api.GetPermissionEditorAsync();
        }
        catch (Exception ex)
        {
            _editorFailure = ex.ToUserMessage();
        }
    }

    private void OpenBand(string band)
    {
        _permsBand = band;
        _view = PositionsView.Permissions;
    }

    /// A position opened from the bands view; closing its editor lands
    /// back on the bands.
    private async Task OpenFromBands(int roleId)
    {
        var position = _all.FirstOrDefault(p => p.RoleId == roleId);
        // The band level is remembered so closing the editor lands back on the same band. When the
        // role is not in the list, null makes the editor close to the position list instead.
        _bandsOpen = position != null
            ? AuthorityOption.For(position.AuthorityLevel).Level.ToString()
            : null;
        await ShowView(PositionsView.Permissions, roleId);
    }

    /// The view's levels. The Requests tab wears the waiting count and is
    /// the only one a caller who just decides requests sees.
    private IReadOnlyList<DsSegmentScope.Segment> ViewTabs =>
    [
        .. RequestsOnly
            ? Array.Empty<DsSegmentScope.Segment>()
            : (DsSegmentScope.Segment[])
            [
                new("List", "Positions"),
                new("Bands", "Bands"),
                new("WhoSeesWhat", "Who sees what"),
                new("RecordAccess", "Record access"),
                new("NoteTiers", "Tiers"),
                new("AlertSwitches", "To do list and notifications"),
                // The dashboard defaults are administrator-only, so no
                // other viewer sees the tab.
                .. ViewerIsAdministrator
                    ? [new DsSegmentScope.Segment("Dashboards", "Dashboards")]
                    : Array.Empty<DsSegmentScope.Segment>(),
            ],
        new("Requests", "Requests", Count: _waiting is > 0 ? _waiting : null, CountNote: "waiting"),
    ];

    /// Switches the level. Leaving permissions and bands drops the open
    /// band; opening permissions takes the focused or selected position.
    private async Task ShowView(PositionsView view, int? focus = null)
    {
        _boardFocus = focus;
        // The open band is kept only between Permissions and Bands, so closing a position editor
        // opened from the bands returns to the bands.
        if (view != PositionsView.Permissions && view != PositionsView.Bands)
        {
            _bandsOpen = null;
        }
        if (view == PositionsView.Permissions)
        {
            // An explicit focus wins over the selected row; both may be null, and then the
            // permissions branch of the page does not render.
            _permsFor = focus ?? _selectedId;
            _permsBand = null;
        }
        // Re-picking the current view still updates focus and the open band above, but skips the
        // reload below.
        if (view == _view)
        {
            return;
        }

        _view = view;
        // Back on the list, the visibility may have changed on another view.
        if (view == PositionsView.List)
        {
            await LoadVisibilityAsync();
        }
    }

    private async Task ShowTab(PositionTab tab)
    {
        _tab = tab;
        // Holders are fetched lazily, only on the first visit to the tab for this position.
        // LoadDetailAsync resets them to null on each new position.
        if (tab == PositionTab.Holders && _holders == null && _selectedId is { } id)
        {
            await LoadHoldersAsync(id);
        }
    }

    private async Task OnPermissionsSaved(int roleId)
    {
        try
        {
            _all = await Api.GetPositionsAsync();
            _catalogue = await Api.GetBundlesAsync();

            BuildGroups();
            BuildGridRows();
            BuildStrip();

            // The detail pane keeps the open position fresh, if the saved
            // position is still the one on display.
            if (roleId == _selectedId)
            {
                _detail = await Api.GetPositionBundlesAsync(roleId);
            }

            // The editor is reloaded only if it was loaded before; a pane that never opened a
            // detail has no need of it.
            if (_editor != null)
            {
                await LoadEditorAsync();
            }
        }
        catch (Exception)
        {
            // If the reload fails, the position is still saved.
        }
    }

    private void OnAccessSaved(RecordAccessDto saved) => _access = saved;

    private void OnTiersSaved(NoteTiersDto saved)
    {
        _tiers = saved;
        // Tier names appear in the grid's note tier column, so the rows are rebuilt. The saved
        // record and approval values are not shown there.
        BuildGridRows();
    }

    private void OnApprovalTiersSaved(ApprovalTiersDto saved) => _approval = saved;

    private ApprovalTierDto? ApprovalTierOf(int roleId)
    {
        var p = _approval?.Positions.FirstOrDefault(a => a.RoleId == roleId);
        // The ! is sound because p can be non-null only when _approval was non-null.
        return p == null ? null : _approval!.Tiers.FirstOrDefault(t => t.Id == p.ApprovalTierId);
    }

    /// The administration position has every record part and every note tier
    /// on a switch, so its lists stay empty and would read as revoked, which
    /// is the opposite of the truth. It says so instead.
    private bool AdministersOf(int roleId) =>
        _all.FirstOrDefault(p => p.RoleId == roleId)?.Administers == true;

    private static RenderFragment VisibilityRow(string label,
        IReadOnlyList<PositionVisibilityWords.Line> lines) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-vis-c");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "adm-vis-cl");
        // An empty label is hidden from assistive technology, so a row without a label is not read
        // out as an empty cell.
        builder.AddAttribute(4, "aria-hidden", label.Length == 0 ? "true" : null);
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "adm-vis-gs");
        foreach (var line in lines)
        {
            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "adm-vis-g");
            // A null attribute value leaves the attribute out, so only muted lines carry
            // data-muted.
            builder.AddAttribute(10, "data-muted", line.Muted ? "1" : null);
            builder.OpenComponent<DsChip>(11);
            builder.AddComponentParameter(12, "Label", line.Word);
            builder.AddComponentParameter(13, "Tone", line.Tone);
            builder.CloseComponent();
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "adm-vis-ln");
            if (line.Lead is { } lead)
            {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "adm-vis-lead");
                builder.AddContent(18, lead);
                builder.CloseElement();
            }
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "class", "adm-vis-names");
            foreach (var n in line.Names)
            {
                builder.OpenElement(21, "span");
                builder.AddContent(22, n);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    private PositionRecordAccessDto? AccessOf(int roleId) =>
        _access?.Positions.FirstOrDefault(p => p.RoleId == roleId);

    private NoteTierPositionDto? TierOf(int roleId) =>
        _tiers?.Positions.FirstOrDefault(p => p.RoleId == roleId);

    private string? TierName(NoteTierPositionDto p) =>
        _tiers?.Tiers.FirstOrDefault(t => t.Id == p.NoteTierId)?.Name;

    /// Record visibility, note tiers and approval tiers, each read on its
    /// own — a failed read leaves its section out without breaking the pane.
    private async Task LoadVisibilityAsync()
    {
        try
        {
            _access = await Api.GetRecordAccessAsync();
        }
        catch (Exception)
        {
            _access = null;
        }
        try
        {
            _tiers = await Api.GetNoteTiersAsync();
        }
        catch (Exception)
        {
            _tiers = null;
        }
        try
        {
            _approval = await Api.GetApprovalTiersAsync();
        }
        catch (Exception)
        {
            _approval = null;
        }
    }

    private bool CanManage => Holds("TENANT_ADMIN_MANAGE_ROLES");

    private bool ManagesThis(PositionBundlesDto detail) =>
        PositionPaneRules.MayManage(detail.Rank, ViewerRank, ViewerIsAdministrator);

    private bool MayChangePosition(int roleId)
    {
        var position = _all.FirstOrDefault(p => p.RoleId == roleId);
        return position != null
            && PositionPaneRules.MayManage(position.Rank, ViewerRank, ViewerIsAdministrator);
    }

    private bool OffersViewAs(PositionBundlesDto detail) =>
        ViewAsRules.IsOfferedOnRecord(Holds("ROLES_IMPERSONATE"), ViewAs.IsActive,
            detail.Rank, ViewerRank, detail.RoleName, ViewerRoleName);

    /// The arrival handling in one pass: the initial view and the
    /// preselect read once per value; when the version ticked, a full
    /// refetch, otherwise a newly preselected position opens in place.
    protected override async Task OnParametersSetAsync()
    {
        // Registers with the freshness pill once; the ??= keeps later parameter passes from adding
        // a second registration. Dispose releases it.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // A caller who only decides requests is always sent to Requests, whatever InitialView
        // says; every other view needs position management.
        if (RequestsOnly
            || (InitialView is not null
                && InitialView != _appliedView
                && string.Equals(InitialView, "requests", StringComparison.OrdinalIgnoreCase)))
        {
            _appliedView = InitialView;
            _view = PositionsView.Requests;
        }
        else if (ViewerIsAdministrator
            && InitialView is not null
            && InitialView != _appliedView
            && string.Equals(InitialView, DashboardsView,
                StringComparison.OrdinalIgnoreCase))
        {
            _appliedView = InitialView;
            _view = PositionsView.Dashboards;
        }
        else if (CanManage && InitialView is not null
                           && string.Equals(InitialView, "perms", StringComparison.OrdinalIgnoreCase)
                           && $"{InitialView}{PermissionsKey}" != _appliedView)
        {
            _appliedView = $"{InitialView}{PermissionsKey}";
            _permsMode = PermissionsMode;
            _permsKey = PermissionsKey;
            // With neither a preselect nor a selected row this gives 0, not null, so the
            // permissions page still opens, on role id 0.
            _permsFor = Preselect ?? _selectedId.GetValueOrDefault();
            _permsBand = null;
            _view = PositionsView.Permissions;
        }
        // A preselect is applied only when its value differs from the last one applied, so a row
        // the user picked afterwards is not pulled back on the next parameter pass.
        var openNow = Preselect is { } wanted && wanted != _appliedPreselect;
        if (openNow)
        {
            _appliedPreselect = Preselect;
            _selectedId = Preselect;
            _showDetail = true;
        }
        if (_loadedVersion == Version)
        {
            if (openNow && !_loading)
            {
                await LoadDetailAsync(Preselect!.Value);
            }
            return;
        }

        _loadedVersion = Version;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _loading = true;
        _failure = null;

        // A requests-only caller never fetches positions; the grid stays empty and the count is
        // never reported.
        if (RequestsOnly)
        {
            _loading = false;
            return;
        }

        try
        {
            _all = await Api.GetPositionsAsync();
            _catalogue = await Api.GetBundlesAsync();
            // Never fails the pane (LoadVisibilityAsync swallows its own).
            await LoadVisibilityAsync();
            _freshnessSource?.Loaded();
            BuildGroups();
            BuildGridRows();
            BuildStrip();
            // Reports the full count, not the filtered one; on failure null is reported so the
            // page can drop the figure.
            await CountChanged.InvokeAsync(_all.Count);

            // Reopens the detail of the position already on show, so a version tick refreshes the
            // list and the open pane together.
            if (_showDetail && _selectedId is { } openId)
            {
                await LoadDetailAsync(openId);
            }
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
            await CountChanged.InvokeAsync(null);
        }
        finally
        {
            _loading = false;
        }
    }

    private void BuildStrip() =>
        _headcount = PositionPaneRules.Strip(_all, _catalogue).People;

    private void SetSearch(string value)
    {
        _search = value;
        BuildGroups();
    }

    /// Outside logins first, then the authority-band groups in band order,
    /// each ordered by rank descending, then name.
    private void BuildGroups()
    {
        // An empty or blank search keeps every row. The search matches the position name and the
        // band, ignoring case.
        var needle = _search.Trim();
        _groups = _all
            .Select(PositionRow.From)
            .Where(p => needle.Length == 0
                        || p.Name.Contains(needle, StringComparison.OrdinalIgnoreCase)
                        || p.Band.Contains(needle, StringComparison.OrdinalIgnoreCase))
            .GroupBy(p => p.OutsideKind is not null
                ? (Order: int.MinValue, Name: "Outside logins")
                : (Order: p.BandOrder, Name: AuthorityOption.For(p.Band).Label))
            .OrderBy(g => g.Key.Order)
            .Select(g => new KeyValuePair<string, List<PositionRow>>(
                g.Key.Name,
                g.OrderByDescending(p => p.Rank)
                    .ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                    .ToList()))
            .ToList();
    }

    /// Picking a row opens its detail on the permissions tab.
    private async Task PickAsync(int roleId)
    {
        _selectedId = roleId;
        _showDetail = true;
        _tab = PositionTab.Permissions;
        await LoadDetailAsync(roleId);
    }

    private async Task LoadDetailAsync(int roleId)
    {
        _selectedId = roleId;
        _detailLoading = true;
        _detailFailure = null;
        // Clearing the holders first makes the face row fall back to the detail's holder names,
        // and makes the holders grid show its loading state until the new list arrives.
        _holders = null;
        _holdersFailed = false;
        try
        {
            _detail = await Api.GetPositionBundlesAsync(roleId);
        }
        catch (Exception ex)
        {
            _detail = null;
            _detailFailure = ex.ToUserMessage();
        }
        finally
        {
            _detailLoading = false;
        }

        if (_detail != null)
        {
            // The permission names, once, then this position's holders.
            if (_editor == null)
            {
                await LoadEditorAsync();
            }
            await LoadHoldersAsync(roleId);
        }
    }

    private async Task LoadHoldersAsync(int roleId)
    {
        try
        {
            var holders = await Api.GetPositionHoldersAsync(roleId);
            // Holders of a position the user has already left are thrown away. A slow reply for an
            // earlier row must not fill the grid of the one now open.
            if (roleId == _selectedId)
            {
                _holders = holders;
            }
        }
        catch (Exception)
        {
            // Leaves the detail pane readable; the holders grid stops loading.
            _holdersFailed = true;
        }
    }

    private PositionSummaryDto? Selected =>
        _all.FirstOrDefault(p => p.RoleId == _selectedId);

    private Task EditAsync() =>
        Selected is { } p
            ? OnFlow.InvokeAsync(
                new PositionEditorWorkflow(Api, this._all, p, ViewerRank))
            : Task.CompletedTask;

    private Task DuplicateAsync() =>
        Selected is { } p
            ? OnFlow.InvokeAsync(PositionEditorWorkflow.Duplicate(Api, this._all, p, ViewerRank))
            : Task.CompletedTask;

    private async Task MoveAsync()
    {
        if (_detail is not { } detail)
        {
            return;
        }
        // The move workflow gets a predicate, so each target position is checked against what this
        // viewer may give.
        var flow = new PositionMoveWorkflow(Api, detail, this._all, rank =>
            RankRules.CanGivePosition(ViewerRank, ViewerIsAdministrator, rank));
        await OnFlow.InvokeAsync(flow);
        // The flow is handed to the page before it loads, so the page can show it while it
        // fetches.
        await flow.LoadAsync();
    }

    private async Task DeleteAsync()
    {
        if (_detail is not { } detail)
        {
            return;
        }
        var flow = new PositionDeleteWorkflow(Api, detail);
        // Only delete reports back; OnDeleted clears the detail only when the deleted role is
        // still the one open.
        flow.Deleted += OnDeleted;
        await OnFlow.InvokeAsync(flow);
        await flow.LoadAsync();
    }

    private void OnDeleted(int roleId)
    {
        // Another position may have been opened while the delete dialog was up; it stays open.
        if (_selectedId != roleId)
        {
            return;
        }

        _selectedId = null;
        _detail = null;
        _showDetail = false;
    }

    /// <summary>
    /// The page header's create action.
    /// </summary>
    public Task AddAsync() =>
        OnFlow.InvokeAsync(
            new PositionEditorWorkflow(Api, this._all, null, ViewerRank));

    // ===== House and briefing switches =====
    private async Task LoadGateAsync()
    {
        _gateRead = true;
        try
        {
            _gate = await Api.GetBriefingGateAsync();
        }
        catch (Exception)
        {
            _gate = null;
        }
    }

    private async Task ToggleGateAsync(int roleId, bool on)
    {
        // The three switches share one busy flag, so any change in flight disables all of them.
        _gateBusy = true;
        try
        {
            var result = await Api.SetBriefingGateAsync(roleId, on);
            // Only a success rereads; a refusal or failure leaves _gate as it was, and the switch
            // snaps back to the state it last read.
            if (result.Ok)
            {
                await LoadGateAsync();
            }
        }
        catch (Exception)
        {
            // The next read is the truth either way.
        }
        finally
        {
            _gateBusy = false;
        }
    }

    /// Writes whether the position administers Raldalio, then rereads the
    /// list; a refusal is shown under the switch.
    private async Task ToggleAdministersAsync(int roleId, bool on)
    {
        _adminBusy = true;
        _adminRefusal = null;
        try
        {
            await Api.UpdatePositionAdministersAsync(
                roleId, new UpdatePositionAdministersRequest { Administers = on });
            // Administers feeds the grid's Administers column and the Switches card, so the list
            // is reread and both groups and rows are rebuilt.
            _all = await Api.GetPositionsAsync();
            BuildGroups();
            BuildGridRows();
        }
        catch (Exception ex)
        {
            _adminRefusal = ex.ToUserMessage();
        }
        finally
        {
            _adminBusy = false;
        }
    }

    /// Off narrows the holders to the houses they are on the staff of;
    /// on they see every house in their teams again.
    private async Task ToggleEveryHouseAsync(int roleId, bool on)
    {
        _gateBusy = true;
        try
        {
            var result = await Api.SetEveryHouseAsync(roleId, on);
            if (result.Ok)
            {
                await LoadGateAsync();
            }
        }
        catch (Exception)
        {
            // The next read is the truth either way.
        }
        finally
        {
            _gateBusy = false;
        }
    }

    private async Task ToggleNotesAsync(int roleId, bool on)
    {
        _gateBusy = true;
        try
        {
            var result = await Api.SetBriefingNotesAsync(roleId, on);
            if (result.Ok)
            {
                await LoadGateAsync();
            }
        }
        catch (Exception)
        {
            // The next read is the truth either way.
        }
        finally
        {
            _gateBusy = false;
        }
    }

    /// Adds a tier on the tiers board, when it is the view on show.
    public void AddTier() => _tiersBoard?.AddTier();

    /// Tells the page shell which view shows, and reads the switches
    /// once a position has opened.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The page is told once per view change, after render. Comparing with the last view told
        // avoids calling back on every render.
        if (_toldView != _view)
        {
            _toldView = _view;
            await ViewChanged.InvokeAsync(_view);
        }
        // The gate is read once per component life, after the first detail shows. _gateRead is set
        // before the await, so renders that happen meanwhile do not start a second read.
        if (!_gateRead && _detail is not null)
        {
            await LoadGateAsync();
            // The gate loads after render, so a further render is needed to show the switches.
            StateHasChanged();
        }
    }

    /// <summary>
    /// A switch row of the Switches card: its name, then the switch, or
    /// a fixed On/Off for a viewer who cannot change it.
    /// </summary>
    /// <param name="key">Suffix of the row's DOM id.</param>
    /// <param name="name">Display name on the row.</param>
    /// <param name="on">Current state.</param>
    /// <param name="manages">Whether this viewer can change it.</param>
    /// <param name="busy">Disables the control while a change runs.</param>
    /// <param name="set">The change.</param>
    private RenderFragment SwitchRow(string key, string name, bool on, bool manages, bool busy,
        Func<bool, Task> set) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "stg-row");
        builder.AddAttribute(2, "data-compact", "1");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "stg-nm");
        // The id must be unique on the page; the switch is labelled by it through LabelledBy.
        builder.AddAttribute(5, "id", $"pos-sw-{key}");
        builder.AddContent(6, name);
        builder.CloseElement();
        if (manages)
        {
            builder.OpenComponent<DsSwitch>(7);
            builder.AddComponentParameter(8, "Class", "stg-ctl");
            builder.AddComponentParameter(9, "Small", true);
            builder.AddComponentParameter(10, "On", on);
            // The callback is bound to this component, so a change re-renders the pane once the
            // write ends.
            builder.AddComponentParameter(11, "OnChanged", EventCallback.Factory.Create<bool>(this, set));
            builder.AddComponentParameter(12, "Disabled", busy);
            builder.AddComponentParameter(13, "LabelledBy", $"pos-sw-{key}");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "stg-fixed");
            builder.AddContent(16, on ? "On" : "Off");
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private const string EveryHouseCaption =
        "On, holders see every house and site in their teams. Off, only the houses " +
        "they are on the staff of, and those houses' sites.";

    private const string NotesCaption =
        "Holders see the notes posted at each site and their houses, on the site's " +
        "Notes tab, with nothing to acknowledge. Turning this off turns Briefing first off too.";

    private const string GateCaption =
        "Holders read and acknowledge the notes waiting at a site before the site opens.";

    private IReadOnlyList<SummaryRow> Facts(PositionBundlesDto d)
    {
        var rows = new List<SummaryRow>
        {
            new("Rank", d.Rank.ToString("N0")),
            new("Band", AuthorityOption.For(d.AuthorityLevel).Label),
        };
        // Rostered and the Board appear only while the position is still in the loaded list. Right
        // after a delete or a failed reload the facts show rank and band alone.
        if (_all.FirstOrDefault(p => p.RoleId == d.RoleId) is { } summary)
        {
            rows.Add(new SummaryRow("Rostered", PositionPaneRules.RosteredValue(summary.Rostered)));
            rows.Add(new SummaryRow("Sits on the Board", PositionPaneRules.BoardValue(summary.SitsOnBoard)));
        }
        return rows;
    }

    #region Export

    /// One row per position of the grouped, filtered list.
    public CsvExport BuildExport()
    {
        // Follows the searched, grouped list, not the grid's own filters or sort, so the export
        // matches the search box.
        var rows = _groups
            .SelectMany(g => g.Value)
            .Select(p => (IReadOnlyList<string>)new[]
            {
                p.Name,
                p.Band,
                p.Rank.ToString("N0"),
                TierOf(p.RoleId) is { } position ? TierName(position) ?? "" : "",
                p.HolderCount.ToString("N0"),
                p.DirectKeyCount.ToString("N0"),
                p.BundleCount.ToString("N0"),
                PositionPaneRules.IsTenantAdded(p.Source) ? "Added here" : "Seeded",
            })
            .ToList();
        var needle = _search.Trim();
        // With a search, for example 3 of 40 positions, the summary names the search text; without
        // one it describes the grouping instead.
        var summary = needle.Length > 0
            ? $"{rows.Count:N0} of {_all.Count:N0} positions · filtered by “{needle}”"
            : $"{rows.Count:N0} positions · grouped by authority band, highest first";
        return new CsvExport(
            "Positions",
            summary,
            ["Position", "Band", "Rank", "Note tier", "Holders", "Permissions", "Bundles held in full", "Source"],
            rows);
    }

    #endregion

    #region Grid

    private List<PositionGridRow> _gridRows = new();

    private IReadOnlyList<GridColumn<PositionGridRow>> _columns =
        Array.Empty<GridColumn<PositionGridRow>>();

    protected override void OnInitialized()
    {
        // The columns are built here, not in a field initialiser, because the band column's Render
        // lambda is built per instance.
        _columns =
        [
            new() { Key = "name", Label = "Position", Width = "minmax(200px,1.5fr)",
                Value = r => r.Name,
                Sub = r => r.Badge.Length > 0 ? r.Badge : null,
                Noun = "position" },
            new() { Key = "band", Label = "Band", Width = "minmax(150px,1fr)",
                Value = r => r.Group, Filter = true, Groupable = true,
                Tone = "muted", AllLabel = "Any band", Noun = "band",
                Render = r => builder =>
                {
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "dsg-k");
                    // Positions without a band token show their group name as plain text, with no
                    // band colouring.
                    if (r.Band is { } band)
                    {
                        builder.OpenElement(2, "span");
                        builder.AddAttribute(3, "class", "ds-band");
                        builder.AddAttribute(4, "data-band", band.Token);
                        builder.AddContent(5, r.Group);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.AddContent(6, r.Group);
                    }
                    builder.CloseElement();
                    builder.AddContent(7, " ");
                } },
            new() { Key = "rank", Label = "Rank", Width = "92px",
                Value = r => r.Rank.ToString("N0"), Mono = true, Tone = "muted",
                Noun = "rank", SortValue = r => r.Rank,
                SortLabels = ("lowest first", "highest first") },
            new() { Key = "people", Label = "People", Width = "88px",
                Value = r => r.People.ToString("N0"), Mono = true, Tone = "muted",
                Noun = "people", SortValue = r => r.People,
                SortLabels = ("fewest first", "most first") },
            new() { Key = "perms", Label = "Permissions", Width = "112px",
                Value = r => r.Permissions.ToString("N0"), Mono = true, Tone = "muted",
                Noun = "permissions", SortValue = r => r.Permissions,
                SortLabels = ("fewest first", "most first") },
            new() { Key = "tier", FilterSection = "Visibility", Label = "Note tier",
                Width = "minmax(140px,1fr)", Value = r => r.Tier, Filter = true,
                Groupable = true, Tone = "muted", AllLabel = "Any tier", Noun = "note tier" },
            new() { Key = "reach", FilterSection = "Visibility", Label = "Reach",
                Width = "120px", Value = r => r.Reach, Filter = true, Tone = "muted",
                AllLabel = "Either reach", Noun = "reach" },
            new() { Key = "admin", FilterSection = "Visibility", Label = "Administers",
                Width = "110px", Value = r => r.Administers ? "Yes" : "No", Filter = true,
                Tone = "muted", AllLabel = "Any", Noun = "whether it administers Raldalio",
                HiddenAtFirst = true },
            GridColumn<PositionGridRow>.RecordId(r => r.RoleId, "ID", true),
        ];
    }

    private void BuildGridRows()
    {
        // Rows are built from the full list; the grid applies its own search and filters.
        _gridRows = _all
            .Select(p => PositionGridRow.From(
                p,
                AuthorityOption.For(p.AuthorityLevel).Label,
                TierOf(p.RoleId) is { } position ? TierName(position) : null))
            .ToList();
    }

    /// <summary>
    /// Tiles the grid by band, in the rows' own group order.
    /// </summary>
    private static readonly GridTiles<PositionGridRow> _tiles = new()
    {
        Column = "band",
        Label = "Band",
        Order = PositionGridRow.GroupOrder,
    };

    #endregion

    #region Holder grid

    /// <summary>
    /// The holders grid: name, the team they sit on, and when they took
    /// the position; a click opens the holder's profile.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<PositionHolderDto>> _holderColumns = [
        new() { Key = "name", Label = "Name", Width = "minmax(200px,1.5fr)",
            Value = r => r.Name, Noun = "person" },
        new() { Key = "team", Label = "Team", Width = "minmax(160px,1fr)",
            FilterSection = "Who",
            Value = r => r.Team ?? "No team", Filter = true, Groupable = true,
            Tone = "muted", AllLabel = "Any team", Noun = "team" },
        new() { Key = "since", Label = "In this position since", Width = "150px",
            Mono = true, Tone = "muted",
            Value  = r => r.Since?.ToString("d MMM yyyy") ?? "—",
            Noun = "date started in this position",
            SortValue = r => r.Since ?? DateTime.MinValue,
            SortLabels = ("oldest first", "newest first") },
        GridColumn<PositionHolderDto>.RecordId(r => r.UserId, "ID", true),
    ];

    #endregion

    #region Tiers

    /// <summary>
    /// A null count, when the tiers did not load, shows the tab without a figure.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> TierTabs => new[]
    {
        new DsSegmentScope.Segment("NoteTiers", "Note tiers", _tiers?.Tiers.Count),
        new DsSegmentScope.Segment("ApprovalTiers", "Approval tiers", _approval?.Tiers.Count),
    };

    #endregion

    /// <summary>The tabs of the open position's detail.</summary>
    private enum PositionTab { Permissions, Visibility, Holders }

    public void Dispose() => _freshnessSource?.Dispose();
}
