/*
 * Connects the grid's parameters to its internal view state. SyncHub registers the grid and its
 * exported tiles with an optional export hub. The row-click helpers decide whether a click ticks a
 * row or opens it. The "outside" helpers split client-side search hits into the team's rows and
 * the other rows, with a divider and bands. OnParametersSet reacts to new rows, a picked tile and
 * search text, and on its first run only it restores a saved view state or the primary view.
 * KeepTheView writes the current state back under StateKey, and Filters returns a copy of the
 * active filters.
 */
using System.Text.RegularExpressions;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
{
    // When the grid belongs to an export hub, the hub offers the save; the grid registers itself and
    // one source per exported tile.
    private void SyncHub()
    {
        // Without a hub nothing is subscribed or registered; a hub given later is picked up
        // because SyncHub runs on every parameter set.
        if (Hub == null)
            return;
        // SyncHub runs on every OnParametersSet, so _hubWatched keeps MenusChanged from being
        // subscribed more than once.
        if (!_hubWatched)
        {
            _hubWatched = true;
            Hub.MenusChanged += OnMenusChanged;
        }
        // _inHub records registration, so the grid registers or unregisters only when OffersExcel
        // flips, not on every render.
        if (OffersExcel && !_inHub)
        {
            _inHub = true;
            // Label, note and root are passed as lambdas, so the hub reads the current values each
            // time it asks.
            Hub.Register(new ExportHub.Source(this, () => ExcelLabel, () => ExcelNote, SaveExcelAsync, () => _root));
            foreach (var each in ExportRows?.Tiles ?? Array.Empty<GridTileExport>())
            {
                // A fresh object serves as each tile's registration handle; _tileSources keeps
                // these handles so UnregisterTiles can remove exactly them.
                var source = new object();
                _tileSources.Add(source);
                Hub.Register(new ExportHub.Source(
                    source,
                    () => each.SheetName,
                    () => Count(ComputeShown(each.Tile).Count),
                    () => SaveTileExcelAsync(each),
                    () => _root));
            }
        }
        else if (!OffersExcel && _inHub)
        {
            _inHub = false;
            Hub.Unregister(this);
            // The grid's own source is removed by its handle, this; each tile source is then
            // removed by its own handle.
            UnregisterTiles();
        }
    }

    private void UnregisterTiles()
    {
        foreach (var source in _tileSources)
            Hub?.Unregister(source);
        // Clearing the list means a later re-registration starts with no stale handles.
        _tileSources.Clear();
    }

    /// <summary>
    /// The handler runs the re-render through InvokeAsync, so it goes through the component's
    /// dispatcher whatever raises the event.
    /// </summary>
    private void OnMenusChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// When a Card template is set this returns null instead of the table role.
    /// </summary>
    private string TRole(string role) => Card != null ? null : role;

    /// <summary>
    /// Example: with ticks on, 4 drawn columns and row actions, the span is 1 + 4 + 1 = 6.
    /// </summary>
    private int ColumnSpan => (Selecting ? 1 : 0) + Drawn.Count + (HasRowActions ? 1 : 0);

    /// <summary>
    /// Falls back through Title, TableLabel and the capitalised plural of CountNoun, then "Rows".
    /// </summary>
    private string TableName => Title ?? TableLabel ?? (CountNoun is { } noun ? Capital(noun.Many) : "Rows");

    /// <summary>
    /// Prefers the export sheet name and Title; without a CountNoun it uses TotalNote, or "Rows"
    /// when TotalNote is blank.
    /// </summary>
    private string ExcelLabel => ExportRows?.SheetName ?? Title ?? (CountNoun is { } noun
        ? Capital(noun.Many)
        : string.IsNullOrWhiteSpace(TotalNote) ? "Rows" : Capital(TotalNote));

    /// <summary>
    /// With PageTotal 1200, ExportAllRows set and 50 rows shown, the note counts 1200; without
    /// ExportAllRows it counts 50.
    /// </summary>
    private string ExcelNote => Count(PageTotal is { } total && ExportAllRows != null ? total : Shown.Count);

    [Parameter] public IReadOnlyList<string> FilterSections { get; set; }

    [Parameter] public GridSort InitialSort { get; set; }

    [Parameter] public GridSort InitialThen { get; set; }

    [Parameter] public Func<TRow, object> RowKey { get; set; }

    /// <summary>The handle of the row that shows as chosen.</summary>
    [Parameter] public object SelectedKey { get; set; }

    [Parameter] public EventCallback<TRow> OnRowClick { get; set; }

    [Parameter] public Func<TRow, bool> Selectable { get; set; }

    [Parameter] public IReadOnlyCollection<object> SelectedKeys { get; set; }

    [Parameter] public EventCallback<IReadOnlyList<object>> SelectedKeysChanged { get; set; }

    /// <summary>Rows that sort after the rest, whatever column they are ordered by.</summary>
    [Parameter] public Func<TRow, bool> SortLast { get; set; }

    /// <summary>Rows that sort before the rest, whatever column they are ordered by.</summary>
    [Parameter] public Func<TRow, bool> SortFirst { get; set; }

    [Parameter] public GridFolds<TRow> Folds { get; set; }

    [Parameter] public GridBands<TRow> Bands { get; set; }

    [Parameter] public RenderFragment TeamMenu { get; set; }

    [Parameter] public IReadOnlyList<TRow> OutsideTeam { get; set; }

    [Parameter] public string TeamLabel { get; set; }

    [Parameter] public string SearchedLabel { get; set; }

    [Parameter] public Func<TRow, bool> OutsideRow { get; set; }

    [Parameter] public int? OutsideCount { get; set; }

    /// <summary>
    /// A null row is never outside. A row is outside if it is in _outside while OutsideOn is true,
    /// or if OutsideRow returns true for it.
    /// </summary>
    private bool IsOutside(TRow row) => row != null
        && ((OutsideOn && _outside.Contains(row))
            || OutsideRow is { } outside && outside(row));

    /// <summary>
    /// With OutsideOn, 30 shown rows and 12 inside gives 18. Otherwise the count is OutsideCount,
    /// or the number of shown rows IsOutside accepts. Any result of zero or less becomes null.
    /// </summary>
    private int? OutsideShown => OutsideOn
        ? Shown.Count - _insideShown is > 0 and var inside ? inside : null
        : OutsideRow == null ? null
        : (OutsideCount ?? Shown.Count(IsOutside)) is > 0 and var among ? among : null;

    /// <summary>
    /// The divider is built by hand with fixed sequence numbers for each position. The count uses
    /// N0 with invariant culture, so 1234 renders as "1,234".
    /// </summary>
    private RenderFragment OutsideDivider(int count, bool noneInside) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dsg-band");
        __builder.AddAttribute(2, "role", "row");
        __builder.AddAttribute(3, "data-outside", "1");
        __builder.OpenElement(4, "span");
        __builder.AddAttribute(5, "class", "dsg-band-t");
        __builder.AddContent(6, GridRules.OutsideHeading(TeamLabel, SearchedLabel, noneInside));
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\r\n        ");
        __builder.OpenElement(8, "span");
        __builder.AddAttribute(9, "class", "dsg-count");
        __builder.AddContent(10, count.ToString("N0", System.Globalization.CultureInfo.InvariantCulture));
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// True only for a client-side search: a non-blank query, a non-empty OutsideTeam, and neither
    /// server search nor server sort.
    /// </summary>
    private bool OutsideOn => OutsideTeam is { Count: > 0 } && !ServerSearch && !ServerSort && !string.IsNullOrWhiteSpace(_query);

    /// <summary>
    /// Caller Bands always win. Otherwise, while OutsideOn, rows in _outside get rank 1 and all
    /// other rows rank 0, and only rank 0 gets a heading. Labels depend on which of TeamLabel and
    /// SearchedLabel are non-empty.
    /// </summary>
    private GridBands<TRow> EffectiveBands => Bands ?? (OutsideOn ? new GridBands<TRow>
    {
        Rank = row => _outside.Contains(row) ? 1 : 0,
        Label = rank => (TeamLabel, SearchedLabel) switch
        {
            ({ Length: > 0 } team, { Length: > 0 } searched) => team + " and " + GridRules.Lower(searched),
            ({ Length: > 0 } team, _) => team,
            (_, { Length: > 0 } searched) => rank == 0 ? "Among " + GridRules.Lower(searched) : "Not " + GridRules.Lower(searched),
            _ => rank == 0 ? "Your organisation" : "Other organisations",
        },
        Headed = rank => rank == 0
    } : null);

    [Parameter] public Func<TRow, IReadOnlyList<GridMenuItem>> RowActions { get; set; }

    [Parameter] public EventCallback<TRow> OnRowSelect { get; set; }

    [Parameter] public bool KeepColumns { get; set; }

    // With ticks and a row click both on, a click ticks the row and a double click opens it.
    private bool SelectsFirst => Selecting && OnRowClick.HasDelegate;

    private bool HasRowActions => RowActions != null;

    /// <summary>
    /// Without ticks-first the click goes straight to OnRowClick. With it, a selectable row has its
    /// tick toggled, then OnRowSelect is raised if one is wired.
    /// </summary>
    private async Task RowClicked(TRow row)
    {
        if (!SelectsFirst)
        {
            await OnRowClick.InvokeAsync(row);
            return;
        }
        if (CanSelect(row))
            await ToggleRowTick(row);
        if (OnRowSelect.HasDelegate)
            await OnRowSelect.InvokeAsync(row);
    }

    /// <summary>
    /// A double click opens the row only in ticks-first mode; otherwise the single click has
    /// already opened it.
    /// </summary>
    private Task RowDoubleClicked(TRow row) => SelectsFirst ? OnRowClick.InvokeAsync(row) : Task.CompletedTask;

    /// <summary>
    /// The menu opens at the pointer, keyed to the first drawn column, or to an empty key when no
    /// columns are drawn.
    /// </summary>
    private void OpenActions(MouseEventArgs e, TRow row) =>
        _menu = new MenuState(e.ClientX, e.ClientY, row, Drawn.Count > 0 ? Drawn[0].Key : string.Empty, true);

    [Parameter] public Func<TRow, IReadOnlyList<GridMenuItem>> RowMenu { get; set; }

    [Parameter] public RenderFragment Actions { get; set; }

    [Parameter] public string Note { get; set; }

    [Parameter] public string TotalNote { get; set; }

    [Parameter] public string FootNote { get; set; }

    /// <summary>Said instead of the empty row where there is nothing to show.</summary>
    [Parameter] public string EmptyNote { get; set; }

    /// <summary>Said when a fetch could not be answered.</summary>
    [Parameter] public RenderFragment Failure { get; set; }

    [Parameter] public EventCallback<string> OnSearchChanged { get; set; }

    [Parameter] public string SearchText { get; set; }

    [Parameter] public EventCallback<GridSort> OnSortChanged { get; set; }

    [Parameter] public EventCallback<GridSort> OnSortNoted { get; set; }

    /// <summary>
    /// Sorting counts as server-side as soon as an OnSortChanged handler is wired.
    /// </summary>
    private bool ServerSort => OnSortChanged.HasDelegate;

    [Parameter] public EventCallback<IReadOnlyDictionary<string, IReadOnlyList<string>>> OnFilterChanged { get; set; }

    [Parameter] public IReadOnlyDictionary<string, IReadOnlyList<GridOption>> ServerOptions { get; set; }

    [Parameter] public bool PageStatesSearch { get; set; }

    [Parameter] public EventCallback<string> OnGroupChanged { get; set; }

    [Parameter] public IReadOnlyDictionary<string, int> ServerGroupCounts { get; set; }

    [Parameter] public Func<string, string, IReadOnlyList<TRow>, GridGroupNote> GroupNote { get; set; }

    private (int, bool) GroupCount(GridBucketWindow<TRow> bucket)
    {
        // A server count is used only if ServerGroupCounts holds the bucket's key. GridRules then
        // chooses between it and the local count, given whether OnPage is wired.
        int? serverCount = ServerGroupCounts != null && ServerGroupCounts.TryGetValue(bucket.Key, out var n) ? n : null;
        return GridRules.GroupCount(serverCount, bucket.All.Count, OnPage.HasDelegate);
    }

    private Task RaiseServerFiltersAsync()
    {
        if (!OnFilterChanged.HasDelegate)
            return Task.CompletedTask;
        // Every ServerFilter field appears, even one with no picks, which maps to an empty list.
        // Each list is a copy, and keys compare ordinally.
        var picks = Fields
            .Where(f => f.ServerFilter)
            .ToDictionary(f => f.Key, f => (IReadOnlyList<string>)Picked(f.Key).ToList(), StringComparer.Ordinal);
        return OnFilterChanged.InvokeAsync(picks);
    }

    [Parameter] public int? CurrentPageValue { get; set; }

    [Parameter] public int PageSize { get; set; }

    [Parameter] public int? PageTotal { get; set; }

    [Parameter] public EventCallback<int> OnPage { get; set; }

    [Parameter] public RenderFragment<TRow> Card { get; set; }

    [Parameter] public EventCallback OnMore { get; set; }

    [Parameter] public bool HasMore { get; set; }

    [Parameter] public bool MoreLoading { get; set; }

    [Parameter] public string MoreWords { get; set; }

    [Parameter] public string EndWords { get; set; }

    /// <summary>
    /// Asks for more only when more exists and no load is in flight, so scrolling during a load
    /// requests nothing twice.
    /// </summary>
    private Task NearEndAsync() => !HasMore || MoreLoading ? Task.CompletedTask : OnMore.InvokeAsync();

    [Parameter] public GridLoading Loading { get; set; }

    [Parameter] public bool Updating { get; set; }

    [Parameter] public string UpdatingNote { get; set; }

    [Parameter] public RenderFragment ActionFailure { get; set; }

    [Parameter] public GridCountNoun CountNoun { get; set; }

    [Parameter] public Func<IReadOnlyList<TRow>, IReadOnlyList<GridFigure>> Figures { get; set; }

    private bool ServerSearch => OnSearchChanged.HasDelegate;

    [Parameter] public object RowsResetKey { get; set; }

    protected override void OnParametersSet()
    {
        SyncHub();
        // _shown is dropped so it is worked out again from the new parameters.
        _shown = null;

        // Rows are compared by reference, so a new list instance counts as new rows even with the
        // same content.
        if (_lastRows != Rows)
        {
            // A reset happens on the first rows, or when RowsResetKey differs from the key seen
            // last time.
            var reset = _lastRows == null || !Equals(_lastResetKey, RowsResetKey);
            _lastRows = Rows;
            _lastResetKey = RowsResetKey;
            _localPage = GridRules.PageOnNewRows(_localPage, RowsResetKey != null, reset, Rows?.Count ?? 0, EffectivePageSize);
            // A tile the new rows no longer hold falls back to all rows.
            if (_tile.Length > 0 && Tiles?.Picked == null && Loading is null && TileValue is { } tileValue)
            {
                // The tile is checked against OptionRows if given, else Rows. It is cleared only
                // when rows exist and none carries the tile value, and only when the tile is not
                // picked from outside and no load is pending.
                var rows = OptionRows ?? Rows;
                if (rows is { Count: > 0 } && !rows.Any(r => string.Equals(tileValue(r), _tile, StringComparison.Ordinal)))
                    _tile = string.Empty;
            }
        }

        // A tile picked from outside overrides the grid's own and returns to page 1.
        if (Tiles?.Picked is { } picked && picked != _tile)
        {
            _tile = picked;
            _localPage = 1;
        }

        // Each new SearchText value is applied once. It is ignored when it echoes the search the
        // grid sent, or when it matches the current query after trimming.
        if (SearchText is { } search && search != _heldSearch)
        {
            _heldSearch = search;
            if (search != _sentSearch && search.Trim() != _query.Trim())
            {
                _query = _typed = search;
                _sentSearch = null;
                _localPage = 1;
            }
        }

        // Everything below runs once, on the first parameter set.
        if (_initialised)
            return;

        _tile = Tiles?.Picked ?? Tiles?.Initial ?? string.Empty;
        _sort = InitialSort;
        // The then-sort is dropped when it names the same key as the primary sort.
        _then = InitialThen is { } then && then.Key != InitialSort?.Key ? then : null;
        _group = InitialGroup;
        _initialised = true;
        PutHidden(null);

        // A saved state is looked up only when StateKey is non-empty.
        var saved = StateKey is { Length: > 0 } ? ViewStates.Get(StateKey) : null;
        if (saved != null)
        {
            _restoredSitting = true;
            // Known drops any saved sort that names a field the grid no longer has.
            _sort = Known(saved.Sort);
            _then = Known(saved.Then) is { } savedThen && savedThen.Key != _sort?.Key ? savedThen : null;
            // A saved group naming an unknown field becomes empty, as do unknown pick keys and
            // range keys below.
            _group = Fields.Any(f => f.Key == saved.Group) ? saved.Group : string.Empty;
            _group2 = Fields.Any(f => f.Key == saved.Group2) ? saved.Group2 : string.Empty;
            PutHidden(saved.Hidden);
            // A missing saved view id falls back to "_default".
            _viewId = saved.ViewId ?? "_default";
            _query = _typed = saved.Query;
            foreach (var (key, values) in saved.Picks)
            {
                if (Fields.Any(f => f.Key == key))
                    _picks[key] = values.ToList();
            }
            foreach (var key in saved.LeftOut ?? [])
            {
                if (CanLeaveOut(key))
                    _leftOut.Add(key);
            }
            foreach (var (key, range) in saved.Ranges)
            {
                if (Fields.Any(f => f.Key == key))
                    _ranges[key] = range;
            }
            // A saved page below 1, such as 0, becomes 1.
            _localPage = Math.Max(1, saved.Page);
            // These flags note whether the restored state holds server-side filters, a group or a
            // query.
            _restoredServerPicks = ActiveFilterKeys.Any(k => FieldFor(k).ServerFilter);
            _restoredGroup = !string.IsNullOrEmpty(_group);
            _restoredQuery = _query.Length > 0;
        }
        else if (ViewsOffered && ViewLibrary.IsLoaded && PrimaryView is { } primary)
        {
            _viewId = primary.Id;
            PutShape(primary.Shape);
            _restoredServerPicks = ActiveFilterKeys.Any(k => FieldFor(k).ServerFilter);
            _restoredGroup = !string.IsNullOrEmpty(_group);
            _restoredQuery = _query.Length > 0;
            // Only under server sort, and only if the view's shape changed the sort from
            // InitialSort.
            _restoredSort = ServerSort && !Equals(_sort, InitialSort);
        }

        // A search handed in by the page wins over one kept with the view.
        if (SearchText is { } initialSearch)
        {
            _query = _typed = initialSearch;
            // The page's search replaces the restored one, so it is not flagged as restored.
            _restoredQuery = false;
        }
    }

    /// <summary>
    /// Example: a sort on a field the grid does not have returns null.
    /// </summary>
    private GridSort Known(GridSort sort) =>
        sort != null && Fields.Any(f => f.Key == sort.Key) ? sort : null;

    private void KeepTheView()
    {
        if (StateKey is not { Length: > 0 })
            return;
        // Picks and ranges are written as copies, so later edits to _picks do not change the
        // stored state. The page is stored only under local paging, otherwise as 1. Left-out keys
        // are kept only if they still have picks.
        ViewStates.Set(StateKey, new GridViewState(
            _sort,
            _then,
            _group,
            _query,
            _picks.ToDictionary(p => p.Key, p => p.Value.ToList()),
            _ranges.ToDictionary(r => r.Key, r => r.Value),
            LocalPaging ? _localPage : 1,
            _leftOut.Where(k => Picked(k).Count > 0).ToList(),
            EffectiveGroup2,
            StoredHidden(),
            _viewId));
    }

    [Parameter] public EventCallback<GridFilterSet> OnFiltersChange { get; set; }

    /// <summary>
    /// The snapshot has the trimmed query, only non-empty picks, active ranges, and the tile only
    /// when the grid owns it, that is when Tiles.Picked is null.
    /// </summary>
    public GridFilterSet Filters => new(
        _query.Trim(),
        _picks.Where(p => p.Value.Count > 0).ToDictionary(p => p.Key, p => (IReadOnlyList<string>)p.Value.ToList()),
        _leftOut.Where(k => Picked(k).Count > 0).ToList(),
        ActiveRangeKeys.ToDictionary(k => k, k => _ranges[k]),
        Tiles?.Picked == null ? _tile : string.Empty);
}
