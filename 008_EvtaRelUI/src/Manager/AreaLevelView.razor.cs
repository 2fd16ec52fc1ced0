/*
 * Renders one level of an area drill-down as a Blazor component built by hand in BuildRenderTree:
 * a top row with optional back and way-out buttons around a focusable heading, then either a bar
 * chart of the level's breakdown or a data grid of its rows, then an optional note.
 * OnParametersSet turns the level's column and tile descriptions into grid columns and tiles once
 * per new Level instance, and the render reads those cached objects. After a new Level renders,
 * focus moves to the heading, and Escape inside the wrapper invokes the back callback. Clicks on
 * bars, rows and buttons are passed up through the callbacks.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Manager;

// One drill level: back button, heading, optional way out, then breakdown bars or a table of rows
public class AreaLevelView : ComponentBase
{
    [Parameter, EditorRequired] public AreaLevel Level { get; set; } = null!;
    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback<AreaLevelRow> OnRow { get; set; }
    [Parameter] public EventCallback<string> OnScreen { get; set; }
    [Parameter] public EventCallback<string> OnPart { get; set; }

    private ElementReference _heading;
    /// <summary>
    /// These hold the last Level instance that columns were built for and that focus was moved for.
    /// They are compared by reference, so a new AreaLevel with equal content counts as new, while
    /// changing the same instance in place neither rebuilds nor refocuses.
    /// </summary>
    private AreaLevel? _focused, _built;

    private IReadOnlyList<GridColumn<AreaLevelRow>> _columns = [];
    private IReadOnlyList<GridColumn<AreaLevelRow>> Columns => _columns;
    private GridTiles<AreaLevelRow>? _tiles;
    private GridTiles<AreaLevelRow>? Tiles => _tiles;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dsb-lv");
        // Keydown on the wrapper also receives Escape presses that bubble up from the grid, chart
        // and buttons inside it.
        builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Key));

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "dsb-lv-top");
        // The back button appears only when the parent supplied OnBack. Key checks the same
        // condition, so Escape does nothing when there is nowhere to go back to.
        if (OnBack.HasDelegate)
        {
            builder.OpenComponent<DsButtonControl>(5);
            builder.AddComponentParameter(6, "Icon", "back");
            builder.AddComponentParameter(7, "Label", Level.Back);
            builder.AddComponentParameter(8, "OnClick", EventCallback.Factory.Create(this, () => OnBack.InvokeAsync()));
            builder.CloseComponent();
        }
        builder.OpenElement(9, "h3");
        builder.AddAttribute(10, "class", "dsb-lv-h");
        // A tabindex of -1 lets OnAfterRenderAsync focus the heading from script without putting
        // it in the tab order.
        builder.AddAttribute(11, "tabindex", "-1");
        builder.AddElementReferenceCapture(12, value => _heading = value);
        builder.AddContent(13, Level.Heading);
        builder.CloseElement();
        // The way-out button needs both a label and a target. If either is null, the button is
        // left out. A click passes the target string to OnScreen.
        if (Level.WayOut is string wayOut && Level.WayOutTo is string to)
        {
            builder.OpenComponent<DsButtonControl>(14);
            builder.AddComponentParameter(15, "Icon", "calendar");
            builder.AddComponentParameter(16, "Label", wayOut);
            builder.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create(this, () => OnScreen.InvokeAsync(to)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        // A non-empty breakdown takes precedence. In that case the rows grid is not rendered at
        // all, even if Rows has entries.
        if (Level.Breakdown.Count > 0)
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "dsb-lv-bars");
            builder.OpenComponent<DsChartBars>(20);
            builder.AddComponentParameter(21, "Bars", Level.Breakdown);
            builder.AddComponentParameter(22, "Keys", Level.BreakdownKeys);
            builder.AddComponentParameter(23, "Label", Level.Heading);
            builder.AddComponentParameter(24, "Legend", true);
            builder.AddComponentParameter(25, "OnOpen", EventCallback.Factory.Create<DsChartBar>(this, b => OnPart.InvokeAsync(b.Part)));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "dsb-lv-grid");
            builder.OpenComponent<DsDataGrid<AreaLevelRow>>(28);
            builder.AddComponentParameter(29, "Columns", Columns);
            builder.AddComponentParameter(30, "Rows", Level.Rows);
            builder.AddComponentParameter(31, "RowKey", new Func<AreaLevelRow, object>(r => r.Key));
            builder.AddComponentParameter(32, "PopOut", false);
            builder.AddComponentParameter(33, "Tiles", Tiles);
            builder.AddComponentParameter(34, "OnRowClick", EventCallback.Factory.Create<AreaLevelRow>(this, r => OnRow.InvokeAsync(r)));
            builder.AddComponentParameter(35, "SavedViews", false);
            builder.AddComponentParameter(36, "EmptyTitle", Level.Empty);
            // The search box appears only for more than eight rows: 9 rows show it, but 8 do not.
            builder.AddComponentParameter(37, "Searchable", Level.Rows.Count > 8);
            builder.CloseComponent();
            builder.CloseElement();
        }

        if (Level.Note is string note)
        {
            builder.OpenElement(38, "span");
            builder.AddAttribute(39, "class", "dsb-ac-more");
            builder.AddContent(40, note);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // When the parent re-renders with the same Level, this step is skipped, so the grid keeps
        // receiving the same column and tile objects.
        if (ReferenceEquals(_built, Level)) { return; }
        _built = Level;
        // A missing cell shows as "". A missing or empty sub-value gives null. The sort key
        // prefers the Sorts entry, then the cell if it is IComparable, and otherwise "".
        _columns = Level.Columns.Select(c => new GridColumn<AreaLevelRow>
        {
            Key = c.Key,
            Label = c.Label,
            Width = c.Width,
            Noun = c.Noun,
            Filter = c.Filter,
            Value = r => r.Cells.GetValueOrDefault(c.Key) ?? "",
            Sub = r => r.Subs?.GetValueOrDefault(c.Key) is { Length: > 0 } s ? s : null,
            SortValue = r => r.Sorts?.GetValueOrDefault(c.Key)
                            ?? r.Cells.GetValueOrDefault(c.Key) as System.IComparable ?? ""
        }).ToList();
        // Tiles are built only for two or more entries; with zero or one the grid gets null. Order
        // follows Level.Tiles. ToDictionary throws if two tiles share a Value. A row with a null
        // Tile maps to "".
        _tiles = Level.Tiles.Count >= 2
            ? new GridTiles<AreaLevelRow>
            {
                Column = "_tile",
                Value = r => r.Tile ?? "",
                Label = Level.TilesLabel,
                Order = Level.Tiles.Select(t => t.Value).ToList(),
                Labels = Level.Tiles.ToDictionary(t => t.Value, t => t.Label)
            }
            : null;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus moves once per Level instance, so later re-renders, such as typing in the grid
        // search, do not pull focus back to the heading.
        if (ReferenceEquals(_focused, Level)) { return; }
        _focused = Level;
        // _focused is already set, so a focus failure from one of these exceptions is ignored and
        // not retried for this Level.
        try { await _heading.FocusAsync(); }
        catch (Exception ex) when (ex is InvalidOperationException or JSException or TaskCanceledException) { }
    }

    private async Task Key(KeyboardEventArgs e)
    {
        if (e.Key == "Escape" && OnBack.HasDelegate) { await OnBack.InvokeAsync(); }
    }
}
