using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
{
    /// <summary>Applies one set of filters at a time. Two at once, the second wins.</summary>
    public async Task ApplyFiltersAsync(GridFilterSet set)
    {
        // Taken before the filters are cleared, so a set that drops every server-side pick still
        // tells the server; checking only afterwards would leave its last filter in place.
        bool hadServerPicks = ActiveFilterKeys.Any(k => FieldFor(k).ServerFilter);

        _picks.Clear();
        _leftOut.Clear();
        _ranges.Clear();
        _pickerQuery.Clear();

        foreach (var (key, values) in set.Picks)
        {
            // A pick is kept only for a known column with a list-like kind; range columns take
            // bounds instead, and empty value lists are dropped. Duplicates collapse, so ["a","a"]
            // is kept as ["a"].
            if (values.Count > 0 && Fields.Any(f => f.Key == key && f.Kind is not (null or GridFilterKind.Range)))
                _picks[key] = values.Distinct(StringComparer.Ordinal).ToList();
        }
        // Runs after the picks, so a column can only be left out once it has a kept pick and
        // allows leaving out.
        foreach (var key in set.LeftOut)
            if (_picks.ContainsKey(key) && CanLeaveOut(key)) _leftOut.Add(key);
        foreach (var (key, bounds) in set.Ranges)
            if (Fields.Any(f => f.Key == key && f.Kind is GridFilterKind.Range)) _ranges[key] = bounds;

        string typed = set.Query.Trim();
        bool searched = typed != _query;
        _query = _typed = typed;
        // A caller that fixes the picked tile keeps the tile from changing here; otherwise the
        // set's tile is taken.
        string tile = Tiles is { Picked: null } ? set.Tile : _tile;
        bool tileChanged = tile != _tile;
        _tile = tile;
        // The page goes back to 1 before redrawing, since the old page may no longer exist under
        // the new filters.
        ResetPage();
        StateHasChanged();

        // Each event is raised only when its own part changed, so re-applying the same set sends
        // no search and no tile change.
        if (searched && ServerSearch && OnSearchChanged.HasDelegate)
            await RaiseSearchAsync(_query);
        if (hadServerPicks || ActiveFilterKeys.Any(k => FieldFor(k).ServerFilter))
            await RaiseServerFiltersAsync();
        if (tileChanged && OnTileChange.HasDelegate)
            await OnTileChange.InvokeAsync(_tile);
    }

    /// <summary>What is narrowing the rows, in words. The grid's own filters.</summary>
    /// <remarks>The rule is <see cref="GridRules.PickedWords"/>.</remarks>
    public IReadOnlyList<string> Describe(GridFilterSet set)
    {
        var words = new List<string>();
        foreach (var (key, values) in set.Picks)
        {
            if (values.Count == 0) continue;
            var field = Fields.FirstOrDefault(f => f.Key == key);
            if (field is null) continue;
            words.Add($"{field.Label}: {GridRules.PickedWords(values, set.LeftOut.Contains(key) && CanLeaveOut(key))}");
        }
        foreach (var (key, bounds) in set.Ranges)
        {
            if (string.IsNullOrWhiteSpace(bounds.From) && string.IsNullOrWhiteSpace(bounds.To)) continue;
            var field = Fields.FirstOrDefault(f => f.Key == key);
            if (field is null) continue;
            words.Add($"{field.Label}: {GridRules.RangeSentence(field.RangeKind, bounds.From, bounds.To)}");
        }
        if (set.Tile.Length > 0 && Tiles is { } tiles)
        {
            string label = tiles.Label ?? Fields.FirstOrDefault(f => f.Key == tiles.Column)?.Label ?? tiles.Column;
            words.Add($"{label}: {tiles.Labels?.GetValueOrDefault(set.Tile) ?? set.Tile}");
        }
        if (set.Query.Trim().Length > 0) words.Add($"Search: {set.Query.Trim()}");
        return words;
    }

    /// <summary>How many rows a set of filters leaves, against the page on screen.</summary>
    public int CountFor(GridFilterSet set)
    {
        IEnumerable<TRow> kept = Rows;
        foreach (var (key, values) in set.Picks)
        {
            if (values.Count == 0) continue;
            if (Fields.FirstOrDefault(f => f.Key == key) is not { } field)
                continue;
            // Server-side and range columns are skipped, so the count covers only the rows held
            // here and can be higher than what the server would return.
            if (field.Kind is null or GridFilterKind.Range || field.ServerFilter) continue;
            var allowed = values.ToHashSet(StringComparer.Ordinal);
            // Rows are kept when their value is among the picks, or dropped when the column is
            // left out; a leave-out mark on a column that cannot be left out is ignored, as it is
            // in ApplyFiltersAsync.
            bool keep = !set.LeftOut.Contains(key) || !CanLeaveOut(key);
            kept = kept.Where(r => allowed.Contains(field.Value(r)) == keep);
        }
        foreach (var (key, bounds) in set.Ranges)
        {
            if (Fields.FirstOrDefault(f => f.Key == key) is not { Kind: GridFilterKind.Range } field) continue;
            var from = GridRules.RangeBound(field.RangeKind, bounds.From);
            var to = GridRules.RangeBound(field.RangeKind, bounds.To);
            kept = kept.Where(r => GridRules.InRange(field.RangeKind, RangeValueOf(field, r), from, to));
        }
        // A server-side search is not counted here, for the same reason.
        if (!ServerSearch && set.Query.Trim() is { Length: > 0 } needle)
            kept = kept.Where(r => Matches(r, needle));
        if (set.Tile.Length > 0 && TileValue is { } tileValue)
            kept = kept.Where(r => string.Equals(tileValue(r), set.Tile, StringComparison.Ordinal));
        return kept.Count();
    }

    // ----- Filters -----

    /// <summary>Tells the page the filters changed, rather than going for them.</summary>
    private async Task SayFiltersAsync()
    {
        if (!OnFiltersChange.HasDelegate) return;
        GridFilterSet set = Filters;
        string signature = set.Signature;
        // The signature stops the same filters being reported twice in a row, such as after a
        // redraw that changed nothing.
        if (signature == _filtersSaid) return;
        _filtersSaid = signature;
        await OnFiltersChange.InvokeAsync(set);
    }

    private bool IsLeftOut(string key) => _leftOut.Contains(key);

    /// <summary>Whether a column can be left out, as well as found by: a date, a fixed list or a band, filtered here.</summary>
    private bool CanLeaveOut(string key)
    {
        var field = Fields.FirstOrDefault(f => f.Key == key);
        return field is { Kind: GridFilterKind.List or GridFilterKind.Date or GridFilterKind.Band, ServerFilter: false };
    }

    private void SetLeftOut(string key, bool leftOut)
    {
        // Setting the current state again does nothing, so the page is not reset without a change.
        if (leftOut == IsLeftOut(key)) return;
        if (leftOut) _leftOut.Add(key);
        else _leftOut.Remove(key);
        ResetPage();
    }

    // ----- Paging -----

    /// <summary>How many rows a page is.</summary>
    /// <remarks>The rule: <see cref="GridRules.PageSizeFor"/>.</remarks>
    private int EffectivePageSize => GridRules.PageSizeFor(PageSize, OnPage.HasDelegate || OnMore.HasDelegate || Card is not null, Selecting);

    /// <summary>Whether the grid pages the rows itself, rather than <see cref="OnPage"/>.</summary>
    private bool LocalPaging => EffectivePageSize > 0 && !OnPage.HasDelegate;

    private int CurrentPage => LocalPaging ? _localPage : (CurrentPageValue ?? 1);

    /// <summary>How many rows, or lines, there are to page through.</summary>
    private int LocalRowTotal => string.IsNullOrEmpty(_group)
        ? (LinesOn ? Lines.Count : Shown.Count)
        : GridRules.OpenRowCount(AllBuckets, _collapsed);

    /// <summary>The total as the controls see it, the grid's own once it is paging while it holds the rows.</summary>
    private int? EffectivePageTotal => LocalPaging ? LocalRowTotal : PageTotal;
    /// <summary>
    /// Rounds up, so 101 rows at 25 a page gives 5 pages; no total or no page size gives 0.
    /// </summary>
    private int PageCount => EffectivePageTotal is > 0 && EffectivePageSize > 0
        ? (int)System.Math.Ceiling(EffectivePageTotal.Value / (double)EffectivePageSize) : 0;
    private int FirstOnPage => (CurrentPage - 1) * EffectivePageSize + 1;
    /// <summary>
    /// Capped by the total, so page 5 of 101 rows at 25 a page runs from 101 to 101, not 101 to
    /// 125.
    /// </summary>
    private int LastOnPage => System.Math.Min(CurrentPage * EffectivePageSize, EffectivePageTotal ?? 0);

    private void GoToPage(int page)
    {
        if (LocalPaging)
        {
            // Only the lower bound is held here; the upper one is applied when the page is drawn.
            _localPage = System.Math.Max(1, page);
            return;
        }
        OnPage.InvokeAsync(page);
    }

    private void ResetPage() => _localPage = 1;

    /// <summary>Many rows on screen, with nothing loading and nothing failed.</summary>
    private bool LongList => Loading is null && Failure is null
        && (LocalPaging ? System.Math.Min(EffectivePageSize, LocalRowTotal) : LocalRowTotal) > LongListRows;

    private List<TRow> Windowed
    {
        get
        {
            var all = Shown;
            if (!LocalPaging) return all;
            // Reads Shown once and clamps the stored page to its length, so a page left past the
            // end after rows shrink snaps back, and later reads of CurrentPage see the clamped
            // value.
            _localPage = GridRules.ClampPage(_localPage, all.Count, EffectivePageSize);
            return all.Skip((_localPage - 1) * EffectivePageSize).Take(EffectivePageSize).ToList();
        }
    }

    /// <summary>Folds join the rows while there is no group, nothing is being selected and the page is not paging them.</summary>
    private bool FoldsOn => Folds is not null && string.IsNullOrEmpty(_group)
        && !OnPage.HasDelegate && !Selecting;

    /// <summary>
    /// Rows are drawn as lines when something wants a line of their own &#8212; a fold, or a band sorted here &#8212;
    /// except under a group.
    /// </summary>
    private bool LinesOn => string.IsNullOrEmpty(_group)
        && (FoldsOn || (EffectiveBands is not null && !ServerSort));

    /// <summary>The rows as the grid draws them, as lines.</summary>
    private List<GridLine<TRow>> Lines
    {
        get
        {
            var rows = Shown;
            // Lines are rebuilt only when Shown hands back a different list or a fold was toggled;
            // toggles bump _foldsVersion because they change the lines without changing the rows.
            if (_lines is null || !ReferenceEquals(_linesOf.Rows, rows) || _linesOf.Version != _foldsVersion)
            {
                var folds = FoldsOn ? Folds : null;
                var bands = ServerSort ? null : EffectiveBands;
                _lines = GridRules.Lines(rows, folds?.Of, folds?.Line, _foldsOpen, _foldsAll, folds?.Shown ?? 0,
                                         bands?.Rank, bands?.Label, SortFirst, bands?.Headed);
                _linesOf = (rows, _foldsVersion);
                // _lineRows is rebuilt with the lines, holding each row that stands on a fold
                // line, so it never keeps rows from an older list.
                _lineRows.Clear();
                foreach (var line in _lines)
                    if (line is { Kind: GridLineKind.Fold, Row: { } folded }) _lineRows.Add(folded);
            }
            return _lines;
        }
    }

    private List<GridLine<TRow>> WindowedLines
    {
        get
        {
            var all = Lines;
            if (!LocalPaging) return all;
            // Same clamp as Windowed, but against the line count, since folds and band headers add
            // lines that rows alone would not count.
            _localPage = GridRules.ClampPage(_localPage, all.Count, EffectivePageSize);
            return all.Skip((_localPage - 1) * EffectivePageSize).Take(EffectivePageSize).ToList();
        }
    }

    private void ToggleFold(string fold)
    {
        // Closing a fold also drops its show-all mark, so opening it again starts short.
        if (!_foldsOpen.Remove(fold)) _foldsOpen.Add(fold);
        else _foldsAll.Remove(fold);
        _foldsVersion++;
    }

    private void ToggleFoldAll(string fold)
    {
        if (!_foldsAll.Remove(fold)) _foldsAll.Add(fold);
        _foldsVersion++;
    }

    private Task OpenNext(GridLine<TRow> line) =>
        line.Members is [var next, ..] ? OnRowClick.InvokeAsync(next) : Task.CompletedTask;

    // ----- Naming, ordering and hiding the columns -----

    /// <summary>The fields, as the grid knows them &#8212; each declared column, and its sub-field where it has one.</summary>
    private List<Field> Fields
    {
        get
        {
            // Cached against the Columns list by reference; a new list rebuilds it, while a change
            // made inside the same list is not seen.
            if (_fields is not null && ReferenceEquals(_fieldsOf, Columns)) return _fields;
            var fields = new List<Field>();
            foreach (var column in Columns)
            {
                fields.Add(new Field(column.Key, column.Label, column.Value, column.SortValue,
                    column.Mono, column.SortLabels, column.Noun, column.AllLabel, column.Sortable,
                    column.FilterKind ?? (column.Filter ? GridFilterKind.List : null), column.Groupable, true,
                    RangeKind: column.RangeKind, RangeValue: column.RangeValue,
                    PanelFirst: column.PanelFirst, ServerFilter: column.ServerFilter,
                    Section: column.FilterSection));
                // A sub-field is added only when the column has both its description and its value
                // function; it never carries a sort value and is marked as not declared.
                if (column.SubField is { } sub && column.Sub is { } line)
                    fields.Add(new Field(sub.Key, sub.Label, r => line(r) ?? string.Empty, null, false,
                        null, sub.Noun, sub.AllLabel, sub.Sortable, sub.Filter ? GridFilterKind.List : null,
                        sub.Groupable, false, GridRangeKind.Date, null, false, false));
            }
            _fieldsOf = Columns;
            return _fields = fields;
        }
    }

    /// <summary>What the drawn columns are, which is what hiding and grouping change.</summary>
    private int ShapeVersion => System.HashCode.Combine(_hiddenVersion, _group, _group2);

    /// <summary>
    /// The columns that may be drawn: the declared ones, less any marked <see cref="GridColumn{T}.FilterOnly"/>,
    /// in the chosen order.
    /// </summary>
    private IReadOnlyList<GridColumn<TRow>> Drawable
    {
        get
        {
            if (_drawable is not null && ReferenceEquals(_drawableOf, Columns)) return _drawable;

            _drawableOf = Columns;
            _declared = Columns.Any(c => c.FilterOnly) ? Columns.Where(c => !c.FilterOnly).ToList() : Columns;
            _drawable = GridHidden.Arranged(_declared, _order);
            return _drawable;
        }
    }

    /// <summary>The columns as they are laid out &#8212; the first always, the rest unless hidden or grouped by.</summary>
    private IReadOnlyList<GridColumn<TRow>> Drawn
    {
        get
        {
            // Rebuilt when the columns list or ShapeVersion changes, so hiding and grouping are
            // seen without a new Columns list.
            if (_drawn is not null && ReferenceEquals(_drawnOf, Columns) && _drawnHidden == ShapeVersion) return _drawn;

            _drawnOf = Columns;
            _drawnHidden = ShapeVersion;
            _drawn = _hidden.Count == 0 && _group.Length == 0
                ? Drawable
                : Drawable.Where((c, i) => i == 0
                                          || (!_hidden.Contains(c.Key)
                                              && c.Key != _group
                                              && c.Key != _group2)).ToList();
            return _drawn;
        }
    }

    /// <summary>The fields you may filter by, shaped by the toolbar.</summary>
    /// <remarks><see cref="GridToolbarRules.OfferedInFilter"/> is the rule.</remarks>
    private List<Field> FilterFields => GridRules.PanelOrder(
        Fields.Where(f => f.Kind is not null
                          && GridToolbarRules.OfferedInFilter(f.Key, Tiles?.Column, ScopeKeys, Toolbar)),
        f => f.PanelFirst);

    /// <summary>Whether the full toolbar is asked for.</summary>
    private bool IsFull => Toolbar == GridToolbar.Full;

    /// <summary>The keys laid down as scopes, or none.</summary>
    private System.Collections.Generic.IReadOnlyCollection<string> ScopeKeys =>
        Scopes is null ? System.Array.Empty<string>() : [.. Scopes];

    // ----- The More panel -----

    private void ToggleMore()
    {
        _moreOpen = !_moreOpen;
        _moreFind = string.Empty;
    }

    /// <summary>Whether the toolbar may take a second line: not a full toolbar, and tiles or bar toggles to put there.</summary>
    private bool OffersTwoLines => !IsFull && (Tiles is not null || (BarToggles is { Count: > 0 }));

    /// <summary>The measured shares for the current shape, or none while the reading does not match it.</summary>
    private StripFit FitFor((int Tabs, int Scopes, bool Header) shape)
    {
        var reading = _stripReading;
        // A reading taken for a different number of tabs is out of date, so no shares are given
        // until a matching one comes in.
        if (reading?.Tabs is not { Length: var tabsWere } were || tabsWere != shape.Tabs) return null;
        return GridToolbarRules.FitStrip(were, reading.Gap, reading.More, shape.Header, reading.Tools, reading.Between,
            reading.Strip, (int)shape.Scopes);
    }

    private Task OnBarReadAsync(GridBarReading reading)
    {
        if (reading.Tabs is not null) _stripReading = reading;

        // The need is only taken while the bar is on one line.
        if (!reading.TwoLines && reading.Bar > 0) _barNeed = reading.Need;

        bool twoLines = OffersTwoLines && GridToolbarRules.TwoLines(_barNeed, reading.Bar);

        var fit = FitFor(_stripShape);

        // When nothing that changes the drawing moved, no redraw is asked for; otherwise each
        // measurement would trigger a render and then another measurement.
        if (twoLines == _twoLines
            && fit?.Spans == _stripDrawn?.Spans
            && (fit?.Seats ?? System.Array.Empty<int>()).SequenceEqual(_stripDrawn?.Seats ?? System.Array.Empty<int>()))
            return Task.CompletedTask;

        // The More panel is closed when the bar changes lines, since its place on screen moves.
        if (twoLines != _twoLines) _moreOpen = false;
        _twoLines = twoLines;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>Everything that decides how the bar is drawn, joined, so one change of any of it is one measurement.</summary>
    private string BarSignature() => string.Join(
        (char)31,
        _twoLines,
        Title,
        _stripDrawn?.Spans,
        _stripShape,
        _viewDrawn,
        AppliedFilterCount,
        _exported,
        _copied,
        _tilesDrawn,
        string.Join((char)30, BarToggles?.Select(t => $"{t.Label}\u001D{t.Count}") ?? Array.Empty<string>())
    );

    private static string TilesSignature(IEnumerable<GridTile> tiles) =>
        string.Join('\u001E', tiles.Select(t => $"{t.Label}\u001D{t.Count}"));
}
