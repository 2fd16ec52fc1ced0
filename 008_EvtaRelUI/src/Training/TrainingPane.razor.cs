using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Training;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.Teams;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Training;

/// <summary>
/// The colleagues the admin can reach, one row to a person, with the training they
/// hold on it. Open one for the record. The grid narrows by team, course and level.
/// </summary>
public class TrainingPane : ComponentBase, IDisposable
{
    /// <summary>
    /// First aid is the first sort key and the name breaks ties, so people with the same first aid
    /// state list alphabetically.
    /// </summary>
    private static readonly GridSort _initialSort = new("aid", false);
    private static readonly GridSort _initialThen = new("name", false);
    private static readonly GridCountNoun _countNoun = new("person", "people");

    private static readonly GridTiles<TrainingRow> _tiles = new()
    {
        Column = "level", Value = r => r.LevelKey == "low" ? string.Empty : r.LevelKey, Label = "Level",
        Order = ["4", "3", "2", "0"],
        Labels = new Dictionary<string, string>
        {
            ["4"] = "Level 4", ["3"] = "Level 3", ["2"] = "Level 2", ["0"] = "No level",
        },
    };

    /// <summary>The colleagues outside the picked team, for the Team control to count.</summary>
    private List<TrainingRow> _outside = [];

    private KeptLoad? _kept;
    private Dictionary<int, string> _courseNames = [];

    private IReadOnlyList<string> _appliedScope = [];
    private TrainingCourseFilter? _seenFilter;
    private TrainingCourseFilter? _course;
    private DsDataGrid<TrainingRow>? _grid;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The course the page narrows the grid to, if any. Null means the whole register.
    /// </summary>
    [Parameter]
    public TrainingCourseFilter? CourseFilter { get; set; }

    /// <summary>The colleagues the admin can reach, every course on the system, for the Team control's counts.</summary>
    private List<TrainingRow> _all = [];
    /// <summary>In the selected team. The course narrowing and the tiles count from this.</summary>
    private List<TrainingRow> _scoped = [];

    private string? _quick;

    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// The team or sector the admin is working in. Everything lines up against it.
    /// An empty array is "both scopes off" and takes in everyone.
    /// </summary>
    [Parameter]
    public IReadOnlyList<string> Scope { get; set; } = [];

    /// <summary>
    /// The page's own teams picker, the one the rest of People uses. It goes above
    /// the search and the qualifications, the way every other pane did it.
    /// </summary>
    [Parameter]
    public RenderFragment? TeamMenu { get; set; }

    /// <summary>What the team control calls who it holds back. Null means another area's words.</summary>
    [Parameter]
    public string? TeamLabel { get; set; }

    /// <summary>How many colleagues the admin can reach, for the page to count them on the grid.</summary>
    [Parameter]
    public EventCallback<int?> CountChanged { get; set; }

    /// <summary>Open a person's record. The page swaps to People with them picked.</summary>
    [Parameter]
    public EventCallback<TrainingPersonDto> OpenRequested { get; set; }

    /// <summary>
    /// Hands the centre up once it has loaded, for the admin card, which is drawn
    /// beside every pane and needs the names the grid does not show.
    /// </summary>
    [Parameter]
    public EventCallback<TrainingCentreDto> Loaded { get; set; }

    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    private FreshnessSource? _freshnessSource;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "people-pane");
        if (_tidyOpen)
        {
            builder.OpenComponent<TrainingTidyPane>(2);
            builder.AddComponentParameter(3, "OnBack", EventCallback.Factory.Create(this, CloseTidyAsync));
            builder.AddComponentParameter(4, "OnChanged", EventCallback.Factory.Create(this, RefreshAsync));
            builder.CloseComponent();
        }
        else
        {
            // The card needs both jobs left and a line from the server. _tidyLeft is held at 0 for
            // an admin who may not change training, so they never see it.
            if (_tidyLeft > 0 && _tidyLine is { } line)
            {
                builder.OpenElement(5, "div");
                builder.AddAttribute(6, "class", "pp-tidy");
                builder.OpenElement(7, "span");
                builder.AddAttribute(8, "class", "pp-tidy-t");
                builder.AddMarkupContent(9, "<b>Tidy up training</b>");
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "pp-k");
                builder.AddContent(12, line);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(13, "button");
                builder.AddAttribute(14, "type", "button");
                builder.AddAttribute(15, "class", "pp-btn");
                builder.AddAttribute(16, "data-t", "accent");
                builder.AddAttribute(17, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => { _tidyOpen = true; }));
                builder.AddContent(18, "Open Tidy up");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenComponent<DsDataGrid<TrainingRow>>(19);
            builder.AddComponentParameter(20, "Toolbar", GridToolbar.Full);
            builder.AddComponentParameter(21, "StateKey", "people.training");
            builder.AddComponentParameter(22, "TeamMenu", TeamMenu);
            builder.AddComponentParameter(23, "OutsideTeam", (IReadOnlyList<TrainingRow>)_outside);
            builder.AddComponentParameter(24, "TeamLabel", TeamLabel);
            builder.AddComponentParameter(25, "Columns", (IReadOnlyList<GridColumn<TrainingRow>>)_columns);
            builder.AddComponentParameter(26, "Rows", (IReadOnlyList<TrainingRow>)_rows);
            builder.AddComponentParameter(27, "Title", "Training");
            // While a course narrows the grid, the level tiles are taken away. The course toggle
            // then holds the narrowing, and OnParametersSet has already cleared the picked level.
            builder.AddComponentParameter(28, "Tiles", _course == null ? _tiles : null);
            builder.AddComponentParameter(29, "OnTileChange", EventCallback.Factory.Create<string>(this, PickedAsync));
            builder.AddComponentParameter(30, "BarToggles", CourseToggle);
            builder.AddComponentParameter(31, "SearchPlaceholder", "Search person");
            builder.AddComponentParameter(32, "InitialSort", _initialSort);
            builder.AddComponentParameter(33, "InitialThen", _initialThen);
            builder.AddComponentParameter(34, "RowKey", (Func<TrainingRow, object>)(r => r.Key));
            builder.AddComponentParameter(35, "OnRowClick", EventCallback.Factory.Create<TrainingRow>(this, Open));
            builder.AddComponentParameter(36, "Loading", _loading);
            builder.AddComponentParameter(37, "CountNoun", _countNoun);
            builder.AddComponentParameter(38, "EmptyTitle", EmptyTitle);
            builder.AddComponentParameter(39, "EmptyNote", string.Empty);
            builder.AddComponentParameter(40, "TotalNote", TotalNote);
            builder.AddComponentParameter(41, "PageSize", 100);
            builder.AddComponentParameter(42, "Failure", FailureContent);
            // _grid stays null until the grid has rendered once. BuildExport checks for that.
            builder.AddComponentReferenceCapture(43, grid => _grid = (DsDataGrid<TrainingRow>)grid);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // ??= registers with the tracker only once, even if initialisation runs again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        BuildColumns();
        await LoadAsync();
    }

    /// <summary>
    /// The loader is made on first use from the service provider and kept for the pane's lifetime.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>Brings the training up to date when the freshness pill asks for it.</summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // The pill can call in from outside the renderer's context, so the re-render goes through
        // InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Loads it all again against the scope, for the toolbar's Update.</summary>
    public async Task RefreshAsync()
    {
        await LoadAsync();
        StateHasChanged();
    }

    private IReadOnlyList<GridToggle>? CourseToggle
    {
        get
        {
            if (_course == null)
            {
                return null;
            }
            var label = CourseLabel(_course);
            return
            [
                new GridToggle(char.ToUpperInvariant(label[0]) + label[1..], true,
                    EventCallback.Factory.Create(this, ClearCourse),
                    CourseCount(_course), $"People who {label}. Press to let go of it."),
            ];
        }
    }

    /// <summary>How many people in the scope this course holds, for the toggle to count.</summary>
    private int CourseCount(TrainingCourseFilter c) => _scoped.Count(r => c.Holds(r.Records));

    /// <summary>
    /// What the total counts: the course narrowed to, or the level picked. Null is everyone.
    /// </summary>
    private string? TotalNote => _course == null ? Words(_quick) : CourseLabel(_course);

    /// <summary>
    /// Any value not listed, including null, gives null, which means "everyone" to TotalNote and
    /// EmptyTitle.
    /// </summary>
    private static string? Words(string? level) => level switch
    {
        "4" => "people at Level 4", "3" => "people at Level 3", "2" => "people at Level 2",
        "0" => "people with no level", _ => null,
    };

    /// <summary>Why the last load failed, shown inside the grid. Null when it did not.</summary>
    private string? _loadFailure;

    /// <summary>The load's own outcome, inside the page the way the other panes carry theirs.</summary>
    private RenderFragment? FailureContent
    {
        get
        {
            if (_loadFailure is null)
            {
                return null;
            }

            return builder =>
            {
                builder.OpenComponent<DsStateInlineError>(0);
                builder.AddComponentParameter(1, "Title", "The training did not load");
                builder.AddComponentParameter(2, "Message", _loadFailure);
                builder.CloseComponent();
            };
        }
    }

    /// <summary>
    /// What the empty grid says, worded for the course or level it is narrowed to.
    /// </summary>
    private string EmptyTitle => _course == null
        ? Words(_quick) is { } at ? $"No {at} in this scope" : "No staff in this scope"
        : "Nobody in this scope " + CourseLabel(_course);

    /// <summary>One course, the way this view names it: first aid, not first aid at work.</summary>
    private string CourseLabel(TrainingCourseFilter c) => c.Label(_courseNames.GetValueOrDefault(c.CourseId)
                                                               ?? "this course");

    /// <summary>
    /// Takes the level tile the admin picked, or lets it go when the tile is cleared.
    /// </summary>
    private Task PickedAsync(string level)
    {
        // The grid sends an empty string when the tile is cleared. It is kept as null so Words
        // falls back to everyone.
        _quick = level.Length == 0 ? null : level;
        return Task.CompletedTask;
    }

    /// <summary>Takes up a new course filter or scope from the page and narrows again once a load is in.</summary>
    protected override void OnParametersSet()
    {
        var changed = false;
        // A different filter replaces the course only when it is non-null, and it clears any level
        // tile the admin picked.
        if (!Equals(_seenFilter, CourseFilter))
        {
            _seenFilter = CourseFilter;
            if (CourseFilter is { } c)
            {
                _course = c;
                _quick = null;
            }

            changed = true;
        }

        if (!TeamScopeRules.Same(_appliedScope, Scope))
        {
            _appliedScope = Scope;
            changed = true;
        }

        // Until a load has settled, there is nothing kept to narrow. LoadAsync calls Apply itself
        // once the answer is in, so a change made during a load is still taken up then.
        if (changed && _loadFailure is null && _loading is null)
        {
            Apply();
        }
    }

    private List<TrainingRow> _rows = [];

    /// <summary>Clears the narrowing and counts the people a course turned away back in.</summary>
    private void ClearCourse()
    {
        _course = null;
        Apply();
    }

    private List<GridColumn<TrainingRow>> _columns = [];
    private GridLoading? _loading = new("Loading training", null);

    private async Task LoadAsync()
    {
        _loadFailure = null;
        // The spinner goes on before the await, so the grid never shows the previous rows as
        // current while the call runs.
        _loading = new GridLoading("Loading training", null);
        StateHasChanged();
        try
        {
            await Kept.RunAsync("training.centre",
                () => Api.GetTrainingCentreAsync(),
                async read =>
                {
                    // A settled answer is this pane's, so the freshness pill is too.
                    _freshnessSource?.Loaded();
                    // An admin who may not change training gets no tidy-up card.
                    _tidyLeft = read.Viewer.CanChange ? read.TidyJobsLeft : 0;
                    _tidyLine = read.TidyLine;
                    // A lookup gives an empty sequence for a person with no records. Such a person
                    // still gets a row, with an empty summary.
                    var byPerson = read.Records.ToLookup(r => r.UserId);
                    // Two courses with the same Id make ToDictionary throw. That surfaces as a
                    // load failure below.
                    _courseNames = read.Courses.ToDictionary(c => c.Id, c => c.Name);
                    _all = read.People.Select(p => new TrainingRow(p,
                        TrainingWords.Summarise(byPerson[p.UserId], null),
                        [.. byPerson[p.UserId]])).ToList();
                    // _loading is cleared before Apply, so the grid gets rows and loses its
                    // spinner in the same render.
                    _loading = null;
                    Apply();
                    await Loaded.InvokeAsync(read);
                },
                () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // Everything kept is emptied, so counts, the course toggle and the outside list cannot
            // show rows from an earlier load beside the error.
            _loadFailure = ex.ToUserMessage();
            _all = [];
            _scoped = [];
            _rows = [];
            // A null count tells the page there is no figure to show, rather than zero people.
            await CountChanged.InvokeAsync(null);
        }
        finally
        {
            // This runs on success and on failure alike, so the grid never stays stuck loading.
            _loading = null;
        }
    }

    /// <summary>
    /// Lines the staff up against the team control and the narrowing's course, without
    /// a round trip. The server does the real scoping; this only counts and narrows
    /// what it has already kept.
    /// </summary>
    private void Apply()
    {
        // Per the Scope rule, an empty scope takes in everyone.
        _scoped = _all.Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList();
        // With no course, the rows are the scoped list itself, not a copy.
        _rows = _course == null ? _scoped
            : _scoped.Where(r => _course.Holds(r.Records)).ToList();
        // Outside the scope but held by the narrowed course, if there is one, for the
        // team control to count.
        _outside = _appliedScope.Count == 0 ? []
            : _all.Where(r => !TeamScopeRules.InScope(r.TeamIds, _appliedScope)
                              && (_course == null || _course.Holds(r.Records))).ToList();
        // Counts what the team has left, so the workspace's tab number and
        // "colleagues seen" figure sit against the team, before the quick filters.
        _ = CountChanged.InvokeAsync(_scoped.Count);
    }

    private Task Open(TrainingRow row) => OpenRequested.InvokeAsync(row.Person);

    /// <summary>The tidy-up card, over the page while a supervisor has it open.</summary>
    private bool _tidyOpen;
    /// <summary>How many tidy-up jobs are left; none when the admin may not change training.</summary>
    private int _tidyLeft;
    /// <summary>The server's own words for the job, shown on the card.</summary>
    private string? _tidyLine;

    /// <summary>Closes the card and brings the page up to date with what went ahead.</summary>
    private async Task CloseTidyAsync()
    {
        _tidyOpen = false;
        // Whatever the tidy-up changed is reloaded before the grid shows again.
        await RefreshAsync();
    }

    /// <summary>
    /// A fresh export of the current view, for the page's own export control, which
    /// runs it only on a click. It hands back null when nothing is there to export.
    /// </summary>
    public CsvExport? BuildExport()
    {
        // This is null before the grid has rendered or when the view is empty. The export control
        // takes null as nothing to export.
        if (_grid == null || _rows.Count == 0)
        {
            return null;
        }

        return _grid.BuildExport("Training");
    }

    /// <summary>
    /// What is in a score cell: a dot with its word, or the word alone when the tone
    /// is none, and the line beneath it when there is one.
    /// </summary>
    private static RenderFragment CellView(TrainingWords.Cell c) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "tr-cell");
        // "none" is the one tone drawn as plain text. Any other tone goes to the status dot as it
        // stands.
        if (c.Tone == "none")
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "tr-cell-w");
            builder.AddContent(4, c.Word);
            builder.CloseElement();
        }
        else
        {
            builder.OpenComponent<DsStatusDot>(5);
            builder.AddComponentParameter(6, "Tone", c.Tone);
            builder.AddComponentParameter(7, "Label", c.Word);
            builder.CloseComponent();
        }
        // Line is read for its length, so the summary must give an empty string, not null, when
        // there is nothing beneath.
        if (c.Line.Length > 0)
        {
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "tr-cell-l");
            builder.AddContent(10, c.Line);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private void BuildColumns() => _columns =
    [
        new GridColumn<TrainingRow>
        {
            Key = "name", Label = "Person", Width = "minmax(200px,1fr)", Value = r => r.Person.Name, Sub = r => r.Person.Position ?? string.Empty, Noun = "person",
            Render = row => builder =>
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "people-name");
                builder.OpenComponent<DsAvatar>(2);
                builder.AddComponentParameter(3, "Name", row.Person.Name);
                builder.AddComponentParameter(4, "Size", 28);
                builder.AddComponentParameter(5, "Muted", true);
                builder.AddComponentParameter(6, "Square", true);
                builder.AddComponentParameter(7, "Title", "Staff");
                builder.CloseComponent();
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "people-name-text");
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "dsg-v");
                builder.AddContent(12, row.Person.Name);
                builder.CloseElement();
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "people-line2");
                builder.OpenElement(15, "span");
                builder.AddAttribute(16, "class", "dsg-k");
                builder.AddContent(17, row.Person.Position);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            },
        },
        new GridColumn<TrainingRow>
        {
            Key = "sector", FilterSection = "What", Label = "Sector qualification", Width = "minmax(250px,1.3fr)", Value = r => r.Summary.Sector.Word, Sub = r => r.Summary.Sector.Line,
            Filter = true, Groupable = true, Noun = "level", AllLabel = "Any level", SortValue = r => r.Summary.Sector.Sort,
            SortLabels = ("lowest level first", "highest level first"),
            Render = row => CellView(row.Summary.Sector),
        },
        new GridColumn<TrainingRow>
        {
            Key = "online", Label = "Online training", Width = "minmax(150px,0.8fr)", Value = r => r.Summary.Online.Word, Sub = r => r.Summary.Online.Line,
            Noun = "online training", SortValue = r => r.Summary.Online.Sort,
            Render = row => CellView(row.Summary.Online),
        },
        new GridColumn<TrainingRow>
        {
            Key = "workshop", Label = "Workshops", Width = "minmax(150px,0.8fr)", Value = r => r.Summary.Workshop.Word, Sub = r => r.Summary.Workshop.Line,
            Noun = "workshop", SortValue = r => r.Summary.Workshop.Sort,
            Render = row => CellView(row.Summary.Workshop),
        },
        new GridColumn<TrainingRow>
        {
            Key = "aid", FilterSection = "What", Label = "First aid", Width = "minmax(220px,1.2fr)", Value = r => r.Summary.Aid == TrainingWords.AidState.Expiring ? "Expiring in 90 days" : r.Summary.FirstAid.Word, Sub = r => r.Summary.FirstAid.Line,
            Filter = true, Groupable = true, Noun = "first aid", AllLabel = "Any first aid", SortValue = r => r.Summary.FirstAid.Sort,
            SortLabels = ("expired and not done first", "current first"),
            Render = row => CellView(row.Summary.FirstAid),
        },
        new GridColumn<TrainingRow>
        {
            Key = "leader", FilterSection = "Who", Label = "Led by", Width = "minmax(130px,0.7fr)", Value = r => string.IsNullOrWhiteSpace(r.Person.LeaderName) ? "Unassigned" : r.Person.LeaderName, Tone = "muted",
            Filter = true, Groupable = true, Noun = "leader", AllLabel = "Anyone",
        },
        GridColumn<TrainingRow>.RecordId(r => r.Person.UserId, "ID", true),
    ];

    /// <summary>The row that shows for one colleague, with their training summed up and their records.</summary>
    public sealed class TrainingRow(TrainingPersonDto person, TrainingWords.PersonSummary summary,
        IReadOnlyList<TrainingRecordDto> records)
    {
        public TrainingPersonDto Person { get; } = person;
        public TrainingWords.PersonSummary Summary { get; } = summary;
        public IReadOnlyList<TrainingRecordDto> Records { get; } = records;
        /// <summary>
        /// The grid's row key is the user id as text, so rows keep their identity across reloads.
        /// </summary>
        public string Key { get; } = person.UserId.ToString();
        /// <summary>
        /// The team ids are copied into an array when the row is made, so later changes to the
        /// DTO's list do not move the row between scopes.
        /// </summary>
        public int[] TeamIds { get; } = [.. person.TeamIds];

        /// <summary>
        /// The level, collected into the tiles: a person with none at all, one held below
        /// Level 2, and Level 2 and above by their own number.
        /// </summary>
        public string LevelKey { get; } =
            !summary.HasLevel ? "0" : summary.Level >= 2 ? summary.Level.ToString() : "low";
    }

    /// <summary>Releases the freshness registration, so the pill stops listing this pane.</summary>
    public void Dispose()
    {
        // If the tracker was never cascaded, there is no registration and nothing to release.
        _freshnessSource?.Dispose();
    }
}
