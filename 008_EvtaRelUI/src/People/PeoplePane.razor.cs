/*
 * Renders a server-paged people grid and keeps it in step with search text, quick tiles, coming-up
 * toggles, filter picks, sort, grouping, paging and the team scope the shell passes in. Each
 * handler updates private state, returns to page one when the set of matches changes, and calls
 * LoadAsync. LoadAsync stamps a sequence number so that only the newest load writes results.
 * Online loads run through a KeptLoad keyed on a print of every query input; they ask one bundled
 * screen endpoint and fall back to separate calls, while offline sittings read a reduced list
 * directly. Permissions read at start decide which scopes, columns and figure groups exist, and
 * the exports reuse the same query inputs.
 */
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Screens;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.Search;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.People;
using Raldalio.Client.Teams;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.People;
using EvtaRel.UI.Components;
using EvtaRel.UI.Search;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net;

namespace EvtaRel.UI.People;

/// <summary>
/// The People list as a pane, with no sidebar, button bar or page chrome of its own, so the shell can
/// stand it beside other panes.
/// </summary>
public class PeoplePane : ComponentBase, IDisposable
{
    /// <summary>
    /// Count of matches that fall inside the user's own teams when a text search ranks those teams
    /// first. It is only set when FirstTeamIds was sent, and otherwise it is null, which turns off
    /// the outside-row marking.
    /// </summary>
    private int? _firstCount;
    /// <summary>
    /// Captured by the reference capture in BuildRenderTree, so it is null until the first render;
    /// every use checks for null before calling into the grid.
    /// </summary>
    private EvtaRel.UI.Components.DsDataGrid<UserListDto>? _grid;
    /// <summary>
    /// True when any filter panel key holds at least one pick; it feeds the filtered flag in
    /// Counted.
    /// </summary>
    private bool _panelPicked;
    /// <summary>
    /// _typed holds the trimmed search text, or null for blank input, and is the guard that lets a
    /// newer search win over an older one. _searchNote gathers the reading's warnings and any note
    /// about dropped police-check terms.
    /// </summary>
    private string? _typed, _searchNote;
    /// <summary>
    /// Total matches reported by the server for the whole query, not just this page. It drives
    /// PageTotal, the Excel note, the disabled state of the Excel button and the announcement.
    /// </summary>
    private int _matched;
    /// <summary>
    /// Set only by the offline path; each successful online show clears it.
    /// </summary>
    private string? _note;
    /// <summary>
    /// After a successful online show this takes the value of _searchNote, so the warnings about a
    /// search appear as a bar. The bar is hidden while _loadFailure is set.
    /// </summary>
    private string? _unapplied;
    /// <summary>
    /// _cannotOpen carries a row that cannot be opened or a failed call or email and is shown as a
    /// warning bar. _loadFailure holds the user message of the newest failed load and switches the
    /// grid to FailureContent.
    /// </summary>
    private string? _cannotOpen, _loadFailure;
    /// <summary>
    /// Querying while a load runs, Reading while a search is being interpreted, and null when idle.
    /// </summary>
    private GridLoading? _loading;
    /// <summary>
    /// Text for the polite live region. Announce writes it, and so do the cannot-open and reach
    /// messages, so screen readers hear those as well.
    /// </summary>
    private string? _announcement;

    private const string EmptyNote = "Ended records are behind the Ended scope; this view never mixes the two.";

    /// <summary>The shell's "something changed where you weren't looking".</summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Registration returned by Freshness.Register with RefreshAsync. Loaded is called on it after
    /// each online show, and Dispose releases it.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Receives Counted after each load that succeeds, and PeopleListCount.Failed when the newest
    /// load throws.
    /// </summary>
    [Parameter] public EventCallback<PeopleListCount> CountChanged { get; set; }
    /// <summary>
    /// Raised with the row Id only for rows whose CanOpen is true.
    /// </summary>
    [Parameter] public EventCallback<int> OpenPersonRequested { get; set; }
    [Parameter] public RenderFragment? TeamMenu { get; set; }
    /// <summary>
    /// The last Scope parameter acted on. OnParametersSetAsync compares against it so that a
    /// re-render passing the same scope does not reload.
    /// </summary>
    private IReadOnlyList<string> _appliedScope = [];
    /// <summary>
    /// Raw position picks from the filter panel. AppliedPositions merges them with the positions a
    /// quick pick implies.
    /// </summary>
    private string[]? _positions;

    /// <summary>
    /// Ids of rows on the current page that sit past the first-team count. OutsideRow and
    /// OutsideCount read them.
    /// </summary>
    private HashSet<int> _outsideIds = [];
    private List<UserListDto> _rows = [];
    private List<EvtaRel.UI.Components.GridColumn<UserListDto>> _columns = [];
    private List<DsSegmentScope.Segment> _scopes = [];
    /// <summary>
    /// Rows per server page. The online query, the offline read and the outside-row index maths all
    /// use it.
    /// </summary>
    private const int PageSize = 100;
    /// <summary>
    /// Either "current" or "terminated"; only "terminated" turns on ShowTerminated and the
    /// ended-records queries.
    /// </summary>
    private string _scope = "current";
    /// <summary>
    /// The interpreted search, from the server or from the local parser. Most fields of every query
    /// come from here.
    /// </summary>
    private PeopleSmartQuery _smart = PeopleSmartQuery.Empty;
    /// <summary>
    /// One chip for the search text plus one per reading part, each carrying the action that
    /// removes it.
    /// </summary>
    private IReadOnlyList<GridChip> _pills = [];
    /// <summary>
    /// One-based page number. Every handler that changes what matches resets it to 1, and only
    /// GoToPageAsync sets it otherwise.
    /// </summary>
    private int _page = 1;
    /// <summary>
    /// Coming-up toggle figures. ShowPeopleAsync leaves this empty whenever the kind figures are
    /// empty.
    /// </summary>
    private IReadOnlyList<PeopleQuickFigure> _soonFigures = [];
    /// <summary>
    /// Kind figures built from the "kinds" group counts; KindTiles needs both a clients and a staff
    /// entry.
    /// </summary>
    private IReadOnlyList<PeopleQuickFigure> _figures = [];
    /// <summary>
    /// Grid group key. PeopleGroupRules.Dimension maps it to a server dimension, or to null when
    /// nothing is grouped.
    /// </summary>
    private string _group = string.Empty;
    /// <summary>
    /// Filter options keyed by column key. A key is present only when the server returned at least
    /// one option for it.
    /// </summary>
    private Dictionary<string, IReadOnlyList<GridOption>> _serverOptions = new();
    /// <summary>
    /// Sort key as the grid reports it. ServerSortKey translates it before it goes to the server.
    /// </summary>
    private string _sortKey = "name";

    /// <summary>
    /// Coming-up settings, or null when they are not visible or could not be read. LookAhead then
    /// falls back to 30 days.
    /// </summary>
    private ComingUpSettingsDto? _comingUp;
    private bool _seesComingUp;
    /// <summary>
    /// Set once the settings read ends either way, so OnInitializedAsync can tell whether it must
    /// wait before the first list load.
    /// </summary>
    private bool _comingUpKnown;
    private bool _seesEnded;
    private bool _seesPolice;

    /// <summary>
    /// Name ascending. FollowComingUp restores this when a coming-up sort is lifted.
    /// </summary>
    private static readonly GridSort _initialSort = new("name", false);
    /// <summary>
    /// Placeholders shown by the grid while a load or a search reading is in flight.
    /// </summary>
    private static readonly GridLoading Querying = new("Loading people", "The query answers; this grid holds one window of it.");
    private static readonly GridLoading Reading = new("Reading your search", "Working out what the search asks for.");

    /// <summary>
    /// Sequence numbers are fixed per call site. Each WarnBar uses eight consecutive numbers, so
    /// the two bars start at 7 and 15 and the grid at 23 without overlap. Many parameters are
    /// properties, recomputed on every render from the current state.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "people-pane");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "ds-sr");
        builder.AddAttribute(4, "role", "status");
        builder.AddAttribute(5, "aria-live", "polite");
        builder.AddContent(6, _announcement);
        builder.CloseElement();
        // The cannot-open bar shows whenever a message is set. The unapplied-search bar is
        // suppressed during a load failure so only the error appears.
        if (_cannotOpen is string cannotOpen)
            WarnBar(builder, 7, cannotOpen);
        if (_unapplied is string unapplied && _loadFailure == null)
            WarnBar(builder, 15, unapplied);

        builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<UserListDto>>(23);
        builder.AddComponentParameter(24, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(25, "Tour", "people-grid");
        builder.AddComponentParameter(26, "StateKey", "people.people");
        builder.AddComponentParameter(27, "TeamMenu", TeamMenu);
        builder.AddComponentParameter(28, "Columns", _columns);
        builder.AddComponentParameter(29, "Rows", _rows);
        builder.AddComponentParameter(30, "OutsideRow", OutsideRow);
        builder.AddComponentParameter(31, "OutsideCount", OutsideCount);
        builder.AddComponentParameter(32, "TeamLabel", TeamLabel);
        builder.AddComponentParameter(33, "Title", "People");
        builder.AddComponentParameter(34, "Tiles", KindTiles);
        builder.AddComponentParameter(35, "OnTileChange", EventCallback.Factory.Create<string>(this, PickKindAsync));
        builder.AddComponentParameter(36, "BarToggles", ComingUpToggles);
        builder.AddComponentParameter(37, "BarLifecycle", LifecycleTabs);
        builder.AddComponentParameter(38, "SearchPlaceholder", "Search a name or NHI, or ask: who started this month");
        builder.AddComponentParameter(39, "OnSearchChanged", EventCallback.Factory.Create<string>(this, SearchAsync));
        builder.AddComponentParameter(40, "OnSortChanged", EventCallback.Factory.Create<GridSort>(this, SortAsync));
        builder.AddComponentParameter(41, "OnFilterChanged",
            EventCallback.Factory.Create<IReadOnlyDictionary<string, IReadOnlyList<string>>>(this, FilterAsync));
        builder.AddComponentParameter(42, "OnGroupChanged", EventCallback.Factory.Create<string>(this, GroupAsync));
        builder.AddComponentParameter(43, "ServerOptions", _serverOptions);
        // Null when nothing is grouped or the counts came back empty; the grid then has no server
        // group totals.
        builder.AddComponentParameter(44, "ServerGroupCounts", _groupCounts);
        builder.AddComponentParameter(45, "PageChips", _pills);
        builder.AddComponentParameter(46, "PageStatesSearch", true);
        // Rows are keyed by Id so the grid can track them across page reloads.
        builder.AddComponentParameter(47, "RowKey", new Func<UserListDto, object>(r => r.Id));
        builder.AddComponentParameter(48, "InitialSort", _initialSort);
        builder.AddComponentParameter(49, "PopOut", false);
        builder.AddComponentParameter(50, "OnRowClick", EventCallback.Factory.Create<UserListDto>(this, OpenPerson));
        // Paging is done on the server: the grid holds one page of PageSize rows and uses _matched
        // as the total to size its pager.
        builder.AddComponentParameter(51, "CurrentPageValue", _page);
        builder.AddComponentParameter(52, "PageSize", PageSize);
        builder.AddComponentParameter(53, "PageTotal", _matched);
        builder.AddComponentParameter(54, "OnPage", EventCallback.Factory.Create<int>(this, GoToPageAsync));
        builder.AddComponentParameter(55, "Excel", false);
        builder.AddComponentParameter(56, "EmptyTitle", EmptyTitle);
        builder.AddComponentParameter(57, "Loading", _loading);
        builder.AddComponentParameter(58, "EmptyNote", EmptyNote);
        builder.AddComponentParameter(59, "Failure", FailureContent);
        builder.AddComponentParameter(60, "TotalNote", TotalNote);
        builder.AddComponentParameter(61, "Note", _note);
        // Excel button in the bar. It is disabled when nothing matches, and its Build delegate
        // runs PeopleExcelAsync only when pressed. The note formats the total with N0, for example
        // 1234 as "1,234 people" under a culture that groups with commas.
        builder.AddAttribute(62, "BarExtras", (RenderFragment)(extras =>
        {
            extras.OpenComponent<DsExcelButton>(63);
            extras.AddComponentParameter(64, "Label", "People");
            extras.AddComponentParameter(65, "Note", $"{_matched:N0} people");
            extras.AddComponentParameter(66, "FileName", "People");
            extras.AddComponentParameter(67, "Audited", true);
            extras.AddComponentParameter(68, "Build", new Func<Task<byte[]>>(PeopleExcelAsync));
            extras.AddComponentParameter(69, "Disabled", _matched == 0);
            extras.AddComponentParameter(70, "Title", "Export every person in this list to Excel, with the record fields you may see for each");
            extras.CloseComponent();
        }));
        // Keeps the grid instance so ShowSearch, ApplySort, SearchForAsync, BuildExport and
        // BuildXlsx can be called on it later.
        builder.AddComponentReferenceCapture(71, value => _grid = (EvtaRel.UI.Components.DsDataGrid<UserListDto>)value);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes a warning bar using the numbers seq through seq+7, so callers must space their
    /// starting numbers by at least eight.
    /// </summary>
    private static void WarnBar(RenderTreeBuilder builder, int seq, string text)
    {
        builder.OpenElement(seq, "div");
        builder.AddAttribute(seq + 1, "class", "ibar");
        builder.AddAttribute(seq + 2, "data-t", "warn");
        builder.OpenElement(seq + 3, "span");
        builder.AddAttribute(seq + 4, "class", "ibar-t");
        builder.OpenElement(seq + 5, "span");
        builder.AddAttribute(seq + 6, "class", "ibar-s");
        builder.AddContent(seq + 7, text);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the line describing what an export covers from the scope, search, picks and filters.
    /// withPick adds the quick-pick TotalNote; the Excel path passes true and the CSV path passes
    /// false.
    /// </summary>
    private string ExportCovers(bool withPick)
    {
        bool teamPicked = _smart.TeamIds is { Count: > 0 };
        // Team scope names are only named when the scope actually limits the list: not when the
        // search picked its own teams, and not when ListTeamIds is null because text or the ended
        // scope lifted the scope.
        IReadOnlyList<string>? scopeNames = teamPicked || ListTeamIds == null ? null : ScopeNames;
        return PeopleExportCovers.Line(ShowTerminated, scopeNames, teamPicked, _smart.Text, _smart.Pills,
            _positions, _leaders, withPick ? TotalNote : null, _police);
    }

    /// <summary>
    /// Teams picked in the search win. Otherwise the shell scope applies only when there is no
    /// search text and the view is current. For example, scope [A, B] with text "smith" gives null,
    /// so the search covers everyone and FirstTeamIds ranks A and B first instead.
    /// </summary>
    private int[]? ListTeamIds => _smart.TeamIds is { Count: > 0 } picked
        ? picked.ToArray()
        : !string.IsNullOrWhiteSpace(_smart.Text) || ShowTerminated ? null : TeamScopeRules.Ids(_appliedScope);

    /// <summary>
    /// Null while there is no failure, which tells the grid to show rows rather than the inline
    /// error.
    /// </summary>
    private RenderFragment? FailureContent => _loadFailure == null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(72);
        builder.AddComponentParameter(73, "Title", "The people list did not load");
        builder.AddComponentParameter(74, "Message", _loadFailure);
        builder.CloseComponent();
    };

    /// <summary>
    /// True when the shell has a scope but this list is not held to it, because the search picked
    /// teams, has text, or the view shows ended records.
    /// </summary>
    private bool PastTeam => _appliedScope.Count > 0
        && (_smart.TeamIds is { Count: > 0 } || !string.IsNullOrWhiteSpace(_smart.Text) || ShowTerminated);

    /// <summary>
    /// Snapshot for the shell: total, the loaded flag, ended scope, whether text was typed, whether
    /// panel or quick picks apply, and PastTeam.
    /// </summary>
    private PeopleListCount Counted => new(_matched, true, ShowTerminated, !string.IsNullOrWhiteSpace(_typed),
        _panelPicked || _quick != null, PastTeam);

    /// <summary>
    /// Builds the live-region text from the chips, the count and the search note. For 1 match with
    /// no chips it reads "1 person."; when a failure is set it clears the text so no stale count is
    /// spoken.
    /// </summary>
    private void Announce()
    {
        if (_loadFailure != null)
        {
            _announcement = null;
            return;
        }
        string count = _matched.ToString("N0") + " " + (_matched == 1 ? "person" : "people") + ".";
        string reading = _pills.Count > 0
            ? "Search read as " + string.Join(", ", _pills.Select(p => p.Key + " " + p.Value)) + ". "
            : string.Empty;
        string note = string.IsNullOrEmpty(_searchNote) ? string.Empty : " " + _searchNote;
        _announcement = reading + count + note;
    }

    private bool ShowTerminated => _scope == "terminated";

    /// <summary>
    /// Uses the quick pick's noun when there is one. With no pick and the ended scope it reads "No
    /// ended records in this scope".
    /// </summary>
    private string EmptyTitle
    {
        get
        {
            string? noun = QuickEmptyNoun;
            if (noun == null)
                return ShowTerminated ? "No ended records in this scope" : "No people in this scope";
            return ShowTerminated ? "No ended " + noun + " in this scope" : "No current " + noun + " in this scope";
        }
    }

    /// <summary>
    /// Only a quick pick produces a note; its wording depends on the pick's kind, value and the
    /// look-ahead days.
    /// </summary>
    private string? TotalNote => _quick is { } pick
        ? PeopleQuickFilterRules.TotalNoteFor(pick.Kind, pick.Value, LookAhead)
        : null;

    /// <summary>
    /// Releases the freshness registration so the tracker stops calling RefreshAsync on a disposed
    /// pane.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }

    /// <summary>
    /// Takes one KeptLoad for the list and one for settings, builds the columns, and registers for
    /// freshness. It then starts the settings read. If the settings are not known by the time that
    /// call first yields, it waits for them, so the first list query already knows the ended,
    /// police and coming-up permissions. The final await makes initialization finish only after
    /// both are done.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _keptList = KeptLoad.For(Provider);
        _keptSettings = KeptLoad.For(Provider);
        BuildColumns();
        _freshnessSource = Freshness?.Register(RefreshAsync);
        Task settings = LoadComingUpSettingsAsync();
        if (!_comingUpKnown)
            await settings;
        await LoadAsync();
        await settings;
    }

    private bool ComingUpOn => _seesComingUp && _comingUp is { Show: true };

    private int LookAhead => _comingUp?.LookAheadDays ?? 30;

    /// <summary>
    /// The callback applies the permissions and settings. If ended records are no longer visible
    /// while the ended scope is chosen, the scope falls back to current. FollowPoliceCheck rebuilds
    /// the columns when police visibility changes how many police columns are wanted.
    /// </summary>
    private async Task LoadComingUpSettingsAsync()
    {
        try
        {
            await _keptSettings.RunAsync<ComingUpRead>("people.coming-up", ReadComingUpAsync, read =>
            {
                _seesComingUp = read.Sees;
                _comingUp = read.Settings;
                _seesEnded = read.SeesEnded;
                if (!_seesEnded && ShowTerminated)
                    _scope = "current";
                _seesPolice = read.SeesPolice;
                FollowPoliceCheck();
                _comingUpKnown = true;
            }, null, null);
        }
        catch
        {
            _comingUp = null;
            _comingUpKnown = true;
        }
    }

    /// <summary>
    /// A failed permission read propagates to the caller's catch. A failed settings read only drops
    /// the settings and keeps the coming-up visibility true, so the look-ahead falls back to its
    /// default.
    /// </summary>
    private async Task<ComingUpRead> ReadComingUpAsync()
    {
        UserPermissionsDto permissions = await Api!.GetCurrentUserPermissionsAsync();
        bool sees = permissions.IsAdministrator || permissions.HasPermission("PEOPLE_VIEW_COMING_UP");
        bool seesEnded = EndedPeopleRules.SeesEnded(permissions.IsSuperAdmin, permissions.RoleRank,
            permissions.HasPermission("USERS_VIEW_TERMINATED"));
        bool seesPolice = PeopleTabs.ShowsPoliceChecks(permissions.IsAdministrator, permissions);
        if (!sees)
            return new ComingUpRead(false, null, seesEnded, seesPolice);
        try
        {
            ComingUpSettingsDto settings = await Api!.GetComingUpSettingsAsync();
            return new ComingUpRead(true, settings, seesEnded, seesPolice);
        }
        catch
        {
            return new ComingUpRead(true, null, seesEnded, seesPolice);
        }
    }

    /// <summary>
    /// Derived from the quick pick alone; null means no coming-up filter, which is what SoonActive
    /// tests.
    /// </summary>
    private string? AppliedComingUp => PeopleQuickFilterRules.ComingUpFor(_quick?.Kind, _quick?.Value ?? string.Empty);

    private bool SoonActive => AppliedComingUp != null;

    /// <summary>
    /// A kind that ComingUpRules.Parse cannot read becomes the enum's default value through
    /// GetValueOrDefault rather than failing.
    /// </summary>
    private static ComingUpEvent ToEvent(ComingUpEventDto e) =>
        new(ComingUpRules.Parse(e.Kind).GetValueOrDefault(), e.Date, e.Days, e.Years);

    /// <summary>
    /// Chips appear only when coming-up is on and visible, and only for events within ChipLeadDays.
    /// With a lead of 7 days, events 3 and 12 days away yield only the 3-day chip.
    /// </summary>
    private IEnumerable<ComingUpEvent> ChipEvents(UserListDto row)
    {
        if (!ComingUpOn || row.ComingUp is not { Count: > 0 } events)
            return Array.Empty<ComingUpEvent>();
        return events.Where(e => e.Days <= _comingUp!.ChipLeadDays).Select(ToEvent);
    }

    /// <summary>
    /// Picks the row's first event of the kind the quick pick filters on; null when no coming-up
    /// filter applies or the row has no such event.
    /// </summary>
    private ComingUpEvent? SoonOf(UserListDto row)
    {
        string? kind = AppliedComingUp;
        ComingUpEventDto? soon = kind == null ? null : row.ComingUp?.FirstOrDefault(e => e.Kind == kind);
        return soon == null ? null : ToEvent(soon);
    }

    /// <summary>
    /// Panel picks that PoliceCheckStandingRules.Parse cannot read are dropped by OfType. An empty
    /// result becomes null so it counts as no pick.
    /// </summary>
    private IReadOnlyList<PoliceCheckStanding>? PickedPolice
    {
        get
        {
            List<PoliceCheckStanding>? picked = _police?
                .Select(p => PoliceCheckStandingRules.Parse(p))
                .OfType<PoliceCheckStanding>()
                .ToList();
            return picked is { Count: > 0 } ? picked : null;
        }
    }

    /// <summary>
    /// Merges the search's police checks with the panel picks through PeopleQuickFilterRules.Both,
    /// passing PoliceCheckStandingRules.None as its third argument.
    /// </summary>
    private IReadOnlyList<PoliceCheckStanding>? AppliedPoliceChecks =>
        PeopleQuickFilterRules.Both<PoliceCheckStanding>(_smart.PoliceChecks, PickedPolice, PoliceCheckStandingRules.None);

    private bool PoliceActive => AppliedPoliceChecks is { Count: > 0 };

    /// <summary>
    /// 0 when police checks are not visible, 1 for a filter-only police column, and 2 for a shown
    /// police column once a police filter applies.
    /// </summary>
    private int PoliceColumnsWanted => !_seesPolice ? 0 : PoliceActive ? 2 : 1;

    /// <summary>
    /// FilterOnly is fixed when the columns are built, so a change between 1 and 2 needs a rebuild;
    /// equal counts skip the rebuild.
    /// </summary>
    private void FollowPoliceCheck()
    {
        if (PoliceColumnsWanted != _policeColumns)
            BuildColumns();
    }

    /// <summary>
    /// Reloads only when TeamScopeRules.Same reports that the incoming scope differs from the
    /// applied one, and returns to page one because the match set changed.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (TeamScopeRules.Same(_appliedScope, Scope))
            return;
        _appliedScope = Scope;
        _page = 1;
        await LoadAsync();
    }

    /// <summary>
    /// Public reload used by the shell and passed to the freshness tracker. StateHasChanged is
    /// needed because the call can come from outside a UI event.
    /// </summary>
    public async Task RefreshAsync()
    {
        await LoadAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Each call takes a new sequence number; every callback and catch compares it with _loadSeq,
    /// so a slower earlier load never overwrites a newer one. StateHasChanged before the first
    /// await makes the loading placeholder visible at once. An offline sitting cancels any kept
    /// online run and reads the local copy instead.
    /// </summary>
    private async Task LoadAsync()
    {
        int seq = ++_loadSeq;
        FollowPoliceCheck();
        _loadFailure = null;
        _loading = Querying;
        StateHasChanged();
        if (Offline.InSitting)
        {
            _keptList.Cancel();
            await LoadFromCopyAsync(seq);
            return;
        }
        try
        {
            // The show callback runs only for the newest load. The completion callback clears the
            // placeholder only for the newest load.
            await _keptList.RunAsync<PeopleRead>(PeopleKey, ReadPeopleAsync,
                read => seq == _loadSeq ? ShowPeopleAsync(read) : Task.CompletedTask,
                () =>
                {
                    if (seq != _loadSeq)
                        return;
                    _loading = null;
                    StateHasChanged();
                },
                null);
        }
        catch (Exception ex) when (seq == _loadSeq)
        {
            _loadFailure = ex.ToUserMessage();
            _rows = [];
            _outsideIds = [];
            _matched = 0;
            _figures = [];
            _soonFigures = [];
            await CountChanged.InvokeAsync(PeopleListCount.Failed);
        }
        catch
        {
        }
        finally
        {
            // The placeholder is cleared by the load that is still current, so a stale load
            // finishing late cannot hide a newer load's placeholder.
            if (seq == _loadSeq)
                _loading = null;
        }
    }

    /// <summary>
    /// Key for the kept list result, printed from every input that shapes the answer, including
    /// page, sort, grouping and the police and coming-up state. Any new query input must be added
    /// here, or two different queries would share one key.
    /// </summary>
    private string PeopleKey => KeptScreens.Key("people.list", KeptScreens.Print(new
    {
        Kinds = AppliedKinds,
        Positions = AppliedPositions,
        PickedPositions = _positions,
        Leaders = _leaders,
        Smart = _smart,
        Ended = ShowTerminated,
        TeamIds = ListTeamIds,
        FirstTeamIds,
        SortKey = GroupedSortKey,
        Descending = _sortDescending,
        Group = _group,
        Page = _page,
        ComingUp = AppliedComingUp,
        ComingUpOn,
        PoliceChecks = AppliedPoliceChecks,
        SeesPolice = _seesPolice,
    }));

    /// <summary>
    /// Sends one bundle of named asks. Each option group leaves out its own filter: position
    /// options drop positions and leader options drop leaders, so a pick does not hide its
    /// alternatives. Kind and coming figures use the search's kinds and the raw panel positions
    /// without the coming-up filter, so the tiles and toggles do not shrink to the current pick.
    /// </summary>
    private async Task<PeopleRead> ReadPeopleAsync()
    {
        int[]? teamIds = ListTeamIds;
        IReadOnlyList<UserType>? kinds = AppliedKinds;
        string[]? positions = AppliedPositions;
        string? comingUp = AppliedComingUp;
        string? dimension = PeopleGroupRules.Dimension(_group);
        var asks = new List<PeopleAskDto>
        {
            new() { Key = "list", Kind = "list", Query = ListQuery(PeopleQuery(kinds, teamIds, positions, _leaders, comingUp)) },
            new() { Key = "facets", Kind = "facets", Query = PeopleQuery(kinds, teamIds, positions, _leaders, comingUp) },
            GroupsAsk("position-options", "position", PeopleQuery(kinds, teamIds, null, _leaders, comingUp)),
            GroupsAsk("leader-options", "supervisor", PeopleQuery(kinds, teamIds, positions, null, comingUp)),
            GroupsAsk("kinds", "type", PeopleQuery(_smart.UserTypes, teamIds, _positions, _leaders, null)),
        };
        if (dimension != null)
            asks.Add(GroupsAsk("group", dimension, PeopleQuery(kinds, teamIds, positions, _leaders, comingUp)));
        if (ComingUpOn)
            asks.Add(GroupsAsk("coming", "coming", PeopleQuery(_smart.UserTypes, teamIds, _positions, _leaders, null)));
        // Police options use only the search's police checks, not the panel picks, so the panel
        // keeps offering every standing.
        if (_seesPolice)
        {
            PeopleQueryDto police = PeopleQuery(kinds, teamIds, positions, _leaders, comingUp);
            police.PoliceChecks = _smart.PoliceChecks?.ToArray();
            asks.Add(GroupsAsk("police-options", "police", police));
        }

        // A null bundle means the screen endpoint gave nothing, and the same data is then read
        // with one call per route.
        ScreenBundle? screen = await Api!.GetPeopleScreenAsync(new PeopleScreenRequest { Asks = asks });
        if (screen == null)
            return await ReadPeopleRouteByRouteAsync();

        // The list and facets failures propagate to LoadAsync. Every group read goes through
        // GroupsOrEmptyAsync, so a failed group leaves an empty list rather than failing the load.
        Task<PagedResult<UserListDto>> usersTask = screen.UsersAsync("list");
        Task<UserFacetsDto> facetsTask = screen.FacetsAsync("facets");
        Task<List<UserGroupCountDto>> positionOptionsTask = GroupsOrEmptyAsync(screen, "position-options");
        Task<List<UserGroupCountDto>> leaderOptionsTask = GroupsOrEmptyAsync(screen, "leader-options");
        Task<List<UserGroupCountDto>> kindFiguresTask = GroupsOrEmptyAsync(screen, "kinds");
        Task<List<UserGroupCountDto>> groupTask = dimension == null
            ? Task.FromResult(new List<UserGroupCountDto>())
            : GroupsOrEmptyAsync(screen, "group");
        Task<List<UserGroupCountDto>> comingFiguresTask = ComingUpOn
            ? GroupsOrEmptyAsync(screen, "coming")
            : Task.FromResult(new List<UserGroupCountDto>());
        Task<List<UserGroupCountDto>> policeOptionsTask = _seesPolice
            ? GroupsOrEmptyAsync(screen, "police-options")
            : Task.FromResult(new List<UserGroupCountDto>());
        await Task.WhenAll(usersTask, facetsTask, positionOptionsTask, leaderOptionsTask, kindFiguresTask,
            groupTask, comingFiguresTask, policeOptionsTask);

        // The group counts are re-keyed into the grid's bucket keys; the other groups are turned
        // into filter options or kept as raw figures.
        return new PeopleRead(await usersTask, await facetsTask, Rekeyed(await groupTask),
            AsOptions(await positionOptionsTask), AsOptions(await leaderOptionsTask),
            await kindFiguresTask, await comingFiguresTask, AsOptions(await policeOptionsTask));
    }

    /// <summary>
    /// FirstTeamIds is set on the list ask only; the facet and group asks do not carry it.
    /// </summary>
    private PeopleQueryDto ListQuery(PeopleQueryDto query)
    {
        query.FirstTeamIds = FirstTeamIds;
        return query;
    }

    /// <summary>
    /// Builds a fresh DTO on each call, with arrays copied through ToArray, so changing one ask, as
    /// the police ask does, leaves the others untouched. Page and PageSize ride on every ask,
    /// together with the sort key and direction.
    /// </summary>
    private PeopleQueryDto PeopleQuery(IReadOnlyList<UserType>? userTypes, int[]? teamIds, string[]? positions,
        string[]? leaders, string? comingUp) => new()
    {
        UserTypes = userTypes?.ToArray(),
        RoleIds = _smart.RoleIds?.ToArray(),
        Search = _smart.Text,
        IsActive = !ShowTerminated,
        Status = _smart.Status,
        RegionIds = _smart.RegionIds?.ToArray(),
        DistrictIds = _smart.DistrictIds?.ToArray(),
        EthnicityIds = _smart.EthnicityIds?.ToArray(),
        Gender = _smart.Gender,
        LanguageIds = _smart.LanguageIds?.ToArray(),
        DisabilityIds = _smart.DisabilityIds?.ToArray(),
        SupervisorId = _smart.SupervisorId,
        AssignedToId = _smart.AssignedToId,
        FilterByCurrentUserTeam = _smart.FilterByCurrentUserTeam,
        EmploymentType = _smart.EmploymentType,
        HireDateFrom = _smart.Dates.StartDateFrom,
        HireDateTo = _smart.Dates.StartDateTo,
        DateOfBirthFrom = _smart.Dates.DateOfBirthFrom,
        DateOfBirthTo = _smart.Dates.DateOfBirthTo,
        ReferredFrom = _smart.Dates.ReferredFrom,
        ReferredTo = _smart.Dates.ReferredTo,
        TeamIds = teamIds,
        SortBy = GroupedSortKey,
        SortDescending = _sortDescending,
        Page = _page,
        PageSize = PageSize,
        Positions = positions,
        PrimaryTeamLeaders = leaders,
        ComingUp = comingUp,
        PoliceChecks = AppliedPoliceChecks?.ToArray(),
    };

    /// <summary>
    /// Mirrors the bundle with one call per route. Arguments are positional, so their order must
    /// match the client method signatures. As in the bundle, users and facets failures propagate
    /// while every group count falls back to empty.
    /// </summary>
    private async Task<PeopleRead> ReadPeopleRouteByRouteAsync()
    {
        int[]? teamIds = ListTeamIds;
        IReadOnlyList<UserType>? kinds = AppliedKinds;
        string[]? positions = AppliedPositions;
        Task<PagedResult<UserListDto>> usersTask = Api!.GetUsersAsync(kinds, _smart.RoleIds, !ShowTerminated,
            _smart.Status, _smart.Text, _smart.RegionIds, _smart.EthnicityIds, _smart.Gender, _smart.LanguageIds,
            _smart.SupervisorId, _smart.AssignedToId, _smart.FilterByCurrentUserTeam, _smart.EmploymentType,
            _smart.Dates.StartDateFrom, _smart.Dates.StartDateTo, teamIds, GroupedSortKey, _sortDescending, _page,
            PageSize, _smart.Dates.DateOfBirthFrom, _smart.Dates.DateOfBirthTo, _smart.Dates.ReferredFrom,
            _smart.Dates.ReferredTo, _smart.DisabilityIds, positions, _leaders, AppliedComingUp, _smart.DistrictIds,
            null, AppliedPoliceChecks);
        Task<UserFacetsDto> facetsTask = Api!.GetUserFacetsAsync(kinds, _smart.RoleIds, _smart.Text, _smart.RegionIds,
            _smart.Gender, _smart.SupervisorId, _smart.AssignedToId, _smart.FilterByCurrentUserTeam, teamIds,
            _smart.Dates.StartDateFrom, _smart.Dates.StartDateTo, _smart.Dates.DateOfBirthFrom,
            _smart.Dates.DateOfBirthTo, _smart.Dates.ReferredFrom, _smart.Dates.ReferredTo, _smart.EthnicityIds,
            _smart.LanguageIds, _smart.DisabilityIds, _smart.EmploymentType, positions, _leaders, AppliedComingUp,
            _smart.DistrictIds, AppliedPoliceChecks);
        Task<IReadOnlyList<GridOption>> positionOptionsTask = OptionsAsync("position", teamIds, _leaders, null);
        Task<IReadOnlyList<GridOption>> leaderOptionsTask = OptionsAsync("supervisor", teamIds, null, positions);
        Task<Dictionary<string, int>?> groupCountsTask = GroupCountsAsync(teamIds);
        Task<List<UserGroupCountDto>> kindFiguresTask =
            GroupCountsFor("type", teamIds, _leaders, _positions, _smart.UserTypes, null, false);
        Task<List<UserGroupCountDto>> comingFiguresTask = ComingUpOn
            ? GroupCountsFor("coming", teamIds, _leaders, _positions, _smart.UserTypes, null, false)
            : Task.FromResult(new List<UserGroupCountDto>());
        Task<List<UserGroupCountDto>> policeOptionsTask = _seesPolice
            ? GroupCountsFor("police", teamIds, _leaders, positions, kinds, AppliedComingUp, true)
            : Task.FromResult(new List<UserGroupCountDto>());
        await Task.WhenAll(usersTask, facetsTask, groupCountsTask, positionOptionsTask, leaderOptionsTask,
            kindFiguresTask, comingFiguresTask, policeOptionsTask);

        return new PeopleRead(await usersTask, await facetsTask, await groupCountsTask,
            await positionOptionsTask, await leaderOptionsTask, await kindFiguresTask, await comingFiguresTask,
            AsOptions(await policeOptionsTask));
    }

    /// <summary>
    /// Writes a read into the view state. For example, on page 2 with a first count of 130, rows at
    /// positions 100+i are outside when 100+i ≥ 130, so rows 31 to 100 of that page are marked.
    /// </summary>
    private async Task ShowPeopleAsync(PeopleRead read)
    {
        var (users, facets, groupCounts, positionOptions, leaderOptions, kindFigures, comingFigures, policeOptions) = read;
        _figures = PeopleQuickFilterRules.Figures(kindFigures, Array.Empty<UserGroupCountDto>());
        _soonFigures = _figures.Count <= 0
            ? Array.Empty<PeopleQuickFigure>()
            : PeopleQuickFilterRules.ComingUpFigures(comingFigures);
        _groupCounts = groupCounts;
        // Replaced rather than cleared, with ordinal keys, so the grid receives a new dictionary
        // and no options linger from the previous read.
        _serverOptions = new Dictionary<string, IReadOnlyList<GridOption>>(StringComparer.Ordinal);
        if (positionOptions is { Count: > 0 })
            _serverOptions["position"] = positionOptions;
        if (leaderOptions is { Count: > 0 })
            _serverOptions["leader"] = leaderOptions;
        if (policeOptions is { Count: > 0 })
            _serverOptions["police"] = policeOptions;
        _rows = users.Items.ToList();
        _matched = users.TotalCount;
        _firstCount = FirstTeamIds != null ? users.FirstCount : null;
        _outsideIds = _firstCount is int inside
            ? _rows.Where((_, i) => (_page - 1) * PageSize + i >= inside).Select(r => r.Id).ToHashSet()
            : new HashSet<int>();
        // The Ended tab exists only for users who may see ended records; both tabs carry the facet
        // counts.
        _scopes = _seesEnded
            ?
            [
                new DsSegmentScope.Segment("current", "Current", facets.Current, null, null, null, null),
                new DsSegmentScope.Segment("terminated", "Ended", facets.Terminated, null, null, null, null),
            ]
            : [new DsSegmentScope.Segment("current", "Current", facets.Current, null, null, null, null)];
        // A successful online show clears the offline note and the cannot-open bar, and promotes
        // the search note to the unapplied bar.
        _note = null;
        _unapplied = _searchNote;
        _cannotOpen = null;
        _freshnessSource?.Loaded();
        await CountChanged.InvokeAsync(Counted);
    }

    /// <summary>
    /// Offline read of the local copy. It passes the raw typed text rather than the interpreted
    /// search, sorts by name, asks for current records only, and keeps only kinds and team ids from
    /// the filters. Figures, options and groups are cleared because the copy cannot answer them,
    /// and the sequence check after the await drops a stale reply.
    /// </summary>
    private async Task LoadFromCopyAsync(int seq)
    {
        try
        {
            PagedResult<UserListDto> copy = await Api!.GetUsersAsync(AppliedKinds, null, true, null,
                string.IsNullOrWhiteSpace(_typed) ? null : _typed, null, null, null, null, null, null, false, null,
                null, null, ListTeamIds, "name", _sortDescending, _page, PageSize, null, null, null, null, null, null,
                null, null, null, null, null);
            if (seq != _loadSeq)
                return;
            _rows = copy.Items.ToList();
            _outsideIds = [];
            _matched = copy.TotalCount;
            _figures = [];
            _soonFigures = [];
            _groupCounts = null;
            _serverOptions = new Dictionary<string, IReadOnlyList<GridOption>>(StringComparer.Ordinal);
            _scopes = [new DsSegmentScope.Segment("current", "Current", copy.TotalCount, null, null, null, null)];
            _note = PeopleOfflineRules.Note(copy.TotalCount, _typed);
            _unapplied = null;
            _cannotOpen = null;
            await CountChanged.InvokeAsync(Counted);
        }
        catch (Exception ex) when (seq == _loadSeq)
        {
            _loadFailure = ex.ToUserMessage();
            _rows = [];
            _outsideIds = [];
            _matched = 0;
            _figures = [];
            _soonFigures = [];
            await CountChanged.InvokeAsync(PeopleListCount.Failed);
        }
        catch
        {
        }
        finally
        {
            if (seq == _loadSeq)
                _loading = null;
        }
    }

    /// <summary>
    /// Ignores a repeat of the current scope; otherwise it returns to page one and reloads.
    /// </summary>
    private async Task SetScopeAsync(string scope)
    {
        if (_scope == scope)
            return;
        _scope = scope;
        _page = 1;
        await LoadAsync();
    }

    /// <summary>
    /// Blank input becomes null, and an unchanged term returns at once. After each await, a changed
    /// _typed means a newer search has taken over, so this one stops before loading or announcing.
    /// </summary>
    private async Task SearchAsync(string term)
    {
        string? next = string.IsNullOrWhiteSpace(term) ? null : term.Trim();
        if (_typed == next)
            return;
        _typed = next;
        if (next != null)
        {
            _loading = Reading;
            StateHasChanged();
        }
        await ReadQueryAsync(next);
        if (_typed != next)
            return;
        _page = 1;
        await LoadAsync();
        if (_typed != next)
            return;
        Announce();
        StateHasChanged();
    }

    /// <summary>
    /// Blank input resets the reading to empty. Otherwise the reading is looked up in the kept
    /// store under a key built from the query and kept after a server read, so a repeated search
    /// skips the interpretation call.
    /// </summary>
    private async Task ReadQueryAsync(string? query)
    {
        if (string.IsNullOrWhiteSpace(query))
        {
            _smart = PeopleSmartQuery.Empty;
            _searchNote = null;
            _pills = [];
            return;
        }
        try
        {
            string key = "people.reading|" + query;
            if (_keptList.Kept is not { } kept || !kept.TryGet(key, out PeopleSmartQuery reading))
            {
                reading = PeopleSmartQuery.From(await Api!.SmartSearchAsync(query));
                _keptList.Kept?.Keep(key, reading);
            }
            // A newer search has replaced this query while the reading was in flight, so its
            // result is discarded.
            if (_typed != query)
                return;
            _smart = reading;
            _searchNote = _smart.Warnings.Count > 0 ? string.Join(" ", _smart.Warnings) : null;
            // Police-check terms are removed for users who may not see them, and the removal is
            // appended to the search note so the user learns part of the search was dropped.
            if (!_seesPolice)
            {
                string? dropped = null;
                _smart = _smart.WithoutPoliceCheck("police checks are not yours to see", out dropped);
                if (dropped != null)
                    _searchNote = _searchNote == null ? dropped : _searchNote + " " + dropped;
            }
        }
        catch
        {
            // The server could not read the search, so the local reading stands in.
            if (_typed != query)
                return;
            // The local parse turns into the same query shape, with its own note, so the rest of
            // the load is unchanged.
            PeopleSearch local = PeopleSearchRules.Parse(query);
            _smart = PeopleSmartQuery.FromLocal(local);
            _searchNote = PeopleSearchRules.Note(local);
        }
        // Rebuilt after both the server and the local readings, but not when a stale reading
        // returned early.
        BuildPills();
    }

    /// <summary>
    /// Removes one reading part by key and rebuilds the chips before reloading from page one.
    /// </summary>
    private async Task DropPillAsync(string key)
    {
        _smart = _smart.Without(key);
        BuildPills();
        _page = 1;
        await LoadAsync();
        Announce();
        StateHasChanged();
    }

    /// <summary>
    /// Removing the text chip leaves the other reading parts. The remaining words become the typed
    /// text, or null when none are left, and are written back into the grid's search box so that
    /// box matches the query.
    /// </summary>
    private async Task DropTextAsync()
    {
        _smart = _smart.WithoutText();
        string words = _smart.ReadingWords;
        _typed = words.Length == 0 ? null : words;
        _grid?.ShowSearch(words);
        BuildPills();
        _page = 1;
        await LoadAsync();
        Announce();
        StateHasChanged();
    }

    /// <summary>
    /// The search text chip comes first, then one chip per reading part.
    /// </summary>
    private void BuildPills()
    {
        var pills = new List<GridChip>();
        if (_smart.Text is string text)
            pills.Add(new GridChip("Search", text, DropTextAsync));
        pills.AddRange(_smart.Pills.Select(p => new GridChip(p.Label, p.Value, () => DropPillAsync(p.Key))));
        _pills = pills;
    }

    /// <summary>
    /// Changes only the page, so the query, sort and filters stay as they are.
    /// </summary>
    private async Task GoToPageAsync(int page)
    {
        _page = page;
        await LoadAsync();
    }

    /// <summary>
    /// Takes position, leader and police picks from the panel; police picks are ignored for users
    /// who may not see police checks.
    /// </summary>
    private async Task FilterAsync(IReadOnlyDictionary<string, IReadOnlyList<string>> picks)
    {
        _positions = Picked(picks, "position");
        _leaders = Picked(picks, "leader");
        _police = _seesPolice ? Picked(picks, "police") : null;
        _panelPicked = picks.Any(p => p.Value.Count > 0);
        _page = 1;
        await LoadAsync();
    }

    /// <summary>
    /// A missing key or an empty list both give null, which the queries treat as no filter.
    /// </summary>
    private static string[]? Picked(IReadOnlyDictionary<string, IReadOnlyList<string>> picks, string key) =>
        picks.TryGetValue(key, out IReadOnlyList<string>? values) && values.Count > 0 ? values.ToArray() : null;

    private bool IsPicked(PeopleQuickFigure figure) =>
        _quick is { } pick && pick.Kind == figure.Kind && pick.Value == figure.Value;

    private static string FigureLabel(PeopleQuickFigure figure) => PeopleQuickFilterRules.Label(figure);

    /// <summary>
    /// Tiles need both a clients and a staff figure, or none are shown. With 40 clients and 12
    /// staff, the counts are 40, 12 and 52 under "_all".
    /// </summary>
    private GridTiles<UserListDto>? KindTiles
    {
        get
        {
            PeopleQuickFigure? clients = _figures.FirstOrDefault(f => f.Kind == "clients");
            if (clients == null || _figures.FirstOrDefault(f => f.Kind == "staff") is not { } staff)
                return null;
            return new GridTiles<UserListDto>
            {
                Column = "record",
                Value = r => r.UserType == UserType.Client ? "clients" : "staff",
                Label = "Record",
                Order = ["clients", "staff"],
                Labels = new Dictionary<string, string> { ["clients"] = "Clients", ["staff"] = "Staff" },
                Offered = ["clients", "staff"],
                Counts = new Dictionary<string, int>
                {
                    ["_all"] = clients.Count + staff.Count,
                    ["clients"] = clients.Count,
                    ["staff"] = staff.Count,
                },
                Picked = _quick is { Kind: "clients" or "staff" } pick ? pick.Kind : string.Empty,
            };
        }
    }

    /// <summary>
    /// An empty kind clears the pick. QuickPick is a record, so an equal pick compares equal and
    /// does not reload.
    /// </summary>
    private async Task PickKindAsync(string kind)
    {
        QuickPick? pick = kind.Length == 0 ? null : new QuickPick(kind, string.Empty);
        if (pick == _quick)
            return;
        bool wasSoon = SoonActive;
        _quick = pick;
        FollowComingUp(wasSoon);
        _page = 1;
        await LoadAsync();
    }

    /// <summary>
    /// One tab per scope segment, marked active when its key matches _scope.
    /// </summary>
    private IReadOnlyList<GridToggle>? LifecycleTabs => _scopes.Count == 0 ? null
        : _scopes.Select(s => new GridToggle(s.Label, s.Key == _scope,
            EventCallback.Factory.Create(this, () => SetScopeAsync(s.Key)), s.Count, null)).ToList();

    /// <summary>
    /// One toggle per coming-up figure; choosing a picked one again clears it in PickAsync.
    /// </summary>
    private IReadOnlyList<GridToggle>? ComingUpToggles => _soonFigures.Count == 0 ? null
        : _soonFigures.Select(f => new GridToggle(SoonWord(f), IsPicked(f),
            EventCallback.Factory.Create(this, () => PickAsync(f)), f.Count, FigureTitle(f))).ToList();

    /// <summary>
    /// Any value other than "birthday" is labelled as work anniversaries.
    /// </summary>
    private static string SoonWord(PeopleQuickFigure figure) =>
        figure.Value == "birthday" ? "Birthdays" : "Work anniversaries";

    private string FigureTitle(PeopleQuickFigure figure)
    {
        string noun = PeopleQuickFilterRules.NounFor(figure.Kind, figure.Value, LookAhead);
        if (IsPicked(figure))
            return "Showing " + noun + " only. Select again to show everyone.";
        return figure.Kind == "soon" ? "Show " + noun + ", soonest first" : "Show " + noun + " only";
    }

    private string? QuickEmptyNoun => _quick is { } pick
        ? PeopleQuickFilterRules.EmptyNounFor(pick.Kind, pick.Value, LookAhead)
        : null;

    /// <summary>
    /// Combines the search's kinds with the quick pick's kinds through PeopleQuickFilterRules.Both.
    /// </summary>
    private IReadOnlyList<UserType>? AppliedKinds => PeopleQuickFilterRules.Both<UserType>(_smart.UserTypes,
        PeopleQuickFilterRules.KindsFor(_quick?.Kind), PeopleQuickFilterRules.NoKind);

    /// <summary>
    /// Combines panel positions with the quick pick's positions in the same way and copies the
    /// result to an array.
    /// </summary>
    private string[]? AppliedPositions => PeopleQuickFilterRules.Both<string>(_positions,
        _quick is { } pick ? PeopleQuickFilterRules.PositionsFor(pick.Kind, pick.Value) : null,
        PeopleQuickFilterRules.NoPosition)?.ToArray();

    /// <summary>
    /// Toggles the figure: a second choice clears the pick. FollowComingUp adjusts the columns and
    /// sort before the reload.
    /// </summary>
    private async Task PickAsync(PeopleQuickFigure figure)
    {
        bool wasSoon = SoonActive;
        _quick = IsPicked(figure) ? null : new QuickPick(figure.Kind, figure.Value);
        FollowComingUp(wasSoon);
        _page = 1;
        await LoadAsync();
    }

    /// <summary>
    /// Public entry for running a search from elsewhere. It clears the quick pick and picks the
    /// scope, with ended allowed only when visible. It loads here only when the term is unchanged,
    /// because SearchAsync would then return early, or when there is no grid; otherwise the load is
    /// left to the grid search call.
    /// </summary>
    public async Task SearchForAsync(string term, bool ended)
    {
        string trimmed = term.Trim();
        bool sameTerm = _typed == (trimmed.Length == 0 ? null : trimmed);
        bool wasSoon = SoonActive;
        _quick = null;
        FollowComingUp(wasSoon);
        _scope = ended && _seesEnded ? "terminated" : "current";
        _page = 1;
        if (_grid != null)
            await _grid.SearchForAsync(trimmed);
        if (sameTerm || _grid == null)
            await LoadAsync();
    }

    /// <summary>
    /// Does nothing unless coming-up was or is applied. Applying it adds the coming-up column and
    /// sorts soonest first. Lifting it restores the initial sort only when the sort is still on the
    /// coming-up column, so a sort the user chose since then is kept.
    /// </summary>
    private void FollowComingUp(bool wasSoon)
    {
        if (!wasSoon && !SoonActive)
            return;
        BuildColumns();
        if (SoonActive)
        {
            _sortKey = "coming";
            _sortDescending = false;
            _grid?.ApplySort(new GridSort("coming", false));
            return;
        }
        if (_sortKey == "coming")
        {
            _sortKey = _initialSort.Key;
            _sortDescending = _initialSort.Descending;
            _grid?.ApplySort(_initialSort);
        }
    }

    /// <summary>
    /// Ignores a repeat of the current group key; otherwise it returns to page one and reloads.
    /// </summary>
    private async Task GroupAsync(string key)
    {
        if (_group == key)
            return;
        _group = key;
        _page = 1;
        await LoadAsync();
    }

    /// <summary>
    /// While a group is set, the server sorts by the group's dimension in place of the user's sort
    /// key.
    /// </summary>
    private string GroupedSortKey => PeopleGroupRules.Dimension(_group) ?? ServerSortKey;

    /// <summary>
    /// Null when nothing is grouped; otherwise counts for the grouping dimension under the current
    /// filters.
    /// </summary>
    private async Task<Dictionary<string, int>?> GroupCountsAsync(int[]? teamIds)
    {
        string? dimension = PeopleGroupRules.Dimension(_group);
        if (dimension == null)
            return null;
        List<UserGroupCountDto> counts = await GroupCountsFor(dimension, teamIds, _leaders, AppliedPositions);
        return Rekeyed(counts);
    }

    /// <summary>
    /// Maps each server value to the grid's bucket key and sums values that share a bucket. For
    /// example, two values with counts 4 and 6 that map to one bucket give 10. An empty list gives
    /// null.
    /// </summary>
    private Dictionary<string, int>? Rekeyed(List<UserGroupCountDto> counts) => counts.Count == 0 ? null
        : counts.GroupBy(c => PeopleGroupRules.BucketKey(_group, c.Value))
            .ToDictionary(g => g.Key, g => g.Sum(c => c.Count), StringComparer.Ordinal);

    private Task<List<UserGroupCountDto>> GroupCountsFor(string groupBy, int[]? teamIds, string[]? leaders,
        string[]? positions) =>
        GroupCountsFor(groupBy, teamIds, leaders, positions, AppliedKinds, AppliedComingUp, false);

    /// <summary>
    /// Any failure yields an empty list. With policeOptions true, only the search's police checks
    /// filter the counts, so panel police picks do not narrow their own options.
    /// </summary>
    private async Task<List<UserGroupCountDto>> GroupCountsFor(string groupBy, int[]? teamIds, string[]? leaders,
        string[]? positions, IReadOnlyList<UserType>? userTypes, string? comingUp = null, bool policeOptions = false)
    {
        try
        {
            return await Api!.GetUserGroupCountsAsync(groupBy, userTypes, !ShowTerminated, _smart.Status, _smart.Text,
                teamIds, positions, leaders, _smart.RoleIds, _smart.RegionIds, _smart.EthnicityIds,
                _smart.LanguageIds, _smart.DisabilityIds, _smart.Gender, _smart.SupervisorId, _smart.AssignedToId,
                _smart.FilterByCurrentUserTeam, _smart.EmploymentType, _smart.Dates.StartDateFrom,
                _smart.Dates.StartDateTo, _smart.Dates.DateOfBirthFrom, _smart.Dates.DateOfBirthTo,
                _smart.Dates.ReferredFrom, _smart.Dates.ReferredTo, comingUp, _smart.DistrictIds,
                policeOptions ? _smart.PoliceChecks : AppliedPoliceChecks);
        }
        catch
        {
            return new List<UserGroupCountDto>();
        }
    }

    private async Task<IReadOnlyList<GridOption>> OptionsAsync(string groupBy, int[]? teamIds, string[]? leaders,
        string[]? positions) =>
        AsOptions(await GroupCountsFor(groupBy, teamIds, leaders, positions));

    private static IReadOnlyList<GridOption> AsOptions(List<UserGroupCountDto> counts) =>
        counts.Select(c => new GridOption(c.Value, c.Count)).ToList();

    /// <summary>
    /// The grid's "leader" column sorts on the server's "supervisor" field; every other key passes
    /// through.
    /// </summary>
    private string ServerSortKey => _sortKey == "leader" ? "supervisor" : _sortKey;

    /// <summary>
    /// A null sort means name ascending. An unchanged key and direction do not reload.
    /// </summary>
    private async Task SortAsync(GridSort? sort)
    {
        string key = sort?.Key ?? "name";
        bool descending = sort?.Descending ?? false;
        if (key == _sortKey && descending == _sortDescending)
            return;
        _sortKey = key;
        _sortDescending = descending;
        _page = 1;
        await LoadAsync();
    }

    /// <summary>
    /// Rows that cannot be opened show a message in the bar and the live region instead. The open
    /// request is not awaited, so a slow host does not hold up the click.
    /// </summary>
    private void OpenPerson(UserListDto person)
    {
        _cannotOpen = null;
        if (!person.CanOpen)
        {
            _cannotOpen = _announcement = RankRules.CannotOpenWords(person.FullName);
            return;
        }
        _ = OpenPersonRequested.InvokeAsync(person.Id);
    }

    /// <summary>
    /// Rebuilt whenever coming-up or police visibility changes, since the column set depends on
    /// them. Both optional columns are inserted at index 1, coming-up first and police second, so
    /// the final order is name, police check, coming up, position and then the rest.
    /// </summary>
    private void BuildColumns()
    {
        _columns =
        [
            new EvtaRel.UI.Components.GridColumn<UserListDto>
            {
                Key = "name",
                Label = "Name",
                Width = "minmax(260px,1.2fr)",
                Value = r => r.FullName,
                Noun = "last name",
                Tone = "name",
                Sub = r => PeopleGroupRules.RecordLabel(r.UserType),
                SubField = new GridSubField("kind", "Record kind", "record kind", null, false, true, true),
                Render = row => builder => RenderName(builder, row),
            },
            new EvtaRel.UI.Components.GridColumn<UserListDto>
            {
                Key = "position",
                FilterSection = "What",
                Label = "Position · Service",
                Rank = 1,
                Width = "minmax(130px,0.8fr)",
                Value = r => r.Position ?? string.Empty,
                Tone = "muted",
                Filter = true,
                ServerFilter = true,
                Groupable = true,
                Noun = "position or service",
                AllLabel = "Any position or service",
                Sub = r => Band(r)?.Label,
                SubField = new GridSubField("authority", "Authority level", "authority level", null, false, true, true),
                Render = row => builder =>
                {
                    builder.OpenElement(110, "span");
                    builder.AddAttribute(111, "class", "people-stack");
                    builder.OpenElement(112, "span");
                    builder.AddAttribute(113, "class", "dsg-v");
                    builder.AddContent(114, row.Position);
                    builder.CloseElement();
                    if (Band(row) is { } band)
                    {
                        builder.OpenElement(115, "span");
                        builder.AddAttribute(116, "class", "dsg-k ds-band");
                        builder.AddAttribute(117, "data-band", band.Token);
                        builder.AddContent(118, band.Label);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                },
            },
            new EvtaRel.UI.Components.GridColumn<UserListDto>
            {
                Key = "leader",
                FilterSection = "Who",
                Label = "Led by",
                Rank = 3,
                Width = "minmax(130px,1fr)",
                Value = r => r.PrimaryTeamLeaderName ?? string.Empty,
                Tone = "muted",
                Filter = true,
                ServerFilter = true,
                Groupable = true,
                Noun = "leader",
                AllLabel = "Any leader",
            },
            new EvtaRel.UI.Components.GridColumn<UserListDto>
            {
                Key = "phone",
                Label = "Phone",
                Rank = 4,
                Width = "minmax(150px,0.9fr)",
                Value = r => r.Phone ?? string.Empty,
                Mono = true,
                SortLabels = ("0–9", "9–0"),
                Noun = "phone number",
                Render = row => builder => RenderPhone(builder, row),
            },
            new EvtaRel.UI.Components.GridColumn<UserListDto>
            {
                Key = "email",
                Label = "Email",
                Rank = 5,
                Width = "minmax(160px,1.2fr)",
                Value = r => r.Email,
                Tone = "muted",
                Noun = "email",
                Render = row => builder =>
                {
                    builder.OpenElement(134, "span");
                    builder.AddAttribute(135, "class", "people-inline");
                    builder.OpenElement(136, "span");
                    builder.AddAttribute(137, "class", "people-ellipsis");
                    builder.AddContent(138, row.Email);
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(row.Email))
                    {
                        builder.OpenComponent<DsCopyGlyph>(139);
                        builder.AddComponentParameter(140, "Value", row.Email);
                        builder.AddComponentParameter(141, "Title", "Copy email");
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                },
            },
            new EvtaRel.UI.Components.GridColumn<UserListDto>
            {
                Key = "act",
                Label = "Contact",
                Rank = 2,
                Width = "86px",
                Value = _ => string.Empty,
                Align = "end",
                Sortable = false,
                Render = row => builder => RenderActs(builder, row),
            },
            EvtaRel.UI.Components.GridColumn<UserListDto>.RecordId(r => r.Id, "ID", false),
        ];

        // The coming-up column reads SoonOf at render time, so it follows the current quick pick
        // without another rebuild.
        if (SoonActive)
        {
            _columns.Insert(1, new EvtaRel.UI.Components.GridColumn<UserListDto>
            {
                Key = "coming",
                Label = "Coming up",
                Width = "minmax(170px,0.9fr)",
                Value = r => SoonOf(r) is { } soon
                    ? ComingUpRules.Word(soon) + " · " + ComingUpRules.LongDate(soon.Date)
                    : string.Empty,
                Sub = r => SoonOf(r) is { } soon ? ComingUpRules.When(soon.Days) : null,
                Noun = "date",
                SortLabels = ("Soonest", "Latest"),
                Render = row => builder =>
                {
                    builder.OpenElement(167, "span");
                    builder.AddAttribute(168, "class", "people-stack");
                    if (SoonOf(row) is { } soon)
                    {
                        builder.OpenElement(169, "span");
                        builder.AddAttribute(170, "class", "dsg-v");
                        builder.AddContent(171, ComingUpRules.Word(soon));
                        builder.AddMarkupContent(172, " · ");
                        builder.AddContent(173, ComingUpRules.LongDate(soon.Date));
                        builder.CloseElement();
                        builder.AddMarkupContent(174, " ");
                        builder.OpenElement(175, "span");
                        builder.AddAttribute(176, "class", "dsg-k");
                        builder.AddContent(177, ComingUpRules.When(soon.Days));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                },
            });
        }

        // Records the police state built into these columns, so FollowPoliceCheck can tell when a
        // rebuild is needed.
        _policeColumns = PoliceColumnsWanted;
        if (_seesPolice)
        {
            _columns.Insert(1, new EvtaRel.UI.Components.GridColumn<UserListDto>
            {
                Key = "police",
                FilterSection = "What",
                Label = "Police check",
                Width = "minmax(150px,0.8fr)",
                Value = r => r.PoliceCheck is { } standing ? PoliceCheckStandingRules.Word(standing) : string.Empty,
                Sub = r => r.PoliceCheck is { } standing
                    ? PoliceCheckStandingRules.DateLine(standing, r.PoliceCheckExpires)
                    : null,
                Filter = true,
                ServerFilter = true,
                Sortable = false,
                Groupable = false,
                FilterOnly = !PoliceActive,
                Noun = "police check",
                AllLabel = "Any police check",
                Render = row => builder =>
                {
                    builder.OpenElement(178, "span");
                    builder.AddAttribute(179, "class", "people-stack");
                    if (row.PoliceCheck is { } standing)
                    {
                        builder.OpenElement(180, "span");
                        builder.AddAttribute(181, "class", "dsg-v");
                        builder.AddContent(182, PoliceCheckStandingRules.Word(standing));
                        builder.CloseElement();
                        if (PoliceCheckStandingRules.DateLine(standing, row.PoliceCheckExpires) is string line)
                        {
                            builder.OpenElement(183, "span");
                            builder.AddAttribute(184, "class", "dsg-k");
                            builder.AddContent(185, line);
                            builder.CloseElement();
                        }
                    }
                    builder.CloseElement();
                },
            });
        }
    }

    /// <summary>
    /// Name cell with avatar, record label, alert chips, coming-up chips and a line naming which
    /// fields matched the search text. The avatar is square for record kinds that hold a position.
    /// </summary>
    private void RenderName(RenderTreeBuilder builder, UserListDto row)
    {
        bool holder = AuthorityBandRules.IsPositionHolder(row.UserType);
        string recordLabel = PeopleGroupRules.RecordLabel(row.UserType);
        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "people-name");
        builder.OpenComponent<DsAvatar>(77);
        builder.AddComponentParameter(78, "Name", row.FullName);
        builder.AddComponentParameter(79, "Size", 28);
        builder.AddComponentParameter(80, "Muted", true);
        builder.AddComponentParameter(81, "Square", holder);
        builder.AddComponentParameter(82, "Title", recordLabel);
        builder.CloseComponent();
        builder.AddMarkupContent(83, " ");
        builder.OpenElement(84, "span");
        builder.AddAttribute(85, "class", "people-name-text");
        builder.OpenElement(86, "span");
        builder.AddAttribute(87, "class", "dsg-v");
        builder.AddContent(88, row.FullName);
        builder.CloseElement();
        builder.AddMarkupContent(89, " ");
        builder.OpenElement(90, "span");
        builder.AddAttribute(91, "class", "people-line2");
        builder.OpenElement(92, "span");
        builder.AddAttribute(93, "class", "dsg-k people-kind");
        builder.AddAttribute(94, "data-holder", holder.ToString().ToLowerInvariant());
        builder.AddContent(95, recordLabel);
        builder.CloseElement();
        foreach (RowAlert alert in ActiveAlerts(row))
        {
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "people-chip");
            builder.AddAttribute(98, "data-tone", alert.Tone);
            builder.AddAttribute(99, "title", alert.Note);
            builder.AddContent(100, alert.Label);
            builder.CloseElement();
        }
        foreach (ComingUpEvent soon in ChipEvents(row))
        {
            builder.OpenElement(101, "span");
            builder.AddAttribute(102, "class", "people-soon");
            builder.AddAttribute(103, "data-tone", ComingUpRules.Tone(soon));
            builder.AddAttribute(104, "title", ComingUpRules.LongDate(soon.Date));
            builder.AddContent(105, ComingUpRules.Chip(soon));
            builder.CloseElement();
        }
        string? matched = MatchProvenance.ListMatchLine(row.MatchedFields, _smart.Text);
        if (matched != null)
        {
            builder.OpenElement(106, "span");
            builder.AddAttribute(107, "class", "people-matched");
            builder.AddAttribute(108, "title", matched);
            builder.AddContent(109, matched);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The copy glyph appears only when there is a number, and the "via" line only when contact is
    /// routed to someone else.
    /// </summary>
    private static void RenderPhone(RenderTreeBuilder builder, UserListDto row)
    {
        builder.OpenElement(119, "span");
        builder.AddAttribute(120, "class", "people-stack");
        builder.OpenElement(121, "span");
        builder.AddAttribute(122, "class", "people-inline");
        builder.OpenElement(123, "span");
        builder.AddAttribute(124, "class", "dsg-v people-num");
        builder.AddContent(125, row.Phone);
        builder.CloseElement();
        if (!string.IsNullOrEmpty(row.Phone))
        {
            builder.OpenComponent<DsCopyGlyph>(126);
            builder.AddComponentParameter(127, "Value", row.Phone);
            builder.AddComponentParameter(128, "Title", "Copy number");
            builder.CloseComponent();
        }
        builder.CloseElement();
        string? via = Via(row);
        if (via != null)
        {
            builder.OpenElement(129, "span");
            builder.AddAttribute(130, "class", "dsg-k");
            builder.AddAttribute(131, "title", "This number reaches " + via);
            builder.AddContent(132, "via ");
            builder.AddContent(133, via);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Call and email buttons are disabled when the value is missing. Stopping propagation keeps a
    /// button click from also reaching the row click, which would try to open the person.
    /// </summary>
    private void RenderActs(RenderTreeBuilder builder, UserListDto row)
    {
        string callWho = "Call " + (Via(row) ?? row.FullName);
        builder.OpenElement(142, "span");
        builder.AddAttribute(143, "class", "people-acts");
        builder.OpenElement(144, "button");
        builder.AddAttribute(145, "class", "people-act");
        builder.AddAttribute(146, "type", "button");
        builder.AddAttribute(147, "title", callWho);
        builder.AddAttribute(148, "aria-label", callWho);
        builder.AddAttribute(149, "disabled", string.IsNullOrEmpty(row.Phone));
        builder.AddAttribute(150, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CallAsync(row)));
        builder.AddEventStopPropagationAttribute(151, "onclick", true);
        builder.OpenComponent<DsStrokeIcon>(152);
        builder.AddComponentParameter(153, "Kind", "call");
        builder.AddComponentParameter(154, "Size", "18");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(155, " ");
        builder.OpenElement(156, "button");
        builder.AddAttribute(157, "class", "people-act");
        builder.AddAttribute(158, "type", "button");
        builder.AddAttribute(159, "title", "Email " + row.FullName);
        builder.AddAttribute(160, "aria-label", "Email " + row.FullName);
        builder.AddAttribute(161, "disabled", string.IsNullOrEmpty(row.Email));
        builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EmailAsync(row)));
        builder.AddEventStopPropagationAttribute(163, "onclick", true);
        builder.OpenComponent<DsStrokeIcon>(164);
        builder.AddComponentParameter(165, "Kind", "email");
        builder.AddComponentParameter(166, "Size", "18");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The name of the person reached through this row's contact details when contact is routed;
    /// otherwise null.
    /// </summary>
    private static string? Via(UserListDto row) => row.IsContactRerouted ? row.EffectiveContactName : null;

    private Task CallAsync(UserListDto row) => ReachAsync(row.Phone, true);

    private Task EmailAsync(UserListDto row) => ReachAsync(row.Email, false);

    /// <summary>
    /// Tries the device's calling or email app first and clears the bar on success. If that fails,
    /// it copies the value and says in the bar and live region whether the copy worked.
    /// </summary>
    private async Task ReachAsync(string? value, bool ring)
    {
        if (string.IsNullOrEmpty(value))
            return;
        if (await (ring ? Contact.CallAsync(value) : Contact.EmailAsync(value)))
        {
            _cannotOpen = null;
            return;
        }
        string noun = ring ? "number" : "address";
        string app = ring ? "calling app" : "email app";
        bool copied = await CopyAsync(value);
        _cannotOpen = _announcement = copied
            ? $"No {app} on this computer. The {noun} was copied instead."
            : $"No {app} on this computer, and the {noun} could not be copied.";
    }

    /// <summary>
    /// Uses the browser clipboard through JavaScript interop; any failure, such as a refused
    /// permission, returns false.
    /// </summary>
    private async Task<bool> CopyAsync(string value)
    {
        try
        {
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", value);
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Missing alerts count as none. Only displayable alerts are kept, ordered by DisplayOrder,
    /// labelled by plan label or else type name, and toned "risk" or "alert".
    /// </summary>
    private static IEnumerable<RowAlert> ActiveAlerts(UserListDto row) =>
        (row.Alerts ?? Array.Empty<UserAlertDto>())
            .Where(a => a.ShouldDisplay)
            .OrderBy(a => a.DisplayOrder)
            .Select(a => new RowAlert(a.PlanLabel ?? a.AlertTypeName, a.Note, a.AlertType == AlertType.Risk ? "risk" : "alert"));

    private static AuthorityBand? Band(UserListDto row) => AuthorityBandRules.For(row.UserType, row.AuthorityLevel);

    /// <summary>
    /// Returns null when there is no grid or no rows. The footer prefixes the covers line, without
    /// the quick-pick note, to the grid's own footer.
    /// </summary>
    public async Task<CsvExport?> BuildExportAsync()
    {
        if (_grid == null) return null;
        IReadOnlyList<UserListDto> all = await FetchAllAsync();
        if (all.Count == 0) return null;
        CsvExport sheet = _grid.BuildExport("People", all);
        return sheet with { Footer = $"{ExportCovers(false)} · {sheet.Footer}" };
    }

    /// <summary>
    /// Asks the server for a full export with the same filters as the list. A not-found reply, when
    /// a grid exists, falls back to reading every page here and building the workbook locally, and
    /// only that path records to ExportLog. Other failures propagate to the button.
    /// </summary>
    private async Task<byte[]> PeopleExcelAsync()
    {
        UserExportDto export;
        try
        {
            export = await Api!.ExportUsersAsync(AppliedKinds, _smart.RoleIds, !ShowTerminated, _smart.Status,
                _smart.Text, _smart.RegionIds, _smart.EthnicityIds, _smart.Gender,
                _smart.LanguageIds, _smart.SupervisorId, _smart.AssignedToId, _smart.FilterByCurrentUserTeam,
                _smart.EmploymentType, _smart.Dates.StartDateFrom, _smart.Dates.StartDateTo, ListTeamIds,
                GroupedSortKey, _sortDescending, _smart.Dates.DateOfBirthFrom, _smart.Dates.DateOfBirthTo,
                _smart.Dates.ReferredFrom, _smart.Dates.ReferredTo, _smart.DisabilityIds, AppliedPositions,
                _leaders, AppliedComingUp, _smart.DistrictIds, AppliedPoliceChecks);
        }
        catch (ApiException signal) when (signal.StatusCode == HttpStatusCode.NotFound && _grid != null)
        {
            // This path re-reads the whole list itself, a page of 500 at a time, so its row count is true.
            IReadOnlyList<UserListDto> rows = await FetchAllAsync();
            ExportLog.Record("People", "Excel", rows.Count, null);
            return _grid.BuildXlsx("People", "People", rows);
        }
        // The server flags an export over its cap; the message gives both numbers and asks for a
        // narrower list.
        if (export.TooMany) throw new InvalidOperationException(
            $"That is {export.TotalCount:N0} people, and the export writes at most {export.Cap:N0} at a time. " +
            "Narrow it with the team scope or a filter first.");
        return PeopleExport.Sheet(export, ExportCovers(true));
    }

    /// <summary>
    /// Every row the current list asks for, page after page.
    /// </summary>
    private async Task<IReadOnlyList<UserListDto>> FetchAllAsync()
    {
        // Reads pages of 500 with the list's own filters and sort. For example, 1,200 matches take
        // pages of 500, 500 and 200, with ExportPaging.Done deciding when to stop from the page
        // size, rows gathered and total.
        int[]? teamIds = ListTeamIds;
        IReadOnlyList<UserType>? kinds = AppliedKinds;
        string[]? positions = AppliedPositions;
        var all = new List<UserListDto>();
        for (int page = 1; ; page++)
        {
            PagedResult<UserListDto> result = await Api!.GetUsersAsync(kinds,
                _smart.RoleIds, !ShowTerminated,
                _smart.Status, _smart.Text,
                _smart.RegionIds, _smart.EthnicityIds, _smart.Gender, _smart.LanguageIds,
                _smart.SupervisorId, _smart.AssignedToId,
                _smart.FilterByCurrentUserTeam, _smart.EmploymentType,
                _smart.Dates.StartDateFrom, _smart.Dates.StartDateTo, teamIds,
                GroupedSortKey, _sortDescending, page, ExportPageSize,
                _smart.Dates.DateOfBirthFrom, _smart.Dates.DateOfBirthTo, _smart.Dates.ReferredFrom, _smart.Dates.ReferredTo,
                _smart.DisabilityIds, positions, _leaders, AppliedComingUp, _smart.DistrictIds,
                null, AppliedPoliceChecks);
            // The cap is checked against the total, before any further page travels.
            if (page == 1 && ExportPaging.TooMany(result.TotalCount, ExportRowCap))
                throw new InvalidOperationException(
                    $"That is {result.TotalCount:N0} people, and the export writes at most {ExportRowCap:N0} at a time. " +
                    "Narrow it with the team scope or a filter first.");
            all.AddRange(result.Items);
            if (ExportPaging.Done(result.Items.Count, all.Count, result.TotalCount)) break;
        }
        return all;
    }

    /// <summary>
    /// Injected services: the offline sign-in flow, the provider for KeptLoad, JavaScript interop
    /// for the clipboard, the contact launcher and the export log.
    /// </summary>
    [Inject] private OfflineSignInFlow Offline { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IContactLauncher Contact { get; set; } = default!;
    [Inject] private ExportLog ExportLog { get; set; } = default!;
    /// <summary>
    /// Declared nullable, but each use asserts it with the null-forgiving operator.
    /// </summary>
    [Inject] private IRaldalioApiClient? Api { get; set; }
    /// <summary>
    /// Team keys chosen in the shell; a change triggers a reload from page one.
    /// </summary>
    [Parameter] public IReadOnlyList<string> Scope { get; set; } = [];
    [Parameter] public IReadOnlyList<string> ScopeNames { get; set; } = [];
    [Parameter] public string? TeamLabel { get; set; }

    /// <summary>
    /// The counterpart of ListTeamIds. When a text search lifts the scope and no teams were picked,
    /// the scope's ids are sent on the list ask only, and the rows inside those teams come first.
    /// </summary>
    private int[]? FirstTeamIds => _appliedScope.Count > 0 && _smart.TeamIds is not { Count: > 0 }
        && !ShowTerminated && !string.IsNullOrWhiteSpace(_smart.Text)
        ? TeamScopeRules.Ids(_appliedScope) : null;
    /// <summary>
    /// Null when no row is outside, so the grid draws no marking at all.
    /// </summary>
    private Func<UserListDto, bool>? OutsideRow => _outsideIds.Count == 0 ? null
        : row => _outsideIds.Contains(row.Id);
    /// <summary>
    /// Matches beyond the first-team count across the whole query, never negative. For example, 250
    /// matched with 130 inside gives 120.
    /// </summary>
    private int? OutsideCount => _firstCount is int inside && _outsideIds.Count > 0
        ? Math.Max(0, _matched - inside) : null;

    private string[]? _police;
    private int _policeColumns;
    /// <summary>
    /// Incremented by each LoadAsync; only results stamped with the current value are shown.
    /// </summary>
    private int _loadSeq;
    /// <summary>
    /// Assigned in OnInitializedAsync before any load uses them.
    /// </summary>
    private KeptLoad _keptList = null!, _keptSettings = null!;
    private string[]? _leaders;
    private QuickPick? _quick;
    private Dictionary<string, int>? _groupCounts;
    private bool _sortDescending;
    /// <summary>
    /// Export pages hold 500 rows, and the local export stops with a message above 25,000 matches.
    /// </summary>
    private const int ExportPageSize = 500, ExportRowCap = 25_000;

    /// <summary>
    /// Names a counts-by-dimension ask so its result can be found again by key in the screen
    /// bundle.
    /// </summary>
    internal static PeopleAskDto GroupsAsk(string key, string groupBy, PeopleQueryDto query) =>
        new() { Key = key, Kind = "groups", GroupBy = groupBy, Query = query };

    /// <summary>
    /// A group whose read fails is treated as empty, so one bad group does not fail the whole
    /// screen.
    /// </summary>
    internal static async Task<List<UserGroupCountDto>> GroupsOrEmptyAsync(ScreenBundle screen, string key)
    {
        try
        {
            return await screen.GroupsAsync(key);
        }
        catch
        {
            return new List<UserGroupCountDto>();
        }
    }

    private sealed record ComingUpRead(bool Sees, ComingUpSettingsDto? Settings, bool SeesEnded, bool SeesPolice);

    /// <summary>
    /// Everything one load produces, split across the view state by ShowPeopleAsync.
    /// </summary>
    private sealed record PeopleRead(
        PagedResult<UserListDto> Users,
        UserFacetsDto Facets,
        Dictionary<string, int>? GroupCounts,
        IReadOnlyList<GridOption> PositionOptions,
        IReadOnlyList<GridOption> LeaderOptions,
        List<UserGroupCountDto> KindFigures,
        List<UserGroupCountDto> ComingFigures,
        IReadOnlyList<GridOption> PoliceOptions);

    /// <summary>
    /// The chosen tile or toggle. It is compared by value, so picking the same kind again is
    /// detected.
    /// </summary>
    private sealed record QuickPick(string Kind, string Value);

    private sealed record RowAlert(string Label, string Note, string Tone);
}
