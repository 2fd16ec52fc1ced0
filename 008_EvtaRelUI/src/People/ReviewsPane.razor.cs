/*
 * Shows the staff-review work queue in a shared data grid. Rows are read through KeptLoad under
 * the key "people.reviews" and split by the page's team scope into in-scope rows and outside rows,
 * which go to DsDataGrid with the columns and state tiles. Initialization registers with the
 * cascading freshness tracker, builds the columns and loads; a freshness refresh reloads and
 * re-renders. The company's period term arrives with the read, and when it changes, tiles and
 * columns are rebuilt so their labels use it, and TermChanged reports it to the page. Each filter
 * reports the number of in-scope rows needing attention through CountChanged.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Core.StaffReviews;
using Raldalio.Client.Teams;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.People;

/// <summary>
/// The HR work queue of staff reviews, scoped to the page's team pill.
/// </summary>
public class ReviewsPane : ComponentBase, IDisposable
{
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private KeptLoad? _kept;
    /// <summary>
    /// Resolved from the service provider on first use, which is the first LoadAsync, so it is
    /// created once per component and after injection has set Provider.
    /// </summary>
    KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>Team ids to show — the page owns the team pill.</summary>
    [Parameter] public IReadOnlyList<string> Scope { get; set; } = Array.Empty<string>();

    /// <summary>Reported up for the page title.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    /// <summary>Passed through to the grid's team menu.</summary>
    [Parameter] public RenderFragment? TeamMenu { get; set; }

    /// <summary>Names the team the grid is scoped to.</summary>
    [Parameter] public string? TeamLabel { get; set; }

    /// <summary>Fires when the company's review-period length is read, so the page
    /// title can speak the same term.</summary>
    [Parameter] public EventCallback<StaffPeriodTerm> TermChanged { get; set; }

    /// <summary>The company's period term — seeded until the queue reports the real one.</summary>
    private StaffPeriodTerm _term = StaffPeriodWords.Seed;
    /// <summary>
    /// Built from the seed term so the grid has tiles before the first read. LoadAsync rebuilds it
    /// when the read reports a different term.
    /// </summary>
    private GridTiles<StaffReviewDueRowDto> _tiles = Tiles(StaffPeriodWords.Seed);
    /// <summary>
    /// Rows excluded by the current scope, passed to the grid as OutsideTeam. Apply leaves it empty
    /// when no scope is set, because then every row counts as in scope.
    /// </summary>
    private List<StaffReviewDueRowDto> _outside = new();
    /// <summary>
    /// The scope that Apply last filtered by. OnParametersSet compares the incoming Scope with it,
    /// so a parent re-render with the same teams causes no re-filter.
    /// </summary>
    private IReadOnlyList<string> _appliedScope = Array.Empty<string>();
    private List<StaffReviewDueRowDto> _all = new();
    private List<StaffReviewDueRowDto> _scoped = new();
    private List<GridColumn<StaffReviewDueRowDto>> _columns = new();
    /// <summary>
    /// Starts non-null so the first render shows the loading state. Null means no load is in
    /// flight, which OnParametersSet checks before applying a new scope.
    /// </summary>
    private GridLoading? _loading = new("Loading reviews", null);
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Set by the reference capture in BuildRenderTree, so it stays null until the grid has
    /// rendered once. BuildExport returns null until then.
    /// </summary>
    private DsDataGrid<StaffReviewDueRowDto>? _grid;
    private string? _loadFailure;
    /// <summary>
    /// The tile value the user picked, or null when no tile is picked. It picks the empty title and
    /// the total note.
    /// </summary>
    private string? _quick;

    /// <summary>
    /// The grid opens sorted by the due column with name as the second key. The due column sorts by
    /// the pre-ranked Rank value.
    /// </summary>
    private static readonly GridSort _initialSort = new("due", false);
    private static readonly GridSort _initialThen = new("name", false);
    private static readonly GridCountNoun _countNoun = new("person", "people");

    /// <summary>
    /// Sequence numbers are fixed literals, as Blazor's diffing needs. The cell and column
    /// fragments use their own ranges, 27 to 68.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "people-pane");
        builder.OpenComponent<DsDataGrid<StaffReviewDueRowDto>>(2);
        builder.AddComponentParameter(3, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(4, "StateKey", "people.reviews");
        builder.AddComponentParameter(5, "TeamMenu", TeamMenu);
        builder.AddComponentParameter(6, "OutsideTeam", (IReadOnlyList<StaffReviewDueRowDto>)_outside);
        builder.AddComponentParameter(7, "TeamLabel", TeamLabel);
        builder.AddComponentParameter(8, "Columns", (IReadOnlyList<GridColumn<StaffReviewDueRowDto>>)_columns);
        builder.AddComponentParameter(9, "Rows", (IReadOnlyList<StaffReviewDueRowDto>)_scoped);
        builder.AddComponentParameter(10, "Title", "Reviews");
        builder.AddComponentParameter(11, "Tiles", _tiles);
        builder.AddComponentParameter(12, "OnTileChange", EventCallback.Factory.Create<string>(this, PickedAsync));
        builder.AddComponentParameter(13, "SearchPlaceholder", "Search person");
        builder.AddComponentParameter(14, "InitialSort", _initialSort);
        builder.AddComponentParameter(15, "InitialThen", _initialThen);
        // Rows are keyed by user id, so the grid treats each person as one row across reloads.
        builder.AddComponentParameter(16, "RowKey", new Func<StaffReviewDueRowDto, object>(r => r.UserId.ToString()));
        builder.AddComponentParameter(17, "PopOut", false);
        builder.AddComponentParameter(18, "OnRowClick", EventCallback.Factory.Create<StaffReviewDueRowDto>(this, Open));
        builder.AddComponentParameter(19, "Loading", _loading);
        builder.AddComponentParameter(20, "CountNoun", _countNoun);
        builder.AddComponentParameter(21, "EmptyTitle", EmptyTitle);
        builder.AddComponentParameter(22, "EmptyNote", "");
        // Words of the picked tile, for example "reviews overdue" when _quick is "late", and null
        // when nothing is picked.
        builder.AddComponentParameter(23, "TotalNote", Words(_quick));
        builder.AddComponentParameter(24, "PageSize", 100);
        builder.AddComponentParameter(25, "Failure", FailureContent);
        builder.AddComponentReferenceCapture(26, value => _grid = (DsDataGrid<StaffReviewDueRowDto>)value);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>The company's words for its period, spoken in this shell's place.</summary>
    private string Term(string text) => StaffPeriodWords.Apply(text, _term);

    /// <summary>Review state distribution, pre-bucketed: final/late/soon/ok; any other
    /// state matches no tile.</summary>
    private static GridTiles<StaffReviewDueRowDto> Tiles(StaffPeriodTerm term) => new()
    {
        Column = "state",
        Value = r => r.State is "final" or "late" or "soon" or "ok" ? r.State : string.Empty,
        Label = "Review",
        Order = new[] { "final", "late", "soon", "ok" },
        Labels = new Dictionary<string, string>
        {
            ["final"] = StaffPeriodWords.Apply("Final probation", term),
            ["late"] = "Overdue",
            ["soon"] = "Due in 30 days",
            ["ok"] = "Up to date",
        },
        Attention = new[] { "final", "late" },
    };

    /// <summary>The shared grid owns its grep; our only failure surface is a
    /// failed load.</summary>
    private RenderFragment? FailureContent => _loadFailure is null ? null : builder =>
    {
        // Rendered only while _loadFailure holds a message. FailureContent is null otherwise, so
        // the grid shows its normal body.
        builder.OpenComponent<DsStateInlineError>(27);
        builder.AddComponentParameter(28, "Title", "The reviews did not load");
        builder.AddComponentParameter(29, "Message", _loadFailure);
        builder.CloseComponent();
    };

    /// <summary>
    /// With no tile picked the title speaks of staff in general; with "soon" picked it reads "No
    /// reviews due in 30 days in this scope".
    /// </summary>
    private string EmptyTitle => _quick switch
    {
        null => "No staff in this scope",
        _ => $"No {Words(_quick)} in this scope",
    };

    /// <summary>The bucket a tile names, in words.</summary>
    private string? Words(string? state) => state switch
    {
        "final" => Term("final probation reviews"),
        "late" => "reviews overdue",
        "soon" => "reviews due in 30 days",
        "ok" => "people up to date",
        _ => null,
    };

    /// <summary>
    /// Registration happens before the first load. A push or reconnect calls RefreshForPillAsync,
    /// and the registration is held until Dispose.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // Re-read on a push or reconnect; held until the pane is disposed.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Columns are built before loading because their labels go through Term. The load rebuilds
        // them if the real term differs from the seed.
        BuildColumns();
        await LoadAsync();
    }

    protected override void OnParametersSet()
    {
        // OnParametersSet runs on every parent re-render, so guard on actual change —
        // an unguarded Apply()/StateHasChanged bounces the grid toward page 1.
        if (TeamScopeRules.Same(_appliedScope, Scope)) return;
        _appliedScope = Scope;
        // A new scope is applied at once only when data is loaded and the last load did not fail.
        // While a load is in flight, its own Apply picks up the scope stored on the line above.
        if (_loadFailure is null && _loading is null) Apply();
    }

    /// <summary>Freshness awaits this: refresh the pane's own data, then re-render.</summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // InvokeAsync routes the re-render through the component's dispatcher, because the
        // freshness tracker may call this from outside the render context.
        await InvokeAsync(StateHasChanged);
    }


    private async Task LoadAsync()
    {
        // The previous failure is cleared first, so a retry shows loading instead of the old
        // error.
        _loadFailure = null;
        _loading = new GridLoading("Loading reviews", null);
        // Re-renders before awaiting, so the grid shows the loading state during the read.
        StateHasChanged();
        try
        {
            // Held across scopes, so each re-entry does not repeat the same read.
            await Kept.RunAsync<StaffReviewsDueDto>("people.reviews",
                () => Api.GetStaffReviewsDueAsync(),
                read =>
                {
                    // The read replaces the full row set. Apply then derives the scoped and
                    // outside lists from it.
                    _all = read.Rows;
                    // Re-key the distribution to the company's own term before the page
                    // title renders from it.
                    if (read.PeriodTerm != _term)
                    {
                        _term = read.PeriodTerm;
                        _tiles = Tiles(_term);
                        // Columns must be rebuilt too, because the probation column's label and
                        // noun were set through Term with the old term.
                        BuildColumns();
                    }
                    // The page is told the term on every read, changed or not. The call is not
                    // awaited, so the read callback does not wait on the page.
                    _ = TermChanged.InvokeAsync(_term);
                    // Tells the freshness tracker that this pane now holds current data.
                    _freshnessSource?.Loaded();
                    _loading = null;
                    // Re-filters the new rows by the stored scope and reports the new attention
                    // count.
                    Apply();
                },
                () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // On failure the rows are emptied, so the grid shows the failure content instead of
            // stale data.
            _loadFailure = ex.ToUserMessage();
            _all = new List<StaffReviewDueRowDto>();
            _scoped = new List<StaffReviewDueRowDto>();
            // A null count tells the page there is no count to show, which differs from a count of
            // zero.
            await CountChanged.InvokeAsync(null);
        }
        finally { _loading = null; }
    }

    private void Apply()
    {
        // A row stays in scope when TeamScopeRules.InScope accepts its team ids against the
        // applied scope.
        _scoped = _all.Where(r => TeamScopeRules.InScope(r.TeamIds.ToArray(), _appliedScope)).ToList();
        _outside = _appliedScope.Count == 0
            ? new List<StaffReviewDueRowDto>()
            : _all.Where(r => !TeamScopeRules.InScope(r.TeamIds.ToArray(), _appliedScope)).ToList();
        // Only rows needing attention are counted. If the scoped rows have the states late, soon,
        // ok and none, the count is 2.
        _ = CountChanged.InvokeAsync(_scoped.Count(r => r.State is not ("ok" or "none")));
    }

    private Task PickedAsync(string value)
    {
        // The grid sends an empty string when the tile is cleared, and it is stored as null so
        // EmptyTitle and Words take their no-tile branch.
        _quick = value.Length == 0 ? null : value;
        return Task.CompletedTask;
    }

    private void Open(StaffReviewDueRowDto row)
    {
        // Rows the user may not open ignore clicks entirely.
        if (!row.CanOpen) return;
        if (row.ReviewId is { } reviewId)
            // ?from=reviews: the person page wants to know where the leader came from.
            Nav.NavigateTo($"/people/{row.UserId}/reviews/{reviewId}?from=reviews");
        else
            // No review to open yet: land on the person's HR tab.
            Nav.NavigateTo($"/people/{row.UserId}?tab=hr");
    }

    /// <summary>Export sheet supplier for PageExportPill on the Reviews page.</summary>
    public CsvExport? BuildExport() =>
        _grid is { } && _scoped.Count > 0 ? _grid.BuildExport("Reviews", null) : null;

    private static RenderFragment Cell(string word, string line, string tone) => builder =>
    {
        // A dot and the word, and the detail in small ink beneath.
        builder.OpenElement(30, "span");
        builder.AddAttribute(31, "class", "tr-cell");
        // A "none" tone shows the word alone with no dot. Any other tone gets a status dot, where
        // "ok" maps to the dot's "good" tone and other tones pass through unchanged.
        if (tone == "none")
        {
            builder.OpenElement(32, "span");
            builder.AddAttribute(33, "class", "tr-cell-w");
            builder.AddContent(34, word);
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<DsStatusDot>(35);
            builder.AddComponentParameter(36, "Tone", tone == "ok" ? "good" : tone);
            builder.AddComponentParameter(37, "Label", word);
            builder.CloseComponent();
        }
        // The detail line is added only when it has text, so rows without detail stay one line
        // high.
        if (line.Length > 0)
        {
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "tr-cell-l");
            builder.AddContent(40, line);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private void BuildColumns()
    {
        // The column list is replaced whole, not edited in place, so the grid receives a new list
        // each time the term changes.
        _columns = new List<GridColumn<StaffReviewDueRowDto>>
        {
            new()
            {
                Key = "name", Label = "Person", Width = "minmax(200px,1fr)",
                Value = r => r.Name,
                Sub = r => r.Position ?? string.Empty,
                Noun = "person",
                Render = row => builder =>
                {
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "people-name");
                    builder.OpenComponent<DsAvatar>(43);
                    builder.AddComponentParameter(44, "Name", row.Name);
                    builder.AddComponentParameter(45, "Size", 28);
                    builder.AddComponentParameter(46, "Muted", true);
                    builder.AddComponentParameter(47, "Square", true);
                    builder.AddComponentParameter(48, "Title", "Staff");
                    builder.CloseComponent();
                    builder.AddMarkupContent(49, " ");
                    builder.OpenElement(50, "span");
                    builder.AddAttribute(51, "class", "people-name-text");
                    builder.OpenElement(52, "span");
                    builder.AddAttribute(53, "class", "dsg-v");
                    builder.AddContent(54, row.Name);
                    builder.CloseElement();
                    builder.AddMarkupContent(55, " ");
                    builder.OpenElement(56, "span");
                    builder.AddAttribute(57, "class", "people-line2");
                    builder.OpenElement(58, "span");
                    builder.AddAttribute(59, "class", "dsg-k");
                    builder.AddContent(60, row.Position);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                },
            },
            new()
            {
                Key = "review", FilterSection = "When", Label = "Next review", Width = "minmax(230px,1.2fr)",
                Value = r => r.ReviewName,
                Sub = r => r.SetName ?? string.Empty,
                Filter = true, Groupable = true,
                Noun = "review", AllLabel = "Any review",
                Render = row => builder =>
                {
                    builder.OpenElement(61, "span");
                    builder.AddAttribute(62, "class", "tr-cell");
                    builder.OpenElement(63, "span");
                    builder.AddAttribute(64, "class", "dsg-v");
                    builder.AddContent(65, row.ReviewName);
                    builder.CloseElement();
                    // The set name line appears only when the row has one. The Sub accessor uses
                    // an empty string for the same case.
                    if (row.SetName is { } setName)
                    {
                        builder.OpenElement(66, "span");
                        builder.AddAttribute(67, "class", "tr-cell-l");
                        builder.AddContent(68, setName);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                },
            },
            new()
            {
                Key = "due", Label = "Due", Width = "minmax(170px,0.9fr)",
                Value = r => r.DueWord,
                Sub = r => r.DueLine,
                // The cadence arrives pre-ranked; the label is what it says.
                SortValue = r => r.Rank,
                SortLabels = ("most urgent first", "latest first"),
                Render = row => Cell(row.DueWord, row.DueLine, row.DueTone),
            },
            new()
            {
                Key = "probation", FilterSection = "Status", Label = Term("Probation"), Width = "minmax(220px,1.1fr)",
                Value = r => r.ProbationWord,
                Sub = r => r.ProbationLine,
                Filter = true, Groupable = true,
                Noun = Term("probation"), AllLabel = "Any",
                Render = row => Cell(row.ProbationWord, row.ProbationLine, row.ProbationTone),
            },
            new()
            {
                Key = "last", Label = "Last signed", Width = "minmax(220px,1.1fr)",
                Value = r => r.LastSigned, Tone = "muted",
            },
            new()
            {
                Key = "leader", FilterSection = "Who", Label = "Led by", Width = "minmax(130px,0.7fr)",
                // Unassigned is a value too, so it can be filtered and grouped.
                Value = r => string.IsNullOrWhiteSpace(r.LeaderName) ? "Unassigned" : r.LeaderName!,
                Tone = "muted", Filter = true, Groupable = true,
                Noun = "leader", AllLabel = "Anyone",
            },
            GridColumn<StaffReviewDueRowDto>.RecordId(r => r.UserId, "ID", true),
        };
    }

    /// <summary>
    /// Ends the freshness registration made in OnInitializedAsync, so the tracker stops calling
    /// back into this pane after it leaves the page.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }
}
