/*
 * Shows funding per service authorisation in a data grid with a Current/Ended toggle. FetchAsync
 * loads authorisations from the API and wraps each in an AuthorisationRow. Narrow keeps only rows
 * whose Ended flag matches the active tab, and OnRefreshed rebuilds the two toggles with their
 * counts. Choosing a toggle runs SetLifecycle, which changes _lifecycle and then refreshes, so
 * every member that reads ShowingTerminated (tiles, notes, figures, narrowing) follows the same
 * state. Headline figures are recomputed from the rows the grid is showing, and a row click hands
 * the client id to the OpenClient callback.
 */
using Raldalio.Client.Export;
using Raldalio.Client.Funding;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The overview: one row per service authorisation. The headline figures come from
/// <see cref="FundingFigures.Overview"/> and the grid renders whatever it is handed.
/// Current / Ended scopes which authorisations the grid shows.
/// </summary>
public class FundingOverviewPane : FundingPaneBase<AuthorisationRow, object>
{
    /// <summary>
    /// Filled by the reference capture at the end of BuildRenderTree, so it stays null until the
    /// grid has rendered once; BuildExport depends on it.
    /// </summary>
    private DsDataGrid<AuthorisationRow>? _grid;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals so Blazor can match each parameter across renders;
        // the tab-dependent values (tiles, notes, empty title) are re-read on every render, so
        // they switch as soon as the tab does.
        builder.OpenComponent<DsDataGrid<AuthorisationRow>>(0);
        builder.AddComponentParameter(1, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(2, "StateKey", "funding.overview");
        builder.AddComponentParameter(3, "TeamMenu", TeamMenu);
        builder.AddComponentParameter(4, "OutsideTeam", OutsideTeam);
        builder.AddComponentParameter(5, "TeamLabel", TeamLabel);
        builder.AddComponentParameter(6, "Tour", "funding-overview-grid");
        builder.AddComponentParameter(7, "Columns", _columns);
        builder.AddComponentParameter(8, "Rows", Rows);
        builder.AddComponentParameter(9, "Tiles", StatusTiles);
        builder.AddComponentParameter(10, "BarLifecycle", _lifecycleTabs);
        // Rows are keyed by the service document id, while the click handler below uses the
        // separate client id, so the key identifies the authorisation rather than the person.
        builder.AddComponentParameter(11, "RowKey",
            new Func<AuthorisationRow, object>(r => r.ServiceDocumentId));
        builder.AddComponentParameter(12, "SearchPlaceholder", "Search client, coordinator or service");
        builder.AddComponentParameter(13, "InitialSort", _initialSort);
        builder.AddComponentParameter(14, "PopOut", false);
        // A click opens the client, not the authorisation: only ServiceClientId is passed to
        // OpenClient.
        builder.AddComponentParameter(15, "OnRowClick",
            EventCallback.Factory.Create<AuthorisationRow>(this, r => OpenClient.InvokeAsync(r.ServiceClientId)));
        // The grid hands FiguresOf its list of shown rows, so the headline figures are computed
        // from that list rather than from every fetched row.
        builder.AddComponentParameter(16, "Figures",
            new Func<IReadOnlyList<AuthorisationRow>, IReadOnlyList<GridFigure>>(FiguresOf));
        builder.AddComponentParameter(17, "Loading", Loading);
        builder.AddComponentParameter(18, "Failure", FailureContent);
        builder.AddComponentParameter(19, "Note",
            "one row per service authorisation · figures exclude GST · allocation is the annual allocation less administration · a row opens the client's record");
        // With _lifecycle at "terminated" this reads "ended authorisations"; any other value gives
        // the current wording.
        builder.AddComponentParameter(20, "TotalNote",
            ShowingTerminated ? "ended authorisations" : "current authorisations");
        builder.AddComponentParameter(21, "EmptyTitle",
            ShowingTerminated ? "No ended authorisations in this scope" : "No funded service lines in this scope");
        builder.AddComponentParameter(22, "EmptyNote",
            "Service lines whose service type does not use funding never appear on this tab — they are on the People centre's Services tab.");
        // The cast is needed because the capture callback receives the component as object.
        builder.AddComponentReferenceCapture(23, value => _grid = (DsDataGrid<AuthorisationRow>)value);
        builder.CloseComponent();
    }

    [Parameter] public EventCallback<int> OpenClient { get; set; }

    /// <summary>The grid's active view as a spreadsheet — null until the grid is rendered.</summary>
    public Raldalio.Client.Export.CsvExport? BuildExport() => _grid?.BuildExport("Funding overview");

    /// <summary>
    /// Status tiles are offered only on the Current tab; on the Ended tab the grid gets null.
    /// </summary>
    private GridTiles<AuthorisationRow>? StatusTiles => ShowingTerminated ? null : _statusTiles;

    /// <summary>
    /// Only the exact key "terminated" counts as ended; "current" or any other string falls back to
    /// the current view.
    /// </summary>
    private bool ShowingTerminated => _lifecycle == "terminated";

    /// <summary>
    /// Projects each shown row back to its Source record for FundingFigures.Overview, passing the
    /// active tab, then converts each result into the grid's GridFigure; an empty view still goes
    /// through the same call.
    /// </summary>
    private IReadOnlyList<GridFigure> FiguresOf(IReadOnlyList<AuthorisationRow> shown)
        => FundingFigures.Overview(shown.Select(r => r.Source), ShowingTerminated)
            .Select(f => new GridFigure(f.Label, f.Value, f.Tone))
            .ToList();

    /// <summary>
    /// Null while there is no failure, so the grid receives no failure content; otherwise it gets
    /// an inline error whose Try again button calls RetryAsync.
    /// </summary>
    private RenderFragment? FailureContent => Failure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "The funding overview did not load");
        builder.AddComponentParameter(2, "Message", Failure);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(0, "button");
            content.AddAttribute(1, "class", "pctl");
            content.AddAttribute(2, "type", "button");
            content.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
            content.AddContent(4, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    };

    protected override string LoadingTitle => "Loading the funding overview";

    /// <summary>
    /// Each API record is wrapped one-to-one, so the row count equals the record count.
    /// </summary>
    protected override async Task<List<AuthorisationRow>> FetchAsync()
        => (await Api.GetFundingAuthorisationsAsync()).Select(r => new AuthorisationRow(r)).ToList();

    /// <summary>
    /// Team scoping reads an array, so one row can belong to several teams.
    /// </summary>
    protected override int[] TeamIdsOf(AuthorisationRow row) => row.TeamIds;

    /// <summary>
    /// Tab state, either "current" or "terminated"; the pane opens on Current.
    /// </summary>
    private string _lifecycle = "current";
    /// <summary>
    /// Empty until OnRefreshed first runs, so the bar shows no toggles before then.
    /// </summary>
    private IReadOnlyList<GridToggle> _lifecycleTabs = [];

    /// <summary>Current and Ended are the grid's own Current/Ended toggle.</summary>
    protected override IEnumerable<AuthorisationRow> Narrow(IEnumerable<AuthorisationRow> inScope)
        => inScope.Where(r => r.Ended == ShowingTerminated);

    /// <summary>
    /// Counts both states from the rows passed in. For example, 12 rows with 3 ended give Current 9
    /// and Ended 3. Which toggle is active comes from ShowingTerminated.
    /// </summary>
    protected override void OnRefreshed(IReadOnlyList<AuthorisationRow> inScope)
        => _lifecycleTabs =
        [
            new GridToggle("Current", !ShowingTerminated,
                EventCallback.Factory.Create(this, () => SetLifecycle("current")),
                Count: inScope.Count(r => !r.Ended)),
            new GridToggle("Ended", ShowingTerminated,
                EventCallback.Factory.Create(this, () => SetLifecycle("terminated")),
                Count: inScope.Count(r => r.Ended)),
        ];

    private async Task SetLifecycle(string key)
    {
        // The key is stored before refreshing, so anything the refresh reads through
        // ShowingTerminated sees the new tab.
        _lifecycle = key;
        await RefreshAsync();
    }

    /// <summary>
    /// Shared by every instance; the tiles follow the status column in this fixed order.
    /// </summary>
    private static readonly GridTiles<AuthorisationRow> _statusTiles = new()
    {
        Column = "status",
        Order = ["Overspending", "Underspending", "On track"],
    };

    /// <summary>
    /// Descending on VarianceSort, which the variance column labels "most over first".
    /// </summary>
    private static readonly GridSort _initialSort = new("variance", Descending: true);

    private static readonly IReadOnlyList<GridColumn<AuthorisationRow>> _columns =
    [
        new()
        {
            // Client column: the coordinator shows as the sub-line and is also exposed through
            // SubField.
            Key = "client", Label = "Client", Width = "minmax(160px,1.2fr)",
            Value = r => r.Client, Sub = r => r.Coordinator,
            Noun = "client",
            SubField = new GridSubField("coordinator", "Coordinator", "coordinator",
                "Any coordinator", true, true, true),
        },
        new()
        {
            Key = "service", FilterSection = "What",
            Label = "Service", Width = "minmax(158px,1.1fr)",
            Value = r => r.Service, Sub = r => r.Period, Tone = "muted",
            Filter = true, Groupable = true, Noun = "service", AllLabel = "Any service",
        },
        new()
        {
            Key = "spent", Label = "Spent", Width = "124px",
            Value = r => r.Spent, Sub = r => r.SpentSub,
            Align = "end", Mono = true, Tone = "muted",
            SortValue = r => r.SpentSort, SortLabels = ("least first", "most first"),
            Noun = "spent",
        },
        new()
        {
            Key = "remaining", Label = "Remaining", Width = "104px",
            Value = r => r.Remaining, Sub = r => r.RemainingSub,
            Align = "end", Mono = true,
            SortValue = r => r.RemainingSort, SortLabels = ("least first", "most first"),
            Noun = "remaining",
        },
        new()
        {
            Key = "weekly", Label = "Weekly spend", Width = "120px",
            Value = r => r.Weekly, Sub = r => r.WeeklySub,
            Align = "end", Mono = true, Tone = "muted",
            SortValue = r => r.WeeklySort, SortLabels = ("least first", "most first"),
            Noun = "weekly spend",
        },
        new()
        {
            Key = "variance", Label = "To date", Width = "112px",
            Value = r => r.Variance, Align = "end", Mono = true, Tone = "muted",
            SortValue = r => r.VarianceSort, SortLabels = ("most under first", "most over first"),
            Noun = "spend to date",
            Render = row => builder =>
            {
                // A null value for data-over or data-dash leaves that attribute off, so styling
                // keys on presence: over-spent rows get data-over and ended rows get data-dash.
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "fvar");
                builder.AddAttribute(2, "data-over", row.IsOver ? "1" : null);
                builder.AddAttribute(3, "data-dash", row.Ended ? "1" : null);
                builder.AddContent(4, row.Variance);
                builder.CloseElement();
            },
        },
        new()
        {
            Key = "status", FilterSection = "Status",
            Label = "Status", Width = "146px",
            Value = r => r.Status, FilterKind = GridFilterKind.Band, Groupable = true,
            Noun = "status", AllLabel = "Any status",
            Render = row => builder =>
            {
                // Falls back to the neutral tone when FundingTones.Key returns null for the row's
                // tone.
                builder.OpenComponent<DsStatusDot>(0);
                builder.AddComponentParameter(1, nameof(DsStatusDot.Tone),
                    FundingTones.Key(row.Tone) ?? "neutral");
                builder.AddComponentParameter(2, nameof(DsStatusDot.Label), row.Status);
                builder.CloseComponent();
            },
        },
        GridColumn<AuthorisationRow>.RecordId(r => r.ServiceDocumentId),
    ];
}
