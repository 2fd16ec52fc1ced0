/*
 * Holds the state fields and parameters of a generic grid component, renders the cells of one row,
 * and runs the per-cell context menu. RenderCells writes an optional tick cell, one span per drawn
 * column and an optional trailing actions cell. A right-click on a cell reaches OpenMenu, which
 * stores a MenuState in _menu. Each menu command clears _menu before it acts, so the menu closes
 * whatever the command does. SetParametersAsync and OnAfterRender report each render request and
 * finished render to _renderMeter. BandOf and BandHeading split rows into two bands, and
 * ExportCell picks a spreadsheet cell style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Defaults to an empty array, so lookups such as MenuSubValue's search by key run safely
    /// before the parent sets the parameter.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<GridColumn<TRow>> Columns { get; set; } = Array.Empty<GridColumn<TRow>>();
    
    [Parameter, EditorRequired] public IReadOnlyList<TRow> Rows { get; set; } = Array.Empty<TRow>();

    [Parameter] public IReadOnlyList<GridChip> PageChips { get; set; } = Array.Empty<GridChip>();

    [Parameter] public string InitialGroup { get; set; } = string.Empty;

    /// <summary>
    /// Rows are matched by reference, so two rows that compare equal stay separate entries. BandOf
    /// puts every row held here into band 1.
    /// </summary>
    HashSet<object> _outside = new(ReferenceEqualityComparer.Instance);

    /// <summary>Off switches for the header's buttons.</summary>
    [Parameter] public bool Searchable { get; set; } = true;
    [Parameter] public bool PopOut { get; set; } = true;
    [Parameter] public bool SavedViews { get; set; } = true;
    [Parameter] public bool Excel { get; set; } = true;
    readonly List<object> _tileSources = new();

    [Parameter] public string EmptyTitle { get; set; } = "Nothing to show";

    [Inject] IServiceProvider GridServices { get; set; }
    [Inject] ExportLog ExportLog { get; set; }
    [Inject] IDownloadSaver Downloads { get; set; }
    [Inject] GridViewLibrary ViewLibrary { get; set; }
    [Inject] GridViewStates ViewStates { get; set; }
    [Inject] IJSRuntime Js { get; set; }
    string _group = string.Empty;
    string _query = string.Empty;

    /// <summary>Per column: the exact values checked in its filter.</summary>
    readonly Dictionary<string, List<string>> _picks = new();

    readonly Dictionary<string, (string From, string To)> _ranges = new();
    string _typed = string.Empty;

    string _panel = string.Empty;

    readonly Dictionary<string, string> _pickerQuery = new();

    string _filterFind = string.Empty;

    readonly Dictionary<string, bool> _openSec = new(StringComparer.Ordinal);
    readonly HashSet<string> _openAll = new();

    readonly HashSet<string> _collapsed = new();

    /// <summary>
    /// Compared ordinally. MenuShowOnly removes a column's key from this set when it narrows that
    /// column's picks to one value.
    /// </summary>
    readonly HashSet<string> _leftOut = new(StringComparer.Ordinal);

    /// <summary>The current page, 1-based.</summary>
    int _localPage = 1;

    readonly HashSet<string> _foldsOpen = new(StringComparer.Ordinal);

    readonly HashSet<string> _foldsAll = new(StringComparer.Ordinal);
    /// <summary>
    /// Rows are held by reference. OpenMenu returns without opening a context menu for any row in
    /// this set.
    /// </summary>
    readonly HashSet<object> _lineRows = new(ReferenceEqualityComparer.Instance);

    int _drawnHidden = -1;

    readonly HashSet<string> _added = new(StringComparer.Ordinal);
    readonly HashSet<string> _dropped = new(StringComparer.Ordinal);
    readonly Dictionary<string, int> _widths = new(StringComparer.Ordinal);
    IReadOnlyList<string> _order = Array.Empty<string>();
    string _viewId = "_default";

    public DsDataGrid() { }

    private readonly Dictionary<string, string> _scopePicks = new(StringComparer.Ordinal);
    string _tile = string.Empty;

    string _moreFind = string.Empty;

    string _barMeasuredFor = string.Empty;

    string _tilesDrawn = string.Empty;

    string _viewDrawn = string.Empty;

    List<TRow> _preTile = new();

    /// <summary>
    /// Uses the default equality comparer, unlike _outside and _lineRows, which compare by
    /// reference.
    /// </summary>
    HashSet<object> _selSet = new();
    string _copyNote = string.Empty;

    string _sheetTab = "filter";

    readonly HashSet<string> _hidden = new(StringComparer.Ordinal);

    string _exportNote = string.Empty;

    string _group2 = string.Empty;

    /// <summary>
    /// Builds one row's cells in a fixed order: a selection cell, then one span per column in
    /// Drawn, then the row-actions cell. When Selecting is on but the row cannot be ticked, an
    /// empty placeholder keeps the columns aligned. In stacked layout the placeholder is dropped. A
    /// fold marks the first column, and a non-null open adds a disclosure button there. Sequence
    /// numbers are fixed per source position, so the loop reuses 20–56 for each column.
    /// </summary>
    private RenderFragment RenderCells(TRow row, GridLine<TRow> fold = null, string open = null, bool? expanded = null) => builder =>
    {
        if (Selecting && CanSelect(row))
        {
            var ticked = IsTicked(row);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "dsg-pass");
            builder.AddAttribute(2, "role", "cell");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "dsg-selcell");
            builder.AddAttribute(5, "role", "checkbox");
            builder.AddAttribute(6, "tabindex", "0");
            // Produces "true" or "false", the lowercase form that ARIA expects, instead of .NET's
            // "True" or "False".
            builder.AddAttribute(7, "aria-checked", ticked.ToString().ToLowerInvariant());
            builder.AddAttribute(8, "aria-label", ticked ? "Ticked" : "Tick this row");
            builder.AddAttribute(9, "title", ticked ? "Ticked — click to untick" : "Tick this row");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleRowTick(row)));
            // Stops the click and double-click from bubbling, so ticking a row does not also fire
            // the row's own click handling.
            builder.AddEventStopPropagationAttribute(11, "onclick", true);
            builder.AddEventPreventDefaultAttribute(12, "onclick", true);
            builder.AddEventStopPropagationAttribute(13, "ondblclick", true);
            builder.AddContent(14, TickBox(ticked, false));
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Selecting && !Stacked)
        {
            builder.AddMarkupContent(15, "<span class=\"dsg-cell\" role=\"cell\" data-label></span>");
        }

        foreach (var column in Drawn)
        {
            // Compares by reference with Drawn[0], so only the first drawn column counts as first.
            var first = ReferenceEquals(column, Drawn[0]);
            var marked = fold != null && first;
            // Is true only for the column equal to NextColumn, and only when a fold is given and
            // Folds.Next has a label.
            var next = fold != null && Folds?.Next != null && ReferenceEquals(column, NextColumn);

            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "dsg-cell " + (column.Mono ? "dsg-mono" : ""));
            builder.AddAttribute(22, "role", "cell");
            builder.AddAttribute(23, "data-c", FitIndex(column));
            builder.AddAttribute(24, "data-tone", column.Tone);
            // A null attribute value is not rendered at all, so data-align appears only for
            // end-aligned columns. data-fmark and data-fnext follow the same rule.
            builder.AddAttribute(25, "data-align", column.Align == "end" ? "end" : null);
            builder.AddAttribute(26, "data-label", column.Label);
            builder.AddAttribute(27, "data-fmark", marked ? "1" : null);
            builder.AddAttribute(28, "data-fnext", next ? "1" : null);
            builder.AddAttribute(29, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => OpenMenu(e, row, column.Key)));
            builder.AddEventPreventDefaultAttribute(30, "oncontextmenu", true);
            builder.AddEventStopPropagationAttribute(31, "oncontextmenu", true);

            if (first && open != null)
            {
                builder.OpenElement(32, "button");
                builder.AddAttribute(33, "type", "button");
                builder.AddAttribute(34, "class", "dsg-open");
                builder.AddAttribute(35, "aria-label", open);
                builder.AddAttribute(36, "aria-expanded", expanded?.ToString().ToLowerInvariant());
                builder.CloseElement();
            }

            // Adds screen-reader text marking a row from outside the picked team. Fold rows never
            // get this text.
            if (first && fold == null && IsOutside(row))
            {
                builder.OpenElement(37, "span");
                builder.AddAttribute(38, "class", "ds-sr");
                builder.AddContent(39, GridRules.OutsideMark(TeamLabel));
                builder.AddContent(40, ". ");
                builder.CloseElement();
            }

            if (marked)
            {
                builder.AddMarkupContent(41, "<span class=\"dsg-fmark\" aria-hidden=\"true\"></span>");
            }

            if (next)
            {
                builder.OpenElement(42, "span");
                builder.AddAttribute(43, "class", "dsg-fbody");
                builder.AddContent(44, CellContent(column, row));
                builder.CloseElement();
                builder.AddMarkupContent(45, " ");

                var members = fold.Members;
                // Uses NextName on the fold's first member when both exist. Otherwise it falls
                // back to the plain Folds.Next text. For example, a fold with no members gets
                // Folds.Next as its aria-label.
                var nextLabel = members != null && members.Count >= 1 && Folds.NextName != null
                    ? Folds.NextName(members[0])
                    : Folds.Next;

                builder.OpenElement(46, "span");
                builder.AddAttribute(47, "class", "dsg-press dsg-fnext");
                builder.AddAttribute(48, "role", "button");
                builder.AddAttribute(49, "tabindex", "0");
                builder.AddAttribute(50, "aria-label", nextLabel);
                builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenNext(fold)));
                builder.AddEventStopPropagationAttribute(52, "onclick", true);
                builder.AddEventPreventDefaultAttribute(53, "onclick", true);
                builder.AddEventStopPropagationAttribute(54, "ondblclick", true);
                builder.AddContent(55, Folds.Next);
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(56, CellContent(column, row));
            }

            builder.CloseElement();
        }

        if (!HasRowActions)
            return;

        // Computed before the tail check so that a single call decides both the actions button and
        // its empty fallback.
        var actions = RowActions(row);
        if (!Stacked && HasTail)
        {
            builder.AddMarkupContent(60, "<span class=\"dsg-cell\" data-label aria-hidden=\"true\"></span>");
        }

        if (actions.Count > 0)
        {
            // Labels the actions button with the first drawn column's cleaned value. An empty or
            // "—" value gives "Actions for this row".
            var name = Drawn.Count > 0 ? MenuValue(Drawn[0].Value(row)) : null;
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "dsg-pass");
            builder.AddAttribute(63, "role", "cell");
            builder.OpenElement(64, "span");
            builder.AddAttribute(65, "class", "dsg-rowact");
            builder.AddAttribute(66, "role", "button");
            builder.AddAttribute(67, "tabindex", "0");
            builder.AddAttribute(68, "aria-haspopup", "menu");
            builder.AddAttribute(69, "aria-label", "Actions for " + (name ?? "this row"));
            builder.AddAttribute(70, "title", "Actions");
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => OpenActions(e, row)));
            builder.AddEventStopPropagationAttribute(72, "onclick", true);
            builder.AddEventPreventDefaultAttribute(73, "onclick", true);
            builder.AddEventStopPropagationAttribute(74, "ondblclick", true);
            builder.AddMarkupContent(75, "⋯");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!Stacked)
        {
            builder.AddMarkupContent(76, "<span class=\"dsg-cell\" role=\"cell\" data-label></span>");
        }
    };

    /// <summary>
    /// Gathers the cell's display value, its sub value and the row's menu items. It returns without
    /// opening anything when the menu would have nothing to offer: no row click handler, no items,
    /// no values, and a column that is not groupable. Otherwise it stores the pointer position, row
    /// and column key in _menu for the menu to be drawn.
    /// </summary>
    private void OpenMenu(MouseEventArgs e, TRow row, string colKey)
    {
        if (row != null && _lineRows.Contains(row))
            return;

        var value = MenuValue(FieldFor(colKey).Value(row));
        var sub = MenuSubValue(colKey, row);
        var items = RowMenu?.Invoke(row) ?? Array.Empty<GridMenuItem>();
        if (!OnRowClick.HasDelegate && items.Count == 0 && value == null && sub == null
            && !GroupFields.Any(f => f.Key == colKey))
            return;

        _menu = new MenuState(e.ClientX, e.ClientY, row, colKey, false);
    }

    /// <summary>
    /// Trims the text and treats empty, whitespace-only and a lone "—" as no value. For example, "
    /// 42 " becomes "42", and " — " becomes null.
    /// </summary>
    private static string MenuValue(string value)
    {
        var trimmed = value?.Trim();
        return string.IsNullOrEmpty(trimmed) || trimmed == "—" ? null : trimmed;
    }

    private string MenuSubValue(string colKey, TRow row)
    {
        // Takes the first column whose Key matches. A missing column or a column without Sub gives
        // null.
        var sub = Columns.FirstOrDefault(c => c.Key == colKey)?.Sub;
        return sub == null ? null : MenuValue(sub(row));
    }

    private void CloseMenu() => _menu = null;

    /// <summary>
    /// Clears the menu before running the action, so the menu stays closed even if the action
    /// throws.
    /// </summary>
    private void MenuRun(Action run)
    {
        _menu = null;
        run();
    }

    /// <summary>
    /// The returned task is discarded, so the method returns before the async work finishes.
    /// </summary>
    private void MenuRun(Func<Task> run)
    {
        _menu = null;
        _ = run();
    }

    private void MenuCopy(string text)
    {
        _menu = null;
        // Calls the browser clipboard API through JS interop without awaiting it. The menu closes
        // whether or not the copy succeeds.
        _ = Js.InvokeVoidAsync("navigator.clipboard.writeText", text);
    }

    /// <summary>
    /// Replaces any earlier picks for the column with this single value. It removes the key from
    /// _leftOut so the filter applies, and resets the page, since the filtered row count changes.
    /// </summary>
    private void MenuShowOnly(string key, string value)
    {
        _menu = null;
        _picks[key] = new List<string> { value };
        _leftOut.Remove(key);
        ResetPage();
    }

    private Task MenuGroup(string key)
    {
        _menu = null;
        return SetGroup(key);
    }

    /// <summary>
    /// Returns early when the menu is already closed, which avoids a needless render. InvokeAsync
    /// runs StateHasChanged on the renderer's dispatcher, as the call may arrive from outside it.
    /// </summary>
    private async Task OnMenuDismissedAsync()
    {
        if (_menu == null)
            return;
        _menu = null;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Counts each render request and clears _skipRender before the base call applies the new
    /// parameters, so a new parameter set is not skipped.
    /// </summary>
    public override Task SetParametersAsync(ParameterView parameters)
    {
        _renderMeter.Asked();
        _skipRender = false;
        return base.SetParametersAsync(parameters);
    }

    protected override void OnAfterRender(bool firstRender)
    {
        _renderMeter.Drawn(RenderedPart.DsDataGrid);
    }

    /// <summary>
    /// A null row, or any row not held in _outside, falls in band 0.
    /// </summary>
    private int BandOf(TRow row) => row != null && _outside.Contains(row) ? 1 : 0;

    /// <summary>
    /// Band 0 reads "In " plus the team label, or "In the team picked" when no label is set. Any
    /// other band takes GridRules' outside heading, told whether no inside rows are shown.
    /// </summary>
    private string BandHeading(int band) =>
        band != 0
            ? GridRules.OutsideHeading(TeamLabel, SearchedLabel, _insideShown == 0)
            : "In " + (TeamLabel ?? "the team picked");

    /// <summary>
    /// Text that GridXlsx.Number cannot read as a number always gets the plain style. Numeric text
    /// gets two decimal places only when the part asks for them.
    /// </summary>
    internal static GridXlsxCell ExportCell(GridExportPart<TRow> part, TRow row)
    {
        var value = part.Value(row);
        if (GridXlsx.Number(value) == null)
            return new GridXlsxCell(value, GridXlsxStyle.Plain, null);
        return new GridXlsxCell(value, part.TwoPlaces ? GridXlsxStyle.TwoPlaces : GridXlsxStyle.Plain, null);
    }

    private sealed record GridPlace(int Ordinal, string Page, string Tab);

    private sealed partial record Field
    {
        /// <summary>
        /// Only Key, Label and Value are required. Sorting is on and OwnsHeader is true by default,
        /// RangeKind defaults to Date, and the remaining options default to null or false.
        /// </summary>
        public Field(string Key, string Label, Func<TRow, string> Value, Func<TRow, IComparable> SortValue = null,
            bool Mono = false, (string, string)? SortLabels = null, string Noun = null, string AllLabel = null,
            bool Sortable = true, GridFilterKind? Kind = null, bool? Groupable = null, bool OwnsHeader = true,
            GridRangeKind RangeKind = GridRangeKind.Date, Func<TRow, decimal?> RangeValue = null,
            bool PanelFirst = false, bool ServerFilter = false, string Section = null)
        {
            this.Key = Key;
            this.Label = Label;
            this.Value = Value;
            this.SortValue = SortValue;
            this.Mono = Mono;
            this.SortLabels = SortLabels;
            this.Noun = Noun;
            this.AllLabel = AllLabel;
            this.Sortable = Sortable;
            this.Kind = Kind;
            this.Groupable = Groupable;
            this.OwnsHeader = OwnsHeader;
            this.RangeKind = RangeKind;
            this.RangeValue = RangeValue;
            this.PanelFirst = PanelFirst;
            this.ServerFilter = ServerFilter;
            this.Section = Section;
        }

        public string Key { get; init; }
        public string Label { get; init; }
        public Func<TRow, string> Value { get; init; }
        public Func<TRow, IComparable> SortValue { get; init; }
        public bool Mono { get; init; }
        public (string, string)? SortLabels { get; init; }
        public string Noun { get; init; }
        public string AllLabel { get; init; }
        public bool Sortable { get; init; }
        public GridFilterKind? Kind { get; init; }
        public bool? Groupable { get; init; }
        public bool OwnsHeader { get; init; }
        public GridRangeKind RangeKind { get; init; }
        public Func<TRow, decimal?> RangeValue { get; init; }
        public bool PanelFirst { get; init; }
        public bool ServerFilter { get; init; }
        public string Section { get; init; }
    }
}
