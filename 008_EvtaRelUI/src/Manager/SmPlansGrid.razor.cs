/*
 * Lists the clients in the teams the user leads as a grid with one row per client, showing their
 * assessment, service authorisation, agreement and yearly review states. Each time parameters
 * arrive, `OnParametersSet` rebuilds the rows from `Clients` through `SmDashboardWords.PlanGrid`
 * for the current `Filter` and `Today`, and resets the initial sort to that filter's key. The
 * column set is built once per instance; the four status columns share `Cell` for their rendering
 * and sort by a separate value. Clicking a row navigates to that client's plan tab.
 */
using Raldalio.Application.DTOs.Manager;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

public class SmPlansGrid : ComponentBase
{
    /// <summary>
    /// Chooses the rows shown, the grid title and the initial sort column.
    /// </summary>
    [Parameter] public SmDashboardWords.PlanFilter Filter { get; set; }
    [Parameter, EditorRequired] public IReadOnlyList<SmClientDto> Clients { get; set; } = Array.Empty<SmClientDto>();
    [Parameter] public EventCallback OnBack { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>
    /// Passed to the grid's `Note` parameter to explain what the columns mean.
    /// </summary>
    private const string Note =
        "Clients in the teams you lead, one row each across the renewal: "
      + "the assessment is due in the fortnight before the service authorisation ends, "
      + "and the agreement is generated once the assessment is finalised, then published, signed and finalised. "
      + "The yearly review is due in the fortnight before the last signed agreement's review date. "
      + "A row opens the client's plan.";

    /// <summary>
    /// Empty until the first `OnParametersSet`, which replaces it on every parameter update.
    /// </summary>
    private IReadOnlyList<SmDashboardWords.PlanGridRow> _rows = Array.Empty<SmDashboardWords.PlanGridRow>();
    /// <summary>
    /// Starts on the assessment column key; `OnParametersSet` overwrites it before the first
    /// render.
    /// </summary>
    private GridSort _sort = new("asm", false);
    private static DateTime Today => Raldalio.Core.Time.NzClock.Today;

    /// <summary>
    /// `BuildColumns` is static, and its lambdas read only the row, so the columns need no
    /// component state.
    /// </summary>
    private readonly List<GridColumn<SmDashboardWords.PlanGridRow>> _columns = BuildColumns();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DsDataGrid<SmDashboardWords.PlanGridRow>>(0);
        __builder.AddComponentParameter(1, "StateKey", "manager.sm.plans");
        __builder.AddComponentParameter(2, "Columns", (IReadOnlyList<GridColumn<SmDashboardWords.PlanGridRow>>)_columns);
        __builder.AddComponentParameter(3, "Rows", _rows);
        __builder.AddComponentParameter(4, "ShowTitle", true);
        __builder.AddComponentParameter(5, "Title", SmDashboardWords.FilterLabel(Filter));
        __builder.AddComponentParameter(6, "Searchable", false);
        __builder.AddComponentParameter(7, "InitialSort", _sort);
        // Rows are keyed by client id, which `Open` also uses as the route id.
        __builder.AddComponentParameter(8, "RowKey", (Func<SmDashboardWords.PlanGridRow, object>)(r => r.Id));
        __builder.AddComponentParameter(9, "PopOut", false);
        __builder.AddComponentParameter(10, "OnRowClick", EventCallback.Factory.Create<SmDashboardWords.PlanGridRow>(this, Open));
        __builder.AddComponentParameter(11, "Note", Note);
        __builder.AddComponentParameter(12, "TotalNote", "clients");
        __builder.AddComponentParameter(13, "EmptyTitle", "Nothing outstanding");
        // Receives the count of all clients, not of filtered rows, so the empty note can tell "no
        // clients" apart from "none outstanding under this filter".
        __builder.AddComponentParameter(14, "EmptyNote", SmDashboardWords.PlansEmptyNote(Clients.Count));
        __builder.AddAttribute(15, "Actions", (RenderFragment)((__builder2) =>
        {
            // The back button renders only when a parent has supplied a handler.
            if (OnBack.HasDelegate)
            {
                __builder2.OpenElement(16, "button");
                __builder2.AddAttribute(17, "type", "button");
                __builder2.AddAttribute(18, "class", "jr-back");
                __builder2.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
                __builder2.AddContent(20, "← Your team");
                __builder2.CloseElement();
            }
        }));
        __builder.CloseComponent();
    }

    protected override void OnParametersSet()
    {
        // Recomputed on every parameter set, not only when `Filter` changes.
        _rows = SmDashboardWords.PlanGrid(Clients, Filter, Today);
        // The filter's own sort key replaces any earlier sort; false is passed as the direction
        // flag each time.
        _sort = new GridSort(SmDashboardWords.PlanSortKey(Filter), false);
    }

    /// <summary>
    /// Uses the same plan route as the "Open plan" link on the pins view.
    /// </summary>
    private void Open(SmDashboardWords.PlanGridRow r) =>
        Nav.NavigateTo($"/people/{r.Id}?tab=plan");

    /// <summary>
    /// Stacks a status word over an optional sub-line; `data-s` holds the lowercased name of
    /// `c.State`, for styling by state.
    /// </summary>
    private static RenderFragment Cell(SmDashboardWords.GridCell c) => __builder =>
    {
        __builder.OpenElement(0, "span");
        __builder.AddAttribute(1, "class", "gm-stack");

        __builder.OpenElement(2, "span");
        __builder.AddAttribute(3, "class", "sm-st");
        __builder.AddAttribute(4, "data-s", c.State.ToString().ToLowerInvariant());
        __builder.AddContent(5, c.Word);
        __builder.CloseElement();

        // A null or empty `Sub` renders no second line.
        if (!string.IsNullOrEmpty(c.Sub))
        {
            __builder.OpenElement(6, "span");
            __builder.AddAttribute(7, "class", "gm-stack-sub");
            __builder.AddContent(8, c.Sub);
            __builder.CloseElement();
        }

        __builder.CloseElement();
    };

    /// <summary>
    /// The "asm" key here must match the default in `_sort`. The status columns sort on their
    /// `Sort` value rather than their word, so ordering follows the values from `SmDashboardWords`
    /// and not the alphabet; each `SortLabels` pair names the two directions.
    /// </summary>
    private static List<GridColumn<SmDashboardWords.PlanGridRow>> BuildColumns() => new()
    {
        new()
        {
            // The only column with a picker filter; team is the only groupable column.
            Key = "name", Label = "Client", Width = "minmax(160px,1.2fr)",
            Value = r => r.Name, Sub = r => r.Sub, FilterKind = GridFilterKind.Picker, Noun = "client",
        },
        new()
        {
            Key = "team", Label = "Team", Width = "minmax(96px,0.7fr)",
            Value = r => r.Team, FilterKind = GridFilterKind.List, Groupable = true, Noun = "team",
        },
        new()
        {
            Key = "asm", Label = "Assessment", Width = "minmax(150px,1fr)", Groupable = false,
            Value = r => r.Assessment.Word, SortValue = r => (IComparable)r.Assessment.Sort,
            Noun = "assessment", SortLabels = ("most overdue first", "done first"),
            Render = r => Cell(r.Assessment),
        },
        new()
        {
            Key = "auth", Label = "Service authorisation", Width = "minmax(150px,1fr)", Groupable = false,
            Value = r => r.Authorisation.Word, SortValue = r => (IComparable)r.Authorisation.Sort,
            Noun = "service authorisation", SortLabels = ("soonest expiry first", "latest expiry first"),
            Render = r => Cell(r.Authorisation),
        },
        new()
        {
            Key = "agree", Label = "Agreement", Width = "minmax(185px,1fr)", Groupable = false,
            Value = r => r.Agreement.Word, SortValue = r => (IComparable)r.Agreement.Sort,
            Noun = "agreement", SortLabels = ("longest waiting first", "signed first"),
            Render = r => Cell(r.Agreement),
        },
        new()
        {
            Key = "year", Label = "Yearly review", Width = "minmax(150px,1fr)", Groupable = false,
            Value = r => r.YearlyReview.Word, SortValue = r => (IComparable)r.YearlyReview.Sort,
            Noun = "yearly review", SortLabels = ("most overdue first", "latest first"),
            Render = r => Cell(r.YearlyReview),
        },
        GridColumn<SmDashboardWords.PlanGridRow>.RecordId(r => r.Id, "ID", true),
    };
}
