using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Teams;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Teams;

public class AccessPane : ComponentBase, IDisposable
{
    [Inject] IRaldalioApiClient Api { get; set; } = default!;
    [Inject] IServiceProvider Provider { get; set; } = default!;
    KeptLoad? _kept;
    /// <summary>
    /// Resolved from the service provider on first use and kept for the component's life.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    [Parameter, EditorRequired] public TeamsModel Model { get; set; } = default!;
    [Parameter] public int Version { get; set; }
    [Parameter] public EventCallback<int> CountChanged { get; set; }

    [Parameter] public EventCallback<VisibilityGrantDto> OnReplace { get; set; }
    [Parameter] public EventCallback OnTester { get; set; }
    [Parameter] public LeaveCoverBoardDto? Covers { get; set; }

    private bool ShowsGrants => Model.ManagesGrants;
    private bool ShowsCover => Covers is not null && Model.Access.Cover;

    /// <summary>Which view is in front. Grants first; a manager who cannot
    /// see grants opens on the cover view instead.</summary>
    bool _showCover;
    /// <summary>
    /// Cover is in front only if it can be shown at all. Then either the switch chose it, or there
    /// is no grants view to fall back on. With grants shown and _showCover false, this is false.
    /// </summary>
    private bool CoverOn => ShowsCover && (_showCover || !ShowsGrants);
    /// <summary>
    /// Rebuilt on every read against today's date. Rows that depend on the day follow the date the
    /// view is read.
    /// </summary>
    private IReadOnlyList<CoverGridRow> CoverRows => Covers is null
        ? Array.Empty<CoverGridRow>()
        : LeaveCoverBoard.Grid(Covers, Raldalio.Core.Time.NzClock.Today);

    // One segment, both views. The counts stay plain: the number of grants
    // and the number of covers.
    private IReadOnlyList<DsSegment.Option> ShowOptions => new[]
    {
        new DsSegment.Option("grants", "Visibility grants", _rows.Count),
        new DsSegment.Option("cover", "Leave cover", Covers!.Covers.Count),
    };

    static readonly GridSort _coverSort = new("dates", true);
    private IReadOnlyList<GridColumn<CoverGridRow>> _coverColumns = Array.Empty<GridColumn<CoverGridRow>>();

    static readonly GridSort _initialSort = new("from", false);   // viewing team, a to z
    List<GrantRow> _rows = new();
    int _loadedVersion = -1;
    IReadOnlyList<GridColumn<GrantRow>> _columns = Array.Empty<GridColumn<GrantRow>>();
    GridLoading? _loading;
    string? _failure;
    string? _actionFailure;
    int? _revoking;
    bool _busy;

    protected override void BuildRenderTree(RenderTreeBuilder __b)
    {
        __b.OpenElement(0, "div"); __b.AddAttribute(1, "class", "tm-admin");
        // The switch appears only when both views exist. With one view there is nothing to choose.
        // ShowOptions is only read here, once Covers is known to be set.
        if (ShowsGrants && ShowsCover)
        {
            __b.OpenComponent<DsSegment>(2);
            __b.AddComponentParameter(3, "Options", ShowOptions);
            __b.AddComponentParameter(4, "Value", _showCover ? "cover" : "grants");
            __b.AddComponentParameter(5, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => { _showCover = v == "cover"; }));
            __b.AddComponentParameter(6, "AriaLabel", "Show");
            __b.AddComponentParameter(7, "Class", "tm-viewsw");
            __b.CloseComponent();
        }
        // Covers is checked again here so the grid never gets a null board.
        if (CoverOn && Covers is not null)
        {
            __b.OpenElement(8, "div"); __b.AddAttribute(9, "class", "tm-gridslot");
            __b.OpenComponent<DsDataGrid<CoverGridRow>>(10);
            __b.AddComponentParameter(11, "StateKey", "teams.access.cover");
            __b.AddComponentParameter(12, "Columns", _coverColumns);
            __b.AddComponentParameter(13, "Rows", CoverRows);
            __b.AddComponentParameter(14, "Title", "Leave cover");
            __b.AddComponentParameter(15, "RowKey", new Func<CoverGridRow, object>(r => r.Id));
            __b.AddComponentParameter(16, "SearchPlaceholder", "Search cover");
            __b.AddComponentParameter(17, "InitialSort", _coverSort);
            __b.AddComponentParameter(18, "Note", "Read-only. The manager on leave ends a cover early.");
            __b.AddComponentParameter(19, "TotalNote", "covers");
            __b.AddComponentParameter(20, "CountNoun", new GridCountNoun("cover", "covers"));
            __b.AddComponentParameter(21, "EmptyTitle", "No leave cover in your organisation");
            __b.AddComponentParameter(22, "EmptyNote", "A cover appears here when a manager asks someone to cover a team.");
            __b.CloseComponent();
            __b.CloseElement();
        }
        if (ShowsGrants)
        {
            __b.OpenElement(23, "div"); __b.AddAttribute(24, "class", "tm-gridslot");
            // The grants grid is hidden with display:none instead of being left out of the tree.
            // It stays mounted while cover is in front, so its search, sort and filters are still
            // there on the way back.
            __b.AddAttribute(25, "style", "display:" + (CoverOn ? "none" : "flex"));
            __b.OpenComponent<DsDataGrid<GrantRow>>(26);
            __b.AddComponentParameter(27, "StateKey", "teams.access");
            __b.AddComponentParameter(28, "Columns", _columns);
            __b.AddComponentParameter(29, "Rows", (IReadOnlyList<GrantRow>)_rows);
            __b.AddComponentParameter(30, "Title", "Visibility grants");
            __b.AddComponentParameter(31, "RowKey", new Func<GrantRow, object>(r => r.Id));
            __b.AddComponentParameter(32, "SearchPlaceholder", "Search grants");
            __b.AddComponentParameter(33, "InitialSort", _initialSort);
            __b.AddComponentParameter(34, "Loading", _loading);
            __b.AddComponentParameter(35, "Updating", Kept.Updating);
            __b.AddComponentParameter(36, "Failure", FailureContent);
            __b.AddComponentParameter(37, "Note", "A grant lets one team see another outside its own branch");
            __b.AddComponentParameter(38, "TotalNote", "grants");
            __b.AddComponentParameter(39, "CountNoun", new GridCountNoun("grant", "grants"));
            __b.AddComponentParameter(40, "EmptyTitle", "No grants in your organisation");
            __b.AddComponentParameter(41, "EmptyNote", "Every team sees its own branch. A grant is only needed to reach across branches.");
            __b.CloseComponent();
            if (_actionFailure is { } failure)
            {
                __b.OpenElement(42, "div"); __b.AddAttribute(43, "class", "tm-fail");
                __b.OpenElement(44, "span"); __b.AddAttribute(45, "class", "dbad"); __b.AddContent(46, failure); __b.CloseElement();
                __b.CloseElement();
            }
            __b.CloseElement();
            __b.OpenElement(48, "div"); __b.AddAttribute(49, "class", "tm-foot");
            // Same rule as the grid slot above, so the tester footer hides and shows together with
            // the grants grid.
            __b.AddAttribute(50, "style", "display:" + (CoverOn ? "none" : "flex"));
            __b.OpenComponent<DsChip>(51); __b.AddComponentParameter(52, nameof(DsChip.Label), "Test"); __b.CloseComponent();
            __b.AddMarkupContent(54, "<span>Check what one person can actually see before you grant anything.</span>");
            __b.OpenElement(55, "button"); __b.AddAttribute(56, "type", "button"); __b.AddAttribute(57, "class", "tm-btn");
            __b.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnTester)); __b.AddContent(59, "Open visibility tester"); __b.CloseElement();
            __b.CloseElement();
        }
        __b.CloseElement();
    }

    protected override void OnInitialized()
    {
        _coverColumns =
        [
            new GridColumn<CoverGridRow>
            {
                Key = "team", FilterSection = "Who", Label = "Team", Width = "minmax(180px,1.3fr)",
                Value = r => r.Team, Sub = r => r.ManagerAway, Filter = true, Groupable = true,
            },
            new GridColumn<CoverGridRow>
            {
                Key = "by", FilterSection = "Who", Label = "Covered by", Width = "minmax(150px,1fr)",
                Value = r => r.CoveredBy, Sub = r => r.CoverRole, Filter = true, Groupable = true,
                AllLabel = "Anyone",
            },
            new GridColumn<CoverGridRow>
            {
                Key = "dates", Label = "Dates", Width = "130px", Mono = true, Noun = "dates",
                Value = r => r.Dates, Sub = r => r.Days,
                SortValue = r => r.DatesSort, SortLabels = ("earliest first", "latest first"),
            },
            new GridColumn<CoverGridRow>
            {
                Key = "asked", FilterSection = "Who", Label = "Asked by", Width = "minmax(150px,1fr)",
                Value = r => r.AskedBy, Sub = r => r.AskedWhen, Tone = "muted", Filter = true, Groupable = true,
            },
            new GridColumn<CoverGridRow>
            {
                Key = "state", FilterSection = "Status", Label = "State", Width = "minmax(170px,1.2fr)",
                Value = r => r.State, Filter = true, Groupable = true, PanelFirst = true,
                Render = r => __b => { __b.OpenElement(0, "span"); __b.AddAttribute(1, "class", "tm-stack"); __b.AddAttribute(2, "style", "justify-items:start");
                    __b.OpenComponent<DsChip>(3); __b.AddComponentParameter(4, nameof(DsChip.Label), r.State); __b.AddComponentParameter(5, nameof(DsChip.Tone), ChipTone(r.Tone)); __b.CloseComponent();
                    // The detail line is added only when there is text, so a state without detail
                    // shows just the chip.
                    if (r.Sub.Length > 0) { __b.OpenElement(6, "span"); __b.AddAttribute(7, "class", "tm-k"); __b.AddAttribute(8, "style", "white-space:normal"); __b.AddContent(9, r.Sub); __b.CloseElement(); }
                    __b.CloseElement(); __b.AddContent(10, " "); },
            },
            GridColumn<CoverGridRow>.RecordId(r => r.Id),
        ];

        // The viewing team, what it can see, the reason, whether the rule
        // reaches every team under it, and when and by whom it was granted.
        _columns =
        [
            new GridColumn<GrantRow>
            {
                Key = "from", Label = "Viewing team", Width = "minmax(170px,1.4fr)",
                Value = r => r.ViewingTeam, Noun = "viewing team",
            },
            new GridColumn<GrantRow>
            {
                Key = "to", Label = "Can see", Width = "minmax(170px,1.3fr)",
                Value = r => r.CanSee, Sub = r => r.Reason, Tone = "muted",
                Noun = "team seen",
            },
            new GridColumn<GrantRow>
            {
                Key = "scope", FilterSection = "What", Label = "Scope", Width = "150px",
                Value = r => r.Scope, Filter = true, Groupable = true,
                Render = r => __b => { __b.OpenComponent<DsChip>(0); __b.AddComponentParameter(1, nameof(DsChip.Label), r.Scope); __b.CloseComponent(); __b.AddContent(2, " "); },
            },
            // Sorts on the instant. A sort on the date string reads a to z,
            // which puts the nineteenth before the eighth.
            new GridColumn<GrantRow>
            {
                Key = "when", Label = "Granted", Width = "180px", Mono = true, Tone = "muted",
                Value = r => r.Granted, Sub = r => r.By,
                Noun = "when it was granted",
                SortValue = r => r.GrantedSort, SortLabels = ("oldest first", "newest first"),
            },
            new GridColumn<GrantRow>
            {
                Key = "act", Label = "", Width = "200px", Align = "end", Sortable = false,
                Value = _ => string.Empty,
                Render = r => __b => {
                    __b.OpenElement(0, "span"); __b.AddAttribute(1, "class", "tm-rowacts");
                    // _revoking holds a single id, so only one row at a time shows the confirm
                    // pair. Pressing Revoke on another row moves the confirm there.
                    if (_revoking == r.Id)
                    {
                        __b.OpenElement(2, "button"); __b.AddAttribute(3, "type", "button"); __b.AddAttribute(4, "class", "tm-rowbtn");
                        __b.AddAttribute(5, "onclick", EventCallback.Factory.Create(this, () => _revoking = null)); __b.AddContent(6, "Keep"); __b.CloseElement();
                        __b.OpenElement(7, "button"); __b.AddAttribute(8, "type", "button"); __b.AddAttribute(9, "class", "tm-rowbtn");
                        // Confirm is disabled while a revoke runs, matching the _busy guard in
                        // RevokeAsync.
                        __b.AddAttribute(10, "data-t", "danger"); __b.AddAttribute(11, "disabled", _busy);
                        __b.AddAttribute(12, "onclick", EventCallback.Factory.Create(this, () => RevokeAsync(r))); __b.AddContent(13, _busy ? "Revoking…" : "Confirm revoke"); __b.CloseElement();
                    }
                    else
                    {
                        __b.OpenElement(14, "button"); __b.AddAttribute(15, "type", "button"); __b.AddAttribute(16, "class", "tm-rowbtn");
                        // Replace hands the parent the original DTO kept on the row, not the
                        // formatted strings.
                        __b.AddAttribute(17, "onclick", EventCallback.Factory.Create(this, () => OnReplace.InvokeAsync(r.Source))); __b.AddContent(18, "Replace"); __b.CloseElement();
                        __b.OpenElement(19, "button"); __b.AddAttribute(20, "type", "button"); __b.AddAttribute(21, "class", "tm-rowbtn");
                        __b.AddAttribute(22, "data-t", "danger"); __b.AddAttribute(23, "onclick", EventCallback.Factory.Create(this, () => _revoking = r.Id)); __b.AddContent(24, "Revoke"); __b.CloseElement();
                    }
                    __b.CloseElement(); __b.AddContent(25, " ");
                },
            },
            GridColumn<GrantRow>.RecordId(r => r.Id),
        ];
    }

    public sealed record GrantRow(int Id, string ViewingTeam, string CanSee, string Reason, string Scope,
        string Granted, long GrantedSort, string By, VisibilityGrantDto Source);

    /// <summary>"warn", "info" and "muted" keep their name; "accent" is not a
    /// tone the chip knows, so it reads as info.</summary>
    private static string ChipTone(string tone) => tone switch
    {
        "warn"   => "warn",
        "accent" => "info",
        "info"   => "info",
        "muted"  => "muted",
        _        => "neutral",
    };

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    FreshnessSource? _freshnessSource;

    /// <summary>
    /// Drops the freshness registration with the component, so the tracker stops calling a disposed
    /// pane.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The pill can call this outside a render, so StateHasChanged is routed through InvokeAsync.
    /// </summary>
    private async Task RefreshForPillAsync() { await LoadAsync(); await InvokeAsync(StateHasChanged); }

    protected override async Task OnParametersSetAsync()
    {
        // Register before the early return below.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Loads only when the parent bumps Version. _loadedVersion starts at -1, so the first pass
        // always loads, even when Version is 0. A later parameter set with the same Version skips
        // the fetch.
        if (_loadedVersion == Version) return;
        _loadedVersion = Version;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Without the grants view nothing is fetched. The rows are emptied and the spinner is
        // cleared, so the grid and export show nothing stale.
        if (!ShowsGrants)
        {
            _rows = new();
            _loading = null;
            return;
        }
        _loading = new GridLoading("Loading the grants");
        _failure = null;

        try
        {
            await Kept.RunAsync(
                "teams.grants",
                // Every grant in the organisation. One organisation's rows,
                // so no paging decision.
                fetch: () => Api.GetAllVisibilityGrantsAsync(),
                onLoaded: async grants =>
                {
                    // Marks the freshness source as loaded each time rendered data arrives,
                    // whether through a page load or a refresh from the pill.
                    _freshnessSource?.Loaded();
                    // Only active grants become rows. CountChanged and the export subtitle both
                    // count this filtered list, not everything the API returned.
                    _rows = grants.Where(g => g.IsActive).Select(g => new GrantRow(
                        g.Id, g.FromTeamName, g.ToTeamName,
                        string.IsNullOrEmpty(g.Reason) ? "No reason recorded" : g.Reason,
                        g.IncludeDescendants ? "With the teams under it" : "This team only",
                        NzStamp.ToStamp(NzClock.ToNz(g.CreatedAt), "d MMM yyyy"), g.CreatedAt.Ticks,
                        string.IsNullOrEmpty(g.CreatedByName) ? "Not recorded" : "by " + g.CreatedByName,
                        g)).ToList();
                    await CountChanged.InvokeAsync(_rows.Count);
                },
                settled: () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // On failure the old rows are dropped as well. The grid shows the inline error, not
            // data that may be out of date.
            _rows = new();
            _failure = ex.ToUserMessage();
        }
        finally { _loading = null; }
    }

    /// <summary>
    /// Null means no failure, and the grid shows no error slot. Try again reruns the same load as
    /// the first pass.
    /// </summary>
    private RenderFragment? FailureContent =>
        _failure is null ? null : __b => {
            __b.OpenComponent<DsStateInlineError>(0); __b.AddComponentParameter(1, nameof(DsStateInlineError.Title), "The grants did not load");
            __b.AddComponentParameter(2, nameof(DsStateInlineError.Message), _failure);
            __b.AddAttribute(3, nameof(DsStateInlineError.ChildContent), (RenderFragment)(__c => { __c.OpenElement(0, "button"); __c.AddAttribute(1, "class", "pctl"); __c.AddAttribute(2, "type", "button");
                __c.AddAttribute(3, "onclick", EventCallback.Factory.Create(this, LoadAsync)); __c.AddContent(4, "Try again"); __c.CloseElement(); }));
            __b.CloseComponent(); };

    private async Task RevokeAsync(GrantRow row)
    {
        // A second click while a revoke is in flight does nothing, so one grant is never deleted
        // twice.
        if (_busy) return;
        _busy = true; _actionFailure = null;
        try
        {
            await Api.DeleteVisibilityGrantAsync(row.Id);
            // The confirm state is cleared only after the delete succeeds. On failure the row
            // keeps its Keep / Confirm revoke buttons, and the message shows below the grid.
            _revoking = null;
            // Reloads instead of removing the row locally. The list and CountChanged then reflect
            // what the server now holds.
            await LoadAsync();
        }
        catch (Exception ex) { _actionFailure = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>The export of the view in front: the active grants, or the
    /// leave cover as the board holds it.</summary>
    public Raldalio.Client.Export.CsvExport BuildExport() => CoverOn
        ? new Raldalio.Client.Export.CsvExport(
            "Leave cover",
            Footer: $"{CoverRows.Count} covers · read-only; the manager on leave ends a cover early",
            Header: new[] { "Team", "Manager away", "Covered by", "Position", "Dates", "Days", "Asked by", "Asked", "State", "Detail" },
            Rows: CoverRows.Select(r => (IReadOnlyList<string>)new[] { r.Team, r.ManagerAway, r.CoveredBy, r.CoverRole, r.Dates, r.Days, r.AskedBy, r.AskedWhen, r.State, r.Sub }).ToList())
        : new Raldalio.Client.Export.CsvExport(
            "Visibility grants",
            Footer: $"{_rows.Count} active grants · every team already sees its own branch, so these are the reaches across branches",
            Header: new[] { "Viewing team", "Can see", "Reason", "Scope", "Granted", "By" },
            Rows: _rows.Select(r => (IReadOnlyList<string>)new[] { r.ViewingTeam, r.CanSee, r.Reason, r.Scope, r.Granted, r.By }).ToList());
}
