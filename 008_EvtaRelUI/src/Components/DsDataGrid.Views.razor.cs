using System.Collections;
using System.Data;
using System.Linq.Expressions;
using System.Threading.Channels;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Components;
public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
    {
    private GridViewShape Snapshot()
    {
        // Only picks that still hold a value are stored, so a field whose picker was emptied
        // leaves no key behind and two shapes that show the same rows compare equal.
        Dictionary<string, IReadOnlyList<string>> picks = _picks
            .Where(p => p.Value.Count > 0)
            .ToDictionary(p => p.Key, p => (IReadOnlyList<string>)p.Value.ToList(), StringComparer.Ordinal);
        // A field can be left out only while it has picks; an exclusion with nothing picked is
        // dropped here so it cannot linger into the signature.
        var leftOut = _leftOut.Where(k => Picked(k).Count > 0).ToList();
        // Only ranges currently counted as active are kept, so a half-typed or cleared range does
        // not make the view read as edited.
        Dictionary<string, (string From, string To)> ranges = ActiveRangeKeys.ToDictionary(k => k, k => _ranges[k], StringComparer.Ordinal);
        string query = _query.Trim();
        string group = _group;
        // The effective second key, not the raw one, so a second key that grouping cannot apply to
        // is never saved into a view.
        string group2 = EffectiveGroup2;
        // A tie-break on the sort's own field breaks no tie, so the shape
        // leaves it out.
        GridSort sort = _sort;
        GridSort then = _then?.Key == _sort?.Key ? null : _then;

        // The signature of this shape is compared against the open view's to decide whether the
        // view reads as edited.
        return new GridViewShape(picks, leftOut, ranges, query, group, group2, sort, then, StoredHidden());
    }

    // Whether the panel's controls now describe something other than the
    // view that is open.
    private bool ViewEdited => Snapshot().Signature != CurrentView.Shape.Signature;

    // Shows the panel the shape as it would read on screen: what the
    // controls are actually holding.
    private void PutShape(GridViewShape shape)
    {
        // Everything is cleared first, so no pick, exclusion or range from the previous view
        // survives into the one being put on.
        _picks.Clear();
        _leftOut.Clear();
        _ranges.Clear();
        _pickerQuery.Clear();

        foreach ((var key, IReadOnlyList<string> values) in shape.Picks)
        {
            // Every stored key has to be readable by this grid, or a restored
            // shape would carry a filter that holds no rows but stays counted.
            if (values.Count > 0 && Fields.Any(f => f.Key == key && f.Kind is not (null or GridFilterKind.Range)))
                _picks[key] = values.Distinct(StringComparer.Ordinal).ToList();
        }

        foreach (string k in shape.LeftOut)
        {
            // Exclusions are restored only after the picks, because an exclusion on a field with
            // no picks is dropped.
            if (_picks.ContainsKey(k) && CanLeaveOut(k)) _leftOut.Add(k);
        }

        foreach ((var key, (string from, string to)) in shape.Ranges)
        {
            // A range is kept only where this grid still has that field as a range filter; other
            // keys are ignored.
            if (Fields.Any(f => f.Key == key && f.Kind == GridFilterKind.Range)) _ranges[key] = (from, to);
        }

        // The typed box and the applied query are set together, so the search box shows exactly
        // the query that is in force.
        _query = _typed = shape.Query.Trim();
        _sort = Known(shape.Sort);
        // The tie-break is dropped when it names the same field as the sort, matching what
        // Snapshot stores.
        _then = Known(shape.Then) is { } tie && tie.Key != _sort?.Key ? tie : null;
        _group = Fields.Any(f => f.Key == shape.Group) ? shape.Group! : "";
        // A second group key is restored only under a first one, since a second key groups nothing
        // alone.
        _group2 = _group.Length > 0 && Fields.Any(f => f.Key == shape.Group2) ? shape.Group2! : "";
        PutHidden(shape.Hidden);
        // Collapsed buckets belong to the old grouping, so they are cleared rather than carried
        // across.
        _collapsed.Clear();
        ResetPage();
    }

    // Puts a shape on and, where one is offered, takes it to the data.
    private async Task ApplyShapeAsync(GridViewShape shape)
    {
        // Taken before the shape is put on: if server filters were active before, the server must
        // hear even when the new shape has none, or it keeps filtering by the old picks.
        bool hadServerPicks = ActiveFilterKeys.Any(k => FieldFor(k).ServerFilter);
        string query = _query;
        string group = _group;
        GridSort sort = _sort;

        PutShape(shape);
        StateHasChanged();

        // The old values are compared after PutShape, so the host is told only about what actually
        // changed.
        if (_query != query && ServerSearch) await RaiseSearchAsync(_query);
        if (hadServerPicks || ActiveFilterKeys.Any(k => FieldFor(k).ServerFilter)) await RaiseServerFiltersAsync();

        if (_group != group)
        {
            if (OnGroupChanged.HasDelegate) await OnGroupChanged.InvokeAsync(_group);
        }

        if (!Equals(_sort, sort))
        {
            // The sort change is raised only when the server sorts; OnSortNoted is told either
            // way.
            if (ServerSort) await OnSortChanged.InvokeAsync(_sort);
            if (OnSortNoted.HasDelegate) await OnSortNoted.InvokeAsync(_sort);
        }
    }

    private void ToggleViewMenu()
    {
        TogglePanel("view");
        _naming = null;
    }

    private async Task PickViewAsync(ViewEntry view)
    {
        _panel = ""; _naming = null;
        _viewId = view.Id;
        await ApplyShapeAsync(view.Shape);
    }

    // Every change to the shelf is made on a copy, which is then kept.
    private GridShelf CopyShelf() => new() { Views = [.. Shelf.Views], Primary = Shelf.Primary };

    private async Task KeepShelfAsync(GridShelf shelf)
    {
        await ViewLibrary.EnsureLoadedAsync(Js);
        await ViewLibrary.KeepAsync(Js, ViewsStoreKey, shelf);
    }

    private Task SetPrimaryAsync(string id)
    {
        GridShelf shelf = CopyShelf();
        shelf.Primary = id;
        return KeepShelfAsync(shelf);
    }

    private async Task DeleteViewAsync(string id)
    {
        GridShelf shelf = CopyShelf();
        shelf.Views.RemoveAll(v => v.Id == id);
        // A deleted primary falls back to the original, so the shelf never names a view it no
        // longer holds.
        if (shelf.Primary == id) shelf.Primary = "_default";
        await KeepShelfAsync(shelf);

        // Deleting the open view puts the original on, so the panel never shows a view that is
        // gone.
        if (_viewId == id)
        {
            _viewId = "_default";
            await ApplyShapeAsync(DefaultShape);
        }
    }

    private void StartNaming()
    {
        _naming = "";
        _focusNaming = true;
    }

    private async Task SaveNamedAsync()
    {
        string? name = _naming?.Trim();
        // A blank or whitespace-only name saves nothing.
        if (string.IsNullOrEmpty(name)) return;

        // An identifier, never a position, so ids cannot collide once a view
        // can be deleted. The original ("_default") clashes with none.
        string id = "v" + DateTime.UtcNow.Ticks.ToString(System.Globalization.CultureInfo.InvariantCulture);
        GridShelf shelf = CopyShelf();
        shelf.Views.Add(GridSavedView.From(id, name, Snapshot()));
        await KeepShelfAsync(shelf);

        _viewId = id;
        _naming = null;
        _panel = "";
    }

    // Writes the current shape back over the view that is open, which is
    // the only way the rule the view stands for changes.
    private async Task SaveOverAsync()
    {
        GridShelf shelf = CopyShelf();
        int i = shelf.Views.FindIndex(v => v.Id == _viewId);
        // The original is not on the shelf, so saving over it does nothing.
        if (i < 0) return;

        shelf.Views[i] = GridSavedView.From(_viewId, shelf.Views[i].Name, Snapshot());
        await KeepShelfAsync(shelf);
    }

    private async Task SaveOverAndCloseAsync()
    {
        await SaveOverAsync();
        _panel = "";
    }

    private Task ResetViewAsync() => ApplyShapeAsync(CurrentView.Shape);

    private Task ResetViewAndCloseAsync()
    {
        _panel = "";
        return ResetViewAsync();
    }

    // Opens the chosen primary over a page that came up on the original.
    // Only while the original is open and untouched, so a person who has
    // already chosen a view, or changed the original, is not moved off it.
    private async Task OpenWithPrimaryAsync()
    {
        // Runs once: after the library has loaded, later calls return at once.
        if (!SavedViews || ViewLibrary.IsLoaded) return;

        await ViewLibrary.EnsureLoadedAsync(Js);

        // Comparing against the default's signature catches any edit made while the library was
        // loading.
        if (!_restoredSitting && _viewId == "_default" && Snapshot().Signature == DefaultShape.Signature
            && PrimaryView is { } primary)
        {
            _viewId = primary.Id;
            await ApplyShapeAsync(primary.Shape);
            return;
        }

        // Repaints even when no primary was applied, so views loaded from the library appear in
        // the menu.
        StateHasChanged();
    }

    private async Task ExportAsync()
    {
        // Refused while reading, so the export cannot catch a page half-loaded or start a second
        // export.
        if (_exporting || Updating || Loading is not null || !OffersExcel) return;

        _exporting = true;
        _exportNote = "";
        try
        {
            _exportNote = await SaveExcelAsync();
            // Success shows its note for 1600 ms before both are cleared; failures return early
            // and keep their note on screen.
            _exported = true;
        }
        catch (SaveCancelledException)
        {
            return;      // nothing happened, which is not an error
        }
        catch (InvalidOperationException ex) when (PageTotal is not null || ex is ExportRefused)
        {
            // Exporting reads the whole query one page at a time; an error
            // part way through must not strand the button disabled and
            // "Exporting…" displayed. ExportRefused has said what
            // to do about it, so that sentence is kept rather than replaced.
            _exportNote = ex.Message;
            // Returning skips the delay below, so the error note stays until the next export.
            return;
        }
        catch
        {
            _exportNote = "The rows could not be exported. Nothing was saved.";
            return;
        }
        finally { _exporting = false; }

        StateHasChanged();
        await Task.Delay(1600);
        _exported = false;
        _exportNote = "";
    }

    // The Excel button's tooltip: the whole query where every row can be
    // read, otherwise the rows on screen.
    private string ExportTitle => PageTotal is { } total && ExportAllRows is not null
        ? $"Export all {total.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)} rows of this query to Excel, with every column, as they are filtered, sorted and grouped"
        : Shown.Count == 1
            ? "Export this row to Excel, with every column, as it is filtered, sorted and grouped"
            : $"Export these {Shown.Count.ToString("N0", System.Globalization.CultureInfo.InvariantCulture)} rows to Excel, with every column, as they are filtered, sorted and grouped";

    // A grid labelled "Lines" exports its file as "Lines", not as its filter's
    // spelling.
    private string ExportName
    {
        get
        {
            // The first name available wins: the export's file name, then the title, then the
            // count noun in plural, then the total note, then "Rows".
            string raw = ExportRows?.FileName ?? Title ?? (CountNoun is { } noun ? Capital(noun.Many) : string.IsNullOrWhiteSpace(TotalNote) ? "Rows" : Capital(TotalNote!));
            // Source before destination, like Excel's queries: rows of Rates
            // holding February rates are Feb Rates, not Rates for February.
            return string.IsNullOrWhiteSpace(ExportScope) ? raw : $"{ExportScope} - {raw}";
        }
    }

    // Writes the workbook once, through whichever saver the host app registered,
    // and says so with the count.
    private async Task<string> SaveExcelAsync()
    {
        RefuseWhileRead();
        string title = ExportName;

        // Read before writing, so a grid that cannot be read delivers nothing
        // rather than the widest table that was already on the page.
        Func<Task<IReadOnlyList<TRow>>>? everything = PageTotal is null ? null : ExportAllRows;
        // Every row is read only while a page total is known; otherwise the rows on screen are
        // written.
        IReadOnlyList<TRow>? every = everything is null ? null : await everything();
        int written = every?.Count ?? Shown.Count;
        // Checked before any workbook is built, so an empty result saves no file.
        RefuseEmpty(written);

        byte[] xlsx = BuildXlsx(title, ExportRows?.SheetName ?? Title ?? title, every);
        await Downloads.SaveAsync(new SaveRequest<(string FileName, byte[] Bytes)>((GridXlsx.FileName(title), xlsx)));
        // Logged only after the save returns; a cancelled save throws first and is not recorded.
        ExportLog.Record(ExcelLabel, "Excel", written, ExportSubjectId);
        return $"Exported {Count(written)} to Excel";
    }

    /// <summary>Saves the rows as they are now to a styled Excel workbook, through
    /// whichever saver the host app registered, and returns a past-tense account
    /// of what it did for a host to say.</summary>
    public Task<string> SaveListAsync() => SaveExcelAsync();

    // A panel tile saved as its own file, with the tile's own rows; a tile
    // holding nothing is refused.
    private async Task<string> SaveTileExcelAsync(GridTileExport tile)
    {
        RefuseWhileRead();
        string title = string.IsNullOrWhiteSpace(ExportScope) ? tile.FileName : $"{ExportScope} - {tile.FileName}";
        List<TRow> rows = ComputeShown(tile.Tile);
        RefuseEmpty(rows.Count);
        byte[] xlsx = BuildXlsx(title, tile.SheetName, rows);
        await Downloads.SaveAsync(new SaveRequest<(string FileName, byte[] Bytes)>((GridXlsx.FileName(title), xlsx)));
        ExportLog.Record(tile.SheetName, "Excel", rows.Count, ExportSubjectId);
        return $"Exported {Count(rows.Count)} to Excel";
    }

    /// <summary>Saves each non-empty panel tile as its own workbook, one after
    /// another. A tile whose save is cancelled is skipped; if every one is, the
    /// export counts as cancelled.</summary>
    public async Task<string> SaveTileExportsAsync()
    {
        RefuseWhileRead();
        var files = new List<(string FileName, byte[] Bytes)>();
        var said = new List<string>();
        foreach (GridTileExport t in ExportRows?.Tiles ?? [])
        {
            List<TRow> rows = ComputeShown(t.Tile);
            // Empty tiles are skipped rather than refused, so one empty tile does not stop the
            // others.
            if (rows.Count == 0) continue;
            string title = string.IsNullOrWhiteSpace(ExportScope) ? t.FileName : $"{ExportScope} - {t.FileName}";
            files.Add((GridXlsx.FileName(title), BuildXlsx(title, t.SheetName, rows)));
            said.Add($"{t.SheetName} ({Count(rows.Count)})");
        }
        // Refused only when every tile is empty.
        RefuseEmpty(files.Count);

        var saved = new List<string>();
        // Rebuilt with the same filter as the loop above, so tiles[i] lines up with files[i] and
        // said[i].
        List<GridTileExport> tiles = [.. (ExportRows?.Tiles ?? []).Where(t => ComputeShown(t.Tile).Count > 0)];
        for (int i = 0; i < files.Count; i++)
        {
            try { await Downloads.SaveAsync(new SaveRequest<(string FileName, byte[] Bytes)>(files[i])); }
            catch (SaveCancelledException) { continue; }
            ExportLog.Record(tiles[i].SheetName, "Excel", ComputeShown(tiles[i].Tile).Count, ExportSubjectId);
            saved.Add(said[i]);
        }
        return saved.Count > 0 ? "Saved " + string.Join(" and ", saved)
            : throw new SaveCancelledException();
    }

    private void RefuseWhileRead()
    {
        if (Updating || Loading is not null)
            throw new ExportRefused(StillReadWords);
    }

    private void RefuseEmpty(int rows)
    {
        // For example, with a count noun of "lines" this reads "There are no lines to export.
        // Nothing was saved."
        if (rows == 0) throw new ExportRefused(NoRowsWords + " Nothing was saved.");
    }

    private string NoRowsWords => $"There are no {CountNoun?.Many ?? "rows"} to export.";

    // If this were false on a filtered grid once a page has been read, the
    // button would offer a file to download that holds nothing.
    private bool NothingToExport => (PageTotal is { } total && ExportAllRows is not null ? total : Shown.Count) == 0;

    /// <summary>
    /// Builds a hand-rolled XLSX of the rows as their cells read on screen —
    /// the filters, search, sort and grouping — with every column, no client
    /// library.
    /// </summary>
    /// <param name="title">Filed at the top of the sheet.</param>
    /// <param name="sheetName">What Excel names the tab.</param>
    /// <param name="allRows">Every row of the query this grid is showing
    /// through, where a server has let the grid reach all of them. Given, the
    /// whole of them is written, so the file agrees with the rows counted at
    /// the top of it; otherwise what the grid has on screen is.</param>
    public byte[] BuildXlsx(string title, string sheetName, IReadOnlyList<TRow>? allRows = null)
    {
        IReadOnlyList<TRow> rows = allRows ?? Shown;
        var parts = new List<GridExportPart<TRow>>();
        // Hidden columns are left out, but ExportAlways and FilterOnly columns are added after the
        // drawn ones.
        IEnumerable<GridColumn<TRow>> drawn = _hidden.Count == 0 ? Drawable : Drawable.Where(c => !_hidden.Contains(c.Key)).ToList();
        foreach (GridColumn<TRow> c in drawn.Concat(Drawable.Where(c => c.ExportAlways && _hidden.Contains(c.Key))).Concat(Columns.Where(c => c.FilterOnly)))
        {
            if (c.Export)
            {
                IReadOnlyList<GridExportPart<TRow>> prepared = c.ExportAs;
                if (prepared is { Count: > 0 })
                {
                    // A column that supplies its own export parts writes those in its place and
                    // none of its own.
                    parts.AddRange(prepared);
                    continue;
                }
                GridColumn<TRow> column = c;
                Func<TRow, decimal>? sum = column.Sum ? column.SumValue : null;
                // A real figure keeps its cent ("0.00"); what Format shows for a
                // fractional figure is the shape the export takes.
                bool fraction = rows.Any(r => GridXlsx.Typed(column.Value(r), out bool exact) is decimal & exact) || (column.SumFormat?.Invoke(1.5m) is { } measured && (measured.Contains('$') || measured.Contains('.')));
                parts.Add(new GridExportPart<TRow>(column.Label,
                    r =>
                    {
                        object value = GridXlsx.Typed(column.Value(r), out _);
                        // A cell that reads as text but is summed is written as its summed number,
                        // so the total row adds real figures.
                        return value is not decimal && sum is not null ? sum(r) : value;
                    },
                    fraction, sum is not null, sum));
                Func<TRow, string?>? line = column.Sub;
                // The detail column is added only when at least one row has a detail, so an
                // all-blank column is never written.
                if (line is not null && rows.Any(r => !string.IsNullOrWhiteSpace(line(r))))
                {
                    parts.Add(new GridExportPart<TRow>(
                        column.SubField?.Label ?? $"{column.Label} (detail)",
                        r => line(r) ?? string.Empty,
                        false, false, null));   // the detail's own column
                }
            }
        }

        var sheet = new List<IReadOnlyList<GridXlsxCell>>
        {
            new List<GridXlsxCell> { new GridXlsxCell($"{title} — {(allRows is null ? GridRules.CountSentence(rows.Count, Rows.Count, PageTotal, Count) : Count(allRows.Count))}", GridXlsxStyle.Title) },
            new List<GridXlsxCell> { new GridXlsxCell(CopyApplied() is { Count: > 0 } clip ? Capital(string.Join(" · ", clip)) : "Nothing applied", GridXlsxStyle.Note) },
            new List<GridXlsxCell>(),
            parts.Select(p => new GridXlsxCell(p.Label, GridXlsxStyle.Header)).ToList(),
        };
        // For example, with the title, note, blank and header rows this is 4, and the first data
        // row is row 5.
        int headRow = sheet.Count;   // rows above the first data row
        var export = new XlsxExport(sheet, parts, !string.IsNullOrEmpty(_group), headRow);
        // A band's body runs only under a second grouping; otherwise the band's rows are written flat.
        void AddBucket(string label, List<TRow> bucket, Action? inner) => export.Band(label, bucket,
            inner is not null && Group2Field is not null ? inner : () => bucket.ForEach(row => sheet.Add(parts.Select(p => ExportCell(p, row)).ToList())));
        List<GridXlsxCell> DrawSummaryRow(string label, IReadOnlyList<TRow> of, int first, int last) => export.TotalsRow(label, of, first, last);

        if (!string.IsNullOrEmpty(_group))
        {
            Field field = FieldFor(_group);
            Field? second = Group2Field;
            foreach (KeyValuePair<string, List<TRow>> bucket in BucketsOf(rows, field))
            {
                AddBucket($"{field.Label}: {bucket.Key} ({bucket.Value.Count})", bucket.Value, () =>
                {
                    // Runs inside each first-key bucket, so the second key's subtotals nest under
                    // the first; it runs only where AddBucket calls it.
                    BucketsOf(bucket.Value, second!).ForEach(b => AddBucket($"{second!.Label}: {b.Key} ({b.Value.Count})", b.Value, null));
                });
            }
        }
        else
        {
            foreach (TRow row in rows)
                sheet.Add(parts.Select(p => ExportCell(p, row)).ToList());
        }

        int top = sheet.Count;   // the last cell row before the Total
        sheet.Add(new List<GridXlsxCell>());
        // The total spans from the first data row to the last row before the blank spacer.
        sheet.Add(DrawSummaryRow("Total", rows, headRow + 1, top));

        List<int> figures = parts.Select((p, i) => export.ColumnWidth(p, i)).ToList();

        // Only an ungrouped sheet passes its last data row; a grouped one passes 0.
        return GridXlsx.Write(sheetName, sheet, headRow, figures, string.IsNullOrEmpty(_group) ? top : 0);
    }

    private async Task OnPanelDismissedAsync(string which)
    {
        if (_panel != which) return;

        _panel = "";
        await InvokeAsync(StateHasChanged);
    }
    private Task SetGroup(string key)
    {
        string next = _group == key ? "" : key;
        // Choosing the open key clears it, which is how the shortcut buttons toggle.
        if (next == _group) return Task.CompletedTask;

        _group = next;
        if (_group.Length == 0 || _group2 == _group) _group2 = ""; // a second key groups nothing on its own
        _panel = "";
        ResetPage();
        // Tells the host, where one listens.
        return OnGroupChanged.HasDelegate ? OnGroupChanged.InvokeAsync(_group) : Task.CompletedTask;
    }

    // Turning grouping off goes through the same toggle the panel chose it
    // in, so the OnGroupChanged a host listens to always agrees with what
    // the page presents.
    private Task StopGrouping()
    {
        return !string.IsNullOrEmpty(_group) ? SetGroup(_group) : Task.CompletedTask;
    }

    // The shortcut buttons toggle, the panel's list sets, off included.
    private Task ChooseGroupAsync(string key) => _group == key ? Task.CompletedTask : SetGroup(key);

    // Two-key grouping runs only client-side: with OnGroupChanged the host
    // re-reads by the first key alone; with OnPage it pages wholes the grid
    // never sees in full.
    private bool NestedGroupingOffered => !OnGroupChanged.HasDelegate && !OnPage.HasDelegate;

    // What the page groups its buckets by within the first key: empty when
    // no second key applies.
    private string EffectiveGroup2 => NestedGroupingOffered && _group.Length > 0 && _group2.Length > 0 && _group2 != _group && Fields.Any(f => f.Key == _group2) ? _group2 : "";

    // The second key's field, where there is one.
    private Field? Group2Field => EffectiveGroup2 is { Length: > 0 } presented ? FieldFor(presented) : null;

    // A panel list: the field to nest within. Repaginates, like a group change.
    private void ChooseGroup2(string key)
    {
        if (_group2 == key) return;

        _group2 = key;
        ResetPage();
    }

    // ── Sorting ──────────────────────────────────────────────────────────

    // Each list names the column to order by; choosing the column already
    // chosen keeps its direction.
    private Task ChooseSortAsync(string key, bool primary)
    {
        if (primary)
        {
            // The direction is kept only when the same column is chosen again; a new column starts
            // ascending.
            GridSort? choice = key.Length == 0 ? null : new GridSort(key, _sort?.Key == key && _sort.Descending);
            return SetSortAsync(choice);
        }

        _then = key.Length == 0 ? null : new GridSort(key, _then?.Key == key && _then.Descending);
        ResetPage(); // tie-break order decides which rows a buffer holds
        return Task.CompletedTask;
    }

    // Sets the direction of the primary order or of the tie-break.
    private Task ChooseDirectionAsync(bool primary, bool descending)
    {
        if (primary)
        {
            GridSort? applied = _sort is null ? null : _sort with { Descending = descending };
            return applied is null ? Task.CompletedTask : SetSortAsync(applied);
        }

        if (_then is not null) _then = _then with { Descending = descending };
        // Repaginates even when there is no tie-break, as a sort choice does.
        ResetPage();
        return Task.CompletedTask;
    }

    private async Task SetSortAsync(GridSort? sort)
    {
        // An unchanged sort raises nothing, so the host never re-reads for nothing.
        if (Equals(sort, _sort)) return;
        // A server-sorted grid always keeps an order; it cannot be cleared.
        if (sort is null && ServerSort) return;

        _sort = sort;
        if (_then?.Key == sort?.Key) _then = null; // one column cannot order both ways
        ResetPage();

        if (ServerSort) await OnSortChanged.InvokeAsync(_sort);
        if (OnSortNoted.HasDelegate) await OnSortNoted.InvokeAsync(_sort);
    }

    private void ToggleBucket(string key)
    {
        if (!_collapsed.Remove(key)) _collapsed.Add(key);
    }
}
