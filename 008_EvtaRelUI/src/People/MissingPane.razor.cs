using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Teams;
using Raldalio.Core.People;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.People;

/// <summary>The places where something is needed and has not been done:
/// one grid of every required record, for the people it is required of,
/// with the gaps in front.</summary>
public sealed class MissingPane : ComponentBase, IDisposable
{
    [Inject] private GridViewStates Views { get; set; } = null!;
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    private const string PlaceKey = "people.missing";

    /// <summary>
    /// Created lazily from the provider on first use.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>The teams the grid is scoped to.</summary>
    [Parameter] public IReadOnlyList<string> Scope { get; set; } = [];

    /// <summary>The ticket state, for the <see cref="FreshnessPill"/>.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private FreshnessSource? _freshnessSource;

    /// <summary>Raised with the number now shown, so the overview's tile
    /// counts the same list the grid does. Null when the load failed.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    /// <summary>The replay of the last load.</summary>
    private KeptLoad? _kept;

    private List<MissingRow> _outside = [];

    /// <summary>Open a requirement on its person.</summary>
    [Parameter] public EventCallback<(int UserId, string Tab)> OpenRequested { get; set; }

    /// <summary>The team menu, passed through to the grid.</summary>
    [Parameter] public RenderFragment? TeamMenu { get; set; }

    /// <summary>How the menu's button reads when a team is chosen.</summary>
    [Parameter] public string? TeamLabel { get; set; }

    private IReadOnlyList<string> _appliedScope = [];

    private List<MissingRow> _all = [];
    private List<MissingRow> _scoped = [];

    /// <summary>Whether expiry is counted, as the loaded window says.
    /// Default on.</summary>
    private bool _countExpiry = true;

    /// <summary>Days ahead counted as expiring soon, from the loaded
    /// window; 14 until it has loaded.</summary>
    private int _windowDays = 14;

    private List<GridColumn<MissingRow>> _columns = [];
    private DsDataGrid<MissingRow>? _grid;
    private GridLoading? _loading = new("Loading missing records");
    private string? _loadFailure;

    /// <summary>The tiles' label for each state key. The keys themselves
    /// keep one word.</summary>
    private static readonly IReadOnlyDictionary<string, string> _stateWords =
        new Dictionary<string, string>
        {
            ["Missing"] = "Missing",
            ["Expired"] = "Expired",
            ["Expiring"] = "Expiring soon",
            ["Failed"] = "Failed",
        };

    private static readonly GridTiles<MissingRow> _tiles = new()
    {
        Column = "state",
        Order = ["Missing", "Expired", "Expiring", "Failed"],
        Labels = _stateWords,
        Attention = ["Missing", "Expired", "Failed"],
    };

    // by state, then by person
    private static readonly GridSort _initialSort = new("state", false);
    private static readonly GridSort _initialThen = new("name", false);
    private static readonly GridCountNoun _countNoun = new("item", "items");

    /// <summary>The quick filter's value: null is the whole grid, else a
    /// <see cref="MissingRow.StateKey"/>.</summary>
    private string? _quick;

    private RenderFragment? FailureContent => _loadFailure == null
        ? null
        : __b => { __b.OpenComponent<DsStateInlineError>(0);
            __b.AddAttribute(1, nameof(DsStateInlineError.Title), "The missing records did not load");
            __b.AddAttribute(2, nameof(DsStateInlineError.Message), _loadFailure); __b.CloseComponent(); };

    private string EmptyTitle =>
        QuickNote is { } word ? $"Nothing {word} in this scope" : "Nothing outstanding in this scope";

    /// <summary>The title word for the picked state, in the tiles' own
    /// labels: one vocabulary for counts and titles.</summary>
    private string? QuickNote => _quick is null ? null
        : (_stateWords.GetValueOrDefault(_quick, _quick)).ToLowerInvariant();

    protected override void BuildRenderTree(RenderTreeBuilder __b)
    {
        __b.OpenElement(0, "div");
        __b.AddAttribute(1, "class", "people-pane");
        __b.OpenComponent<DsDataGrid<MissingRow>>(2);
        __b.AddComponentParameter(3, "Toolbar", GridToolbar.Full);
        __b.AddComponentParameter(4, "StateKey", PlaceKey);
        __b.AddComponentParameter(5, "TeamMenu", TeamMenu);
        // Passes rows outside the chosen teams on to the grid separately from Rows.
        __b.AddComponentParameter(6, "OutsideTeam", (IReadOnlyList<MissingRow>)_outside);
        __b.AddComponentParameter(7, "TeamLabel", TeamLabel);
        __b.AddComponentParameter(8, "Columns", (IReadOnlyList<GridColumn<MissingRow>>)_columns);
        __b.AddComponentParameter(9, "Rows", (IReadOnlyList<MissingRow>)_scoped);
        __b.AddComponentParameter(10, "Title", "Missing records");
        __b.AddComponentParameter(11, "Tiles", _tiles);
        __b.AddComponentParameter(12, "OnTileChange", EventCallback.Factory.Create<string>(this, PickedAsync));
        __b.AddComponentParameter(13, "SearchPlaceholder", "Search person or required record");
        __b.AddComponentParameter(14, "InitialSort", _initialSort);
        __b.AddComponentParameter(15, "InitialThen", _initialThen);
        // Row keys come from MissingRow.Id, which From keeps unique within each load.
        __b.AddComponentParameter(16, "RowKey", new Func<MissingRow, object>(r => r.Id));
        // The opened row is selected and highlighted whenever its id is among the rows.
        __b.AddComponentParameter(17, "SelectedKey", (object?)_openedId);
        __b.AddComponentParameter(18, "PopOut", false);
        __b.AddComponentParameter(19, "OnRowClick", EventCallback.Factory.Create<MissingRow>(this, Open));
        __b.AddComponentParameter(20, "Loading", _loading);
        __b.AddComponentParameter(21, "CountNoun", _countNoun);
        __b.AddComponentParameter(22, "EmptyTitle", EmptyTitle);
        __b.AddComponentParameter(23, "EmptyNote", "Every required record is loaded and in date.");
        __b.AddComponentParameter(24, "Note", "Required records are set in Admin › Settings");
        __b.AddComponentParameter(25, "TotalNote", QuickNote);
        __b.AddComponentParameter(26, "PageSize", 100);
        __b.AddComponentParameter(27, "Failure", FailureContent);
        __b.AddComponentReferenceCapture(28, value => _grid = (DsDataGrid<MissingRow>)value);
        __b.CloseComponent();
        __b.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Uses ??= so that a re-initialisation never registers a second source with the tracker.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        BuildColumns();
        await LoadAsync();
    }

    protected override void OnParametersSet()
    {
        // Returns early when the scope has not changed, so re-renders from the parent do not
        // re-filter or re-raise CountChanged.
        if (TeamScopeRules.Same(_appliedScope, Scope)) return;
        _appliedScope = Scope;
        // while loading, the load applies the new scope itself
        if (_loadFailure is null && _loading is null)
        {
            Apply();
            // A scope change can move the opened row, so it is scrolled back into view on the next
            // render.
            _revealPlace = _openedId is not null;
        }
    }

    /// <summary>Whether the opened row is to be scrolled into view. It
    /// waits for the load: until then the grid is behind the loading
    /// pane, so scrolling there would land on nothing.</summary>
    private bool _revealPlace;
    private string? _openedId;

    protected override void OnAfterRender(bool firstRender)
    {
        // Waits for a grid reference and for the loading pane to clear. The flag stays set until
        // both are true, so the reveal is deferred rather than lost.
        if (!_revealPlace || _grid is null || _loading is not null) return;
        // Cleared before revealing, so later renders do not keep scrolling back to the row.
        _revealPlace = false;
        _grid.RevealSelected();
    }

    /// <summary>Scroll the grid back to the opened row on the next
    /// render.</summary>
    public void RevealPlace()
    {
        if (_openedId is null) return;
        _revealPlace = true;
        StateHasChanged();
    }

    /// <summary>The freshness pill: reload and re-render.</summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The pill's callback can run outside the renderer's context, so the re-render is
        // marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // The previous failure is cleared first, so the failure pane does not sit over a reload
        // that succeeds.
        _loadFailure = null;
        _loading = new GridLoading("Loading missing records");
        // Renders the loading pane before the await, so it shows while the request is in flight.
        StateHasChanged();
        try
        {
            await Kept.RunAsync<Raldalio.Application.DTOs.Users.MissingRecordsDto>(
                PlaceKey,
                () => Api.GetMissingRecordsAsync(),
                read =>
                {
                    _freshnessSource?.Loaded();
                    _countExpiry = read.CountExpiry;
                    _windowDays = read.WindowDays;
                    _all = MissingRow.From(read.Rows);
                    FindPlace();
                    // Loading is cleared before Apply, because OnAfterRender only reveals the
                    // place once _loading is null. Apply itself does not depend on it.
                    _loading = null;
                    Apply();
                },
                () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // On failure the rows are emptied, and the tile is told null rather than 0, so it does
            // not show a count of nothing.
            _loadFailure = ex.ToUserMessage();
            _all = [];
            _scoped = [];
            await CountChanged.InvokeAsync(null);
        }
        finally
        {
            // Ensures the loading pane is cleared on every path, including after an exception.
            _loading = null;
        }
    }

    /// <summary>Scope the loaded set and say how many it is now.</summary>
    private void Apply()
    {
        // Rows whose teams fall outside the applied scope are kept apart in _outside rather than
        // dropped. With an empty scope every row is in scope, and _outside stays empty.
        _scoped = _all.Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope))
            .ToList();
        _outside = _appliedScope.Count == 0 ? []
            : _all.Where(r => !TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList();
        // the picked state no longer names a row: the tile count and the
        // grid would part ways
        if (_quick is not null && !_scoped.Any(r => r.StateKey == _quick))
            _quick = null;
        // The count goes out whenever the scoped set changes. The call is not awaited, so Apply
        // can run synchronously inside the load callback and OnParametersSet.
        _ = CountChanged.InvokeAsync(_scoped.Count);
    }

    private Task PickedAsync(string value)
    {
        // The tiles send an empty string to mean the whole grid, which is stored as null.
        _quick = value.Length == 0 ? null : value;
        return Task.CompletedTask;
    }

    private Task Open(MissingRow row)
    {
        _openedId = row.Id;
        // Stores the row together with its neighbour in the grid's current order. If this row is
        // gone after the next load, FindPlace can select the row that stood beside it.
        Views.SetPlace(PlaceKey, row.Id, _grid?.KeyNextTo(row.Id));
        return OpenRequested.InvokeAsync((row.UserId, row.Tab));
    }

    /// <summary>Takes the remembered place, or the row beside it, only
    /// where it is still among the loaded rows.</summary>
    private void FindPlace()
    {
        if (Views.Place(PlaceKey) is not { } place)
        {
            _openedId = null; return;
        }
        // Falls back to the remembered neighbour (Item2) when the opened row has gone, for
        // instance because it was completed, so the selection lands beside where the user was. It
        // becomes null when neither is still loaded.
        _openedId = IsLoaded(place.Item1) ? (string)place.Item1
            : IsLoaded(place.Item2) ? (string)place.Item2 : null;
        // Rewrites the stored place with the id that was actually found and no neighbour. A later
        // load then starts from this row, not the stale pair.
        Views.SetPlace(PlaceKey, _openedId, null);
        _revealPlace = _openedId is not null;
    }

    private bool IsLoaded(object? key) => key is string id && _all.Any(r => r.Id == id);

    /// <summary>What Export asks for: the grid's live columns and what is
    /// on screen under the filters, or null where there is nothing to
    /// write.</summary>
    public CsvExport? BuildExport() => _grid is null || _scoped.Count == 0 ? null
        : _grid.BuildExport("Missing records");

    private void BuildColumns() => _columns =
    [
        new()
        {
            Key = "name",
            Label = "Person",
            Width = "minmax(220px,1.1fr)",
            Value = r => r.Name,
            Sub = r => r.KindWord,
            Noun = "person",
            SubField = new GridSubField("kind", "Record kind", "record kind", "Clients and staff", true, true, true),
            Render = row => __b => { __b.OpenElement(0, "div"); __b.AddAttribute(1, "class", "people-name");
                __b.OpenComponent<DsAvatar>(2);
                __b.AddComponentParameter(3, nameof(DsAvatar.Name), row.Name);
                __b.AddComponentParameter(4, nameof(DsAvatar.Size), 28);
                // every avatar is muted; staff get a square one
                __b.AddComponentParameter(5, nameof(DsAvatar.Muted), true);
                __b.AddComponentParameter(6, nameof(DsAvatar.Square), row.IsStaff);
                __b.AddComponentParameter(7, nameof(DsAvatar.Title), row.KindWord);
                __b.CloseComponent(); __b.AddMarkupContent(8, "\r\n                    ");
                __b.OpenElement(9, "span"); __b.AddAttribute(10, "class", "people-name-text");
                    __b.OpenElement(11, "span"); __b.AddAttribute(12, "class", "dsg-v"); __b.AddContent(13, row.Name); __b.CloseElement();
                    __b.AddMarkupContent(14, "\r\n                        "); __b.OpenElement(15, "span");
                    __b.AddAttribute(16, "class", "people-line2");
                    __b.OpenElement(17, "span"); __b.AddAttribute(18, "class", "dsg-k people-kind");
                        __b.AddAttribute(19, "data-holder", row.IsStaff.ToString().ToLowerInvariant());
                        __b.AddContent(20, row.KindWord);
                    __b.CloseElement();
                __b.CloseElement();
                __b.CloseElement();
                __b.CloseElement(); },
        },
        new()
        {
            Key = "item",
            FilterSection = "What",
            Label = "Required record",
            Width = "minmax(200px,1.2fr)",
            Value = r => r.Item,
            Sub = r => r.Where,
            Filter = true,
            Groupable = true,
            PanelFirst = true,
            Noun = "required record",
            AllLabel = "Any record",
        },
        new()
        {
            Key = "state",
            FilterSection = "Status",
            Label = "State",
            Width = "minmax(170px,0.9fr)",
            Value = r => r.StateKey,
            Sub = r => r.DateLine,
            Filter = true,
            Groupable = true,
            Noun = "state",
            AllLabel = "Any state",
            SortValue = r => (IComparable)r.Urgency,
            SortLabels = ("most urgent first", "least urgent first"),
            Render = row => __b => { __b.OpenElement(0, "span"); __b.AddAttribute(1, "class", "ms-state");
                __b.OpenComponent<DsStatusDot>(2);
                __b.AddComponentParameter(3, nameof(DsStatusDot.Tone), row.Tone);
                __b.AddComponentParameter(4, nameof(DsStatusDot.Label), row.StateLine);
                __b.CloseComponent();
                __b.OpenElement(5, "span"); __b.AddAttribute(6, "class", "ms-date"); __b.AddContent(7, row.DateLine); __b.CloseElement();
                __b.CloseElement(); },
        },
        new()
        {
            Key = "team",
            FilterSection = "Who",
            Label = "Team",
            Width = "minmax(150px,1fr)",
            Value = r => r.Team,
            Tone = "muted",
            Filter = true,
            Groupable = true,
            Noun = "team",
            AllLabel = "Any team",
        },
        new()
        {
            Key = "leader",
            FilterSection = "Who",
            Label = "Led by",
            Width = "minmax(130px,0.9fr)",
            Value = r => r.Leader,
            Tone = "muted",
            Filter = true,
            Groupable = true,
            Noun = "leader",
            AllLabel = "Anyone",
        },
    ];

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>One requirement-status row: one requirement outstanding
    /// for one person.</summary>
    public sealed class MissingRow
    {
        /// <summary>Builds the rows. The ID is keyed on UserId and the
        /// requirement key; a repeat of the same pair takes its occurrence
        /// number after a dash, so the grid's row keys stay unique.</summary>
        public static List<MissingRow> From(IEnumerable<Raldalio.Application.DTOs.Users.MissingRecordRowDto> rows)
        {
            // Counts each UserId-RequirementKey pair seen so far. The first occurrence keeps the
            // plain id and later ones get a suffix: two rows for user 7 and key "dbs" become
            // "7-dbs" and "7-dbs-2". Keys are unique only within one load, and the suffix follows
            // the order the rows arrive in.
            var seen = new Dictionary<string, int>();
            return [.. rows.Select(r =>
            {
                var id = $"{r.UserId}-{r.RequirementKey}";
                seen[id] = seen.TryGetValue(id, out var n) ? n + 1 : 1;
                return new MissingRow(seen[id] == 1 ? id : $"{id}-{seen[id]}", r);
            })];
        }

        private MissingRow(string id, Raldalio.Application.DTOs.Users.MissingRecordRowDto dto)
        {
            Id = id;
            UserId = dto.UserId;
            Name = dto.Name;
            IsStaff = dto.Kind == RequirementAppliesTo.Staff;
            KindWord = IsStaff ? "Staff" : "Client";
            TeamIds = dto.TeamIds;
            Team = dto.TeamName ?? "No team";
            // Blank or whitespace-only leader names group under "Unassigned", so filtering does
            // not show an empty label.
            Leader = string.IsNullOrWhiteSpace(dto.LeaderName) ? "Unassigned" : dto.LeaderName;
            Item = dto.Item;
            Where = dto.Where;
            Tab = dto.Tab;
            StateKey = dto.State.ToString();
            StateLine = MissingRecordRules.StateLine(dto.State, dto.DaysLeft);
            // A caption from the server takes precedence. Otherwise, a missing record with no
            // expiry gets a fixed note instead of a formatted date.
            DateLine = dto.Caption
                ?? (dto.State == MissingState.Missing && dto.Expires is null
                    ? "No expiry date recorded" : MissingRecordRules.DateLine(dto.State, dto.Expires));
            Urgency = MissingRecordRules.Urgency(dto.State, dto.DaysLeft);
            // Failed rows are shown as a warning; every other state uses the "bad" tone.
            Tone = dto.State == MissingState.Failed ? "warn" : "bad";
        }

        public string Id { get; }
        public int UserId { get; }
        public string Name { get; }
        public bool IsStaff { get; }
        /// <summary>Also the avatar's title.</summary>
        public string KindWord { get; }
        public int[] TeamIds { get; }
        public string Team { get; }
        public string Leader { get; }
        public string Item { get; }
        public string Where { get; }
        public string Tab { get; }
        public string StateKey { get; }
        public string StateLine { get; }
        public string DateLine { get; }
        public int Urgency { get; }
        public string Tone { get; }
    }
}
