using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Raldalio.Core;
using EvtaRel.UI.Forms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

/// <summary>
/// A grid for a list of records. It sorts by clicking a column and filters from a sheet. Its
/// columns can be shown, hidden, moved and sized, and saved as views.
/// </summary>
public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
{
    private string Tracks()
    {
        MemoTracks();
        return _trackMemo.Item5;
    }

    private int TrackFloor()
    {
        MemoTracks();
        return _trackMemo.Item6;
    }

    // -- The tracks --

    /// <summary>The grid's column tracks: each drawn column's own width, or an equal share of the rest.</summary>
    private string ComputeTracks()
    {
        List<string> parts = Drawn.Select(c => c.Width == null ? "minmax(0,1fr)" : GridRules.ScaledWidth(c.Width)).ToList();
        // The test looks for "fr" in the finished track text, so a scaled width that itself
        // contains "fr" stops the trailing track from being added.
        if (!parts.Any(w => w.Contains("fr", StringComparison.Ordinal)))
            // With no flexible track, a trailing one takes up what is left.
            parts.Add("minmax(0,1fr)");
        // The selection track is inserted at the front after the flexible check, so its fixed
        // width never counts as flexible.
        if (Selecting) parts.Insert(0, $"{26}px");
        if (HasRowActions) parts.Add($"{ActionTrack}px");
        return string.Join(" ", parts);
    }

    /// <summary>Whether no drawn column flexes, so the grid adds a trailing track of its own.</summary>
    private bool HasTail => !Drawn.Any(c => (c.Width ?? "minmax(0,1fr)").Contains("fr", StringComparison.Ordinal));

    /// <summary>Where a column comes to in the grid's track list, for placing it.</summary>
    private string? FitIndex(GridColumn<TRow> column)
    {
        for (int i = 0; i < Drawn.Count; i++)
            if (ReferenceEquals(Drawn[i], column)) return i.ToString(CultureInfo.InvariantCulture);
        return null;
    }

    /// <summary>Where a column sits when columns are being sized, so ties between them can be broken.</summary>
    private int RankOf(GridColumn<TRow> column)
    {
        if (column.Rank is int rank) return rank;
        int position = 0;
        // Drawable is read only for what it does as it is built, so that _declared holds the
        // columns before they are searched.
        _ = Drawable;
        // If the column is not found, position stays 0.
        for (int i = 0; i < _declared.Count; i++)
            if (ReferenceEquals(_declared[i], column)) position = i;
        return GridRules.DefaultRank(position, column.Sum, column.PanelFirst);
    }

    /// <summary>The narrowest the grid is asked to be: what its columns' fixed widths add up to, with gaps and padding.</summary>
    private int ComputeTrackFloor()
    {
        double width = 0;
        foreach (GridColumn<TRow> column in Drawn)
        {
            string? track = column.Width;
            if (string.IsNullOrEmpty(track)) continue;
            // A body-font track counts 15 pixels per unit, so "calc(var(--font-size-body) * 8)"
            // adds 120; this pattern is tried first because such a track can also hold "minmax".
            Match unit = Regex.Match(track, @"var\(--font-size-body\)\s*\*\s*([\d.]+)");
            if (unit.Success)
            {
                width += double.Parse(unit.Groups[1].Value, CultureInfo.InvariantCulture) * 15;
                continue;
            }
            // A track such as "minmax(120px,1fr)" counts only its pixel floor, here 120; the
            // flexible part adds nothing to the minimum.
            Match floor = Regex.Match(track, @"^minmax\(\s*([\d.]+)px");
            if (floor.Success)
            {
                width += double.Parse(floor.Groups[1].Value, CultureInfo.InvariantCulture);
                continue;
            }
            // Only a track made of nothing but a pixel width counts here; any other form, such as
            // a bare "fr", adds nothing to the floor.
            Match fixedPixels = Regex.Match(track.Trim(), @"^([\d.]+)px$");
            if (fixedPixels.Success)
                width += double.Parse(fixedPixels.Groups[1].Value, CultureInfo.InvariantCulture);
        }
        // The selection track is 26 wide, and 14 more is added for the gap that follows it.
        if (Selecting) width += 26 + 14;
        if (HasRowActions) width += 42;
        // Each gap between drawn columns adds 14 and the grid's padding adds 24; three columns of
        // 100px, 120px and one flexible come to 220 + 28 + 24 = 272.
        return (int)(width + 14.0 * Math.Max(0, Drawn.Count - 1) + 24);
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Restored state is reported back only after this render, when the grid is showing what it
        // restored.
        KeepTheView();
        await SayFiltersAsync();

        if (_restoredQuery)
        {
            _restoredQuery = false;
            if (OnSearchChanged.HasDelegate) await RaiseSearchAsync(_query);
        }
        if (_restoredServerPicks)
        {
            _restoredServerPicks = false;
            await RaiseServerFiltersAsync();
        }
        if (_restoredGroup)
        {
            _restoredGroup = false;
            // The grid restored its own group above, and this says so back to whoever holds it.
            if (OnGroupChanged.HasDelegate) await OnGroupChanged.InvokeAsync(_group);
        }
        if (_restoredSort)
        {
            _restoredSort = false;
            // Said back the same way, so the list that asked for the sort knows what the grid restored.
            if (ServerSort) await OnSortChanged.InvokeAsync(_sort);
        }

        // The filter sheet, watched while it is open.
        try
        {
            // This needs _gridModule, which is only set on the first render, so a sheet opened
            // earlier is watched on a later render.
            if (_sheet && !_sheetShown && _gridModule != null)
            {
                _sheetShown = true;
                // The relay is made once and used again each time the sheet opens; each opening
                // gets a fresh watch, and closing disposes that watch.
                _sheetSelf ??= DotNetObjectReference.Create(new GridPanelRelay(OnSheetDismissedAsync));
                _sheetWatch = await _gridModule.InvokeAsync<IJSObjectReference>("openSheet", _sheetElement, _sheetSelf);
            }
            else if (!_sheet && _sheetShown)
            {
                _sheetShown = false;
                // The field is cleared before the awaits, so a render that starts during them does
                // not dispose the same watch a second time.
                IJSObjectReference? watch = _sheetWatch;
                _sheetWatch = null;
                if (watch != null) { await watch.InvokeVoidAsync("dispose"); await watch.DisposeAsync(); }
            }
            if (_focusNaming && _naming != null)
            {
                _focusNaming = false;
                await _nameInput.FocusAsync();
            }
        }
        catch { }

        if (firstRender)
        {
            try
            {
                _relay = new GridWidthRelay(OnGridWidthAsync);
                _self = DotNetObjectReference.Create(_relay);
                _gridModule = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/grid.js");
                _watch = await _gridModule.InvokeAsync<IJSObjectReference>("observeGrid", _root, _self);
                _keysWatch = await _gridModule.InvokeAsync<IJSObjectReference>("watchMenuKeys", _root);
                _rowsWatch = await _gridModule.InvokeAsync<IJSObjectReference>("walkRows", _root);
                _headWatch = await _gridModule.InvokeAsync<IJSObjectReference>("syncHeader", _root);
                _fitSelf = DotNetObjectReference.Create(new GridColumnsRelay(OnColumnsDroppedAsync, OnColumnSizedAsync, OnColumnMovedAsync));
                _fitWatch = await _gridModule.InvokeAsync<IJSObjectReference>("fitColumns", _root, _fitSelf);
                _panelSelf = DotNetObjectReference.Create(new GridPanelRelay(OnPanelDismissedAsync));
                _panelWatch = await _gridModule.InvokeAsync<IJSObjectReference>("watchPanels", _root, _panelSelf);
                _barSelf = DotNetObjectReference.Create(new GridBarRelay(OnBarReadAsync));
                _barWatch = await _gridModule.InvokeAsync<IJSObjectReference>("observeBar", _root, _barSelf);
                _barMeasuredFor = BarSignature();
                // Where the page stood when it was left, put back at the first draw.
                if (!string.IsNullOrEmpty(StateKey))
                    _placeWatch = await _gridModule.InvokeAsync<IJSObjectReference>("keepPlace", _root, StateKey);
                if (OnMore.HasDelegate)
                {
                    _moreSelf = DotNetObjectReference.Create(new GridCallbackRelay(NearEndAsync));
                    _moreWatch = await _gridModule.InvokeAsync<IJSObjectReference>("watchMore", _root, _moreSelf);
                }
            }
            catch { }
            // This comes after the module setup, so a view opened at the start finds the interop
            // watches already in place.
            if (ViewsOffered) await OpenWithPrimaryAsync();
        }

        // This asks the page to check again whether the end of the list is in sight, so more rows
        // can load while the list is still too short to scroll.
        if (_moreWatch != null && HasMore && !MoreLoading)
        {
            try { await _moreWatch.InvokeVoidAsync("check"); } catch { }
        }
        if (!firstRender && _barWatch != null)
        {
            // The bar is measured again whenever what it holds has changed since the last measure.
            string now = BarSignature();
            if (now != _barMeasuredFor)
            {
                _barMeasuredFor = now;
                try { await _barWatch.InvokeVoidAsync("remeasure"); } catch { }
            }
        }
        // The dismiss helper is made once, on the first pass that reaches this point, and synced
        // with the popover's open state on every render.
        _moreDismiss ??= new EvtaRel.UI.Shell.PopoverDismiss(Js,
            () => InvokeAsync(async () =>
            {
                _moreOpen = false;
                StateHasChanged();
                if (_moreDismiss != null) await _moreDismiss.FocusBackAsync(_moreButton, _morePop);
            }));
        await _moreDismiss.SyncAsync(_moreOpen, _morePop, _moreButton);

        // The cell menu's own watch, put up as it comes to stand and taken down as it goes.
        try
        {
            if (_menu != null && _menuWatch == null && _gridModule != null)
            {
                _menuRelay ??= new GridCallbackRelay(OnMenuDismissedAsync);
                _menuSelf ??= DotNetObjectReference.Create(_menuRelay);
                _menuWatch = await _gridModule.InvokeAsync<IJSObjectReference>("watchMenu", _menuElement, _menuSelf);
            }
            else if (_menu == null && _menuWatch != null)
            {
                // The field is cleared before the awaits for the same reason as the sheet watch
                // above.
                IJSObjectReference watch = _menuWatch;
                _menuWatch = null;
                await watch.InvokeVoidAsync("dispose");
                await watch.DisposeAsync();
            }
        }
        catch { }

        // The reveal runs only once loading has finished.
        if (_reveal && Loading == null && _gridModule != null)
        {
            _reveal = false;
            try { await _gridModule.InvokeVoidAsync("revealOn", _root); } catch { }
        }
    }

    /// <summary>Takes the grid's measured width, and redraws only when that changes how it is laid out.</summary>
    private Task OnGridWidthAsync(int width)
    {
        // The same width reported again does nothing.
        if (width == _width) return Task.CompletedTask;
        (bool Stacked, bool Narrow) before = (Stacked, Narrow);
        _width = width;
        if (Stacked == before.Stacked && Narrow == before.Narrow) return Task.CompletedTask;
        StateHasChanged();
        return Task.CompletedTask;
    }

    public async ValueTask DisposeAsync()
    {
        if (Hub != null)
        {
            Hub.MenusChanged -= OnMenusChanged;
            if (_inHub) Hub.Unregister(this);
            UnregisterTiles();
        }
        try
        {
            if (_menuWatch != null) await _menuWatch.InvokeVoidAsync("dispose");
            if (_keysWatch != null) await _keysWatch.InvokeVoidAsync("dispose");
            if (_rowsWatch != null) await _rowsWatch.InvokeVoidAsync("dispose");
            if (_placeWatch != null) await _placeWatch.InvokeVoidAsync("dispose");
            if (_moreWatch != null) await _moreWatch.InvokeVoidAsync("dispose");
            if (_headWatch != null) await _headWatch.InvokeVoidAsync("dispose");
            if (_fitWatch != null) await _fitWatch.InvokeVoidAsync("dispose");
            // The relay object is disposed right after its watch; the other relays are disposed
            // below, outside the try, so a failed interop call still releases them.
            _fitSelf?.Dispose();
            if (_panelWatch != null) await _panelWatch.InvokeVoidAsync("dispose");
            if (_sheetWatch != null) await _sheetWatch.InvokeVoidAsync("dispose");
            if (_barWatch != null) await _barWatch.InvokeVoidAsync("dispose");
            if (_watch != null) await _watch.InvokeVoidAsync("dispose");
            // The module is disposed last, after every watch made from it.
            if (_gridModule != null) await _gridModule.DisposeAsync();
        }
        catch { }
        _self?.Dispose();
        _moreSelf?.Dispose();
        _menuSelf?.Dispose();
        _panelSelf?.Dispose();
        _sheetSelf?.Dispose();
        _barSelf?.Dispose();
        if (_moreDismiss != null)
            await _moreDismiss.DisposeAsync();
        _searchDebounce?.Cancel();
        _searchDebounce?.Dispose();
        _copyReset?.Cancel();
        _copyReset?.Dispose();
    }

    #region Sorting
    private void HeaderClick(GridColumn<TRow> column, MouseEventArgs e)
    {
        Field field = FieldFor(column.Key);
        // Shift breaks a tie and touches nothing else.
        if (e.ShiftKey) { ToggleThen(field); return; }
        ToggleSort(field);
    }

    /// <summary>What a header click would do, said as words.</summary>
    private string HeaderTitle(GridColumn<TRow> column)
    {
        if (!column.Sortable) return string.Empty;
        Field field = FieldFor(column.Key);
        bool ascending = _sort?.Key == column.Key && !_sort.Descending;
        string words = $"Sort by {Noun(field)}, {Direction(field, ascending)}";

        // Only a client sort can break ties by a second column.
        return ServerSort ? words : words + " — shift-click to break ties by it";
    }

    private void ToggleSort(Field column)
    {
        if (!column.Sortable) return;
        // A second click on the column sorted ascending turns it descending; any other click sorts
        // ascending, including a click on the column already sorted descending.
        _sort = _sort?.Key == column.Key && !_sort.Descending
            ? new GridSort(column.Key, true)
            : new GridSort(column.Key, false);

        // A tie-breaker on the column now sorted first has nothing left to break, so it is dropped.
        if (_then?.Key == column.Key) _then = null;

        ResetPage();
        // The result is not awaited, so the click handler goes on while the caller reloads.
        if (ServerSort) _ = OnSortChanged.InvokeAsync(_sort);
        if (OnSortNoted.HasDelegate) _ = OnSortNoted.InvokeAsync(_sort);
    }

    private void ToggleThen(Field column)
    {
        if (!column.Sortable || ServerSort) return;
        // The first sort column can't be its own tie-breaker.
        if (_sort?.Key == column.Key) return; // the first again; the first leads

        // The tie-breaker cycles the same way as the first sort: ascending, then descending, then
        // ascending again.
        _then = _then?.Key == column.Key && !_then.Descending
            ? new GridSort(column.Key, true)
            : new GridSort(column.Key, false);
        ResetPage();
    }

    private void ClearThen() { _then = null; ResetPage(); }
    #endregion // Sorting

    #region Tabs
    private void TogglePanel(string which) => _panel = _panel == which ? string.Empty : which;

    /// <summary>Whether the sheet has anything to offer: something to filter, group, sort or arrange.</summary>
    private bool SheetOffered => FilterFields.Count > 0 || GroupFields.Count > 0 || SortFields.Count > 0 || Drawable.Count > 1;

    /// <summary>The sheet's tabs, each with how many of its settings are in effect.</summary>
    private List<(string Key, string Name, int Filters)> SheetTabs()
    {
        List<(string, string, int)> tabs = [];
        if (FilterFields.Count > 0) tabs.Add(("filter", "Filter", AppliedFilterCount));
        if (GroupFields.Count > 0 || SortFields.Count > 0) tabs.Add(("arrange", "Group & sort", string.IsNullOrEmpty(_group) ? 0 : 1));
        if (Drawable.Count > 1) tabs.Add(("columns", "Columns", _hidden.Count + _dropped.Count));
        // A sheet always has at least one tab, even when there is nothing to show in it.
        if (tabs.Count == 0) tabs.Add(("filter", "Filter", 0)); // the sheet was opened anyway: it says there is nothing to work with
        return tabs;
    }
    #endregion // Tabs

    #region Counts
    /// <summary>The grid's own noun for its rows, lowercased except for words that hold capitals or digits past their first letter.</summary>
    private string ListWord =>
        string.Join(' ', (Title ?? CountNoun?.Many ?? "rows").Split(' ')
            .Select(w => !w.Skip(1).Any(c => char.IsUpper(c) || char.IsDigit(c)) ? w.ToLowerInvariant() : w));

    /// <summary>The number of rows to report: the page total when nothing is narrowed locally, otherwise what is shown.</summary>
    private int ShowCount => PageTotal is int total && Shown.Count == Rows.Count ? total : Shown.Count;
    #endregion // Counts

    #region The filter sheet
    private void OpenSheet()
    {
        _sheet = true; _panel = string.Empty; _naming = null; _menu = null;
    }

    private void CloseSheet() { _sheet = false; _naming = null; _filterFind = string.Empty; }

    /// <summary>Closes the sheet when something else dismisses it — Escape or an outside click.</summary>
    private async Task OnSheetDismissedAsync(string _)
    {
        if (!_sheet) return;
        CloseSheet();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Empties one column, whether it's stacked picks or a kept span.</summary>
    private Task ClearOneAsync(string key)
    {
        if (FieldFor(key).Kind == GridFilterKind.Range) { ClearRange(key); return Task.CompletedTask; }
        return ClearPick(key);
    }

    #region Filters
    static string Capital(string words) => words.Length == 0 ? words : char.ToUpperInvariant(words[0]) + words[1..];
    #endregion // Filters
    #endregion // The filter sheet

    #region Column arrangement
    /// <summary>Takes the columns the grid had to drop for want of room, and redraws when that set changes.</summary>
    private Task OnColumnsDroppedAsync(int[] indices)
    {
        // An index out of range of the drawn columns is ignored. Indices are turned into keys
        // here, since they stop being valid once columns are redrawn.
        HashSet<string> dropped = indices
            .Where(i => i >= 0 && i < Drawn.Count)
            .Select(i => Drawn[i].Key)
            .ToHashSet(StringComparer.Ordinal);
        // An unchanged set returns early, so a repeated report from the page causes no redraw.
        if (_dropped.SetEquals(dropped)) return Task.CompletedTask;
        _dropped.Clear();
        _dropped.UnionWith(dropped);
        StateHasChanged();
        return Task.CompletedTask;
    }

    private Task OnColumnSizedAsync(string key, int width)
    {
        // A width of zero or less removes the width set by dragging, and the column goes back to
        // its declared track.
        if (width > 0) _widths[key] = width; else _widths.Remove(key);
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>Clears every width a drag set.</summary>
    private void FitEveryColumn() => _widths.Clear();

    /// <summary>Does a change to the Columns list, then puts the focus back on the list.</summary>
    private async Task AndKeepPlaceAsync(Action act)
    {
        act();
        StateHasChanged();
        // Yielding lets the render finish before focus moves, so the list is focused in its new
        // state.
        await Task.Yield();
        await _columnsList.FocusAsync();
    }

    /// <summary>Keeps a column order, or none when it is the declared order.</summary>
    private void SetOrder(IReadOnlyList<string> keys)
    {
        // Reading Drawable first makes sure _declared is filled before it is compared against.
        _ = Drawable;
        // When the order matches the declared order, nothing is stored, so a saved view holds no
        // order that would only repeat the default.
        _order = keys.SequenceEqual(_declared.Select(c => c.Key)) ? Array.Empty<string>() : keys;
        // The cached column lists are cleared so that the next read rebuilds them in the new
        // order, and the version bump marks the arrangement as changed.
        _drawable = _drawn = null;
        _hiddenVersion++;
    }

    /// <summary>Moves a column where a drag in the grid put it.</summary>
    private Task OnColumnMovedAsync(string key, string? before)
    {
        MoveColumn(key, before);
        StateHasChanged();
        return Task.CompletedTask;
    }

    private void MoveColumn(string key, string? before)
    {
        List<string> keys = Drawable.Select(c => c.Key).ToList();
        // The first column never moves and nothing can be placed before it, so a move aimed at
        // index 0 lands at 1 instead.
        if (keys.Count < 2 || keys[0] == key || !keys.Remove(key)) return;
        // A null "before" moves the column to the end. A "before" key that isn't found gives -1,
        // which also comes out at index 1.
        int at = before == null ? keys.Count : keys.IndexOf(before);
        keys.Insert(at < 1 ? 1 : at, key);
        SetOrder(keys);
    }

    private void MoveColumnBy(string key, int step)
    {
        List<string> keys = Drawable.Select(c => c.Key).ToList();
        int at = keys.IndexOf(key), to = at + step;
        // Both ends have to stay at index 1 or above, because index 0 holds the column that is
        // always first.
        if (at < 1 || to < 1 || to >= keys.Count) return;
        keys.RemoveAt(at);
        keys.Insert(to, key);
        SetOrder(keys);
    }

    /// <summary>Puts the columns back the way the current view has them.</summary>
    private void ResetColumns() => PutHidden(CurrentView.Shape.Hidden);

    /// <summary>Whether what's shown differs from what the current view is set on.</summary>
    private bool ColumnsChanged => !StoredHidden().Order(StringComparer.Ordinal).SequenceEqual(CurrentView.Shape.Hidden.Order(StringComparer.Ordinal));

    /// <summary>Shows or hides a column.</summary>
    private void ToggleColumn(string key)
    {
        // The checks run in order. A dropped column is brought back. The first column can never be
        // hidden. A column added on purpose goes back to hidden. A hidden one is shown. Anything
        // else is hidden.
        if (_dropped.Remove(key)) _added.Add(key);
        else if (Drawable.Count > 0 && Drawable[0].Key == key) _added.Remove(key);
        else if (_added.Remove(key)) _hidden.Add(key);
        else if (_hidden.Remove(key)) _added.Add(key);
        else _hidden.Add(key);

        _hiddenVersion++;
    }

    /// <summary>Shows every column that can be shown.</summary>
    private void ShowEveryColumn()
    {
        _hidden.Clear();
        _added.UnionWith(Drawable.Select(c => c.Key));
        _dropped.Clear();
        _hiddenVersion++;
    }

    /// <summary>Opens the sheet on its Columns tab.</summary>
    private void OpenColumnsTab() { _sheetTab = "columns"; OpenSheet(); }

    /// <summary>Lays out the columns the way a stored arrangement has them: order, hidden and added columns, and widths.</summary>
    private void PutHidden(IEnumerable<string> stored)
    {
        // The order is set and the caches cleared before Drawable is read, so the hidden, added
        // and width sets below are built on the stored order.
        _order = GridHidden.Order(stored);
        _drawable = _drawn = null;
        // Index 0 is skipped, so a stored arrangement can never hide the first column.
        _hidden.Clear(); _hidden.UnionWith(GridHidden.Put(Drawable.Skip(1), stored));
        _added.Clear(); _added.UnionWith(GridHidden.Added(Drawable, stored));
        _widths.Clear();
        foreach ((string key, int width) in GridHidden.Widths(Drawable, stored)) _widths[key] = width;
        _hiddenVersion++;
    }

    /// <summary>The column arrangement as it would be stored.</summary>
    private List<string> StoredHidden() => GridHidden.Stored(Drawable, _hidden, _added, _widths, _order);
    #endregion // Column arrangement

    #region Saved views
    /// <summary>Whether this grid offers views at all.</summary>
    private bool ViewsOffered => SavedViews && SheetOffered;

    /// <summary>The key this grid's views are filed under.</summary>
    private string ViewsStoreKey => ViewsKey ?? StateKey ?? Title ?? "grid";

    /// <summary>The grid's shelf of saved views.</summary>
    private GridShelf Shelf => SavedViews ? ViewLibrary.Shelf(ViewsStoreKey) : new GridShelf();

    /// <summary>The arrangement the grid starts in: its initial sort, tie-breaker and group.</summary>
    private GridViewShape DefaultShape => GridViewShape.Default(InitialSort, InitialThen != null && InitialThen.Key != InitialSort?.Key ? InitialThen : null, InitialGroup);

    /// <summary>Every view this grid offers: the default one first, then the caller's, then the saved ones.</summary>
    private List<ViewEntry> AllViews
    {
        get
        {
            GridViewShape declared = DefaultShape;
            List<ViewEntry> views = [new("_default", "Default", true, declared)];
            foreach (GridView w in Views ?? Array.Empty<GridView>())
                if (w.Id != "_default")
                    views.Add(new(w.Id, w.Name, true, declared.Over(w)));
            if (SavedViews)
                foreach (GridSavedView saved in Shelf.Views)
                    views.Add(new(saved.Id, saved.Name, false, saved.ToShape()));
            return views;
        }
    }

    /// <summary>The view the grid is reading in, or the first one if that is no longer offered.</summary>
    private ViewEntry CurrentView { get { List<ViewEntry> all = AllViews; return all.FirstOrDefault(v => v.Id == _viewId) ?? all[0]; } }

    /// <summary>The view the shelf opens this grid in, when it has one other than the default and this grid offers it.</summary>
    private ViewEntry? PrimaryView { get { string? id = Shelf.Primary; return id == null || id == "_default" ? null : AllViews.FirstOrDefault(v => v.Id == id); } }
    #endregion // Saved views
}
