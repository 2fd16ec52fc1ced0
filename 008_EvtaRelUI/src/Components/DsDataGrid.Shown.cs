using System.Collections;
using System.Globalization;
using System.Text;
using Raldalio.Client.Export;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components;

public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
{
    private int RowSetVersion
    {
        get
        {
            // The shown set depends on the search, the tile and scopes, the shaping and the filters, as well as Rows.
            var key = new StringBuilder(_query.Trim()).Append('\u001E').Append(TileAndScopes()).Append('\u001E').Append(ShapeVersion);
            // Columns are taken in ordinal key order so the same picks always give the same key
            // whatever order the dictionary holds them in; columns with no picks are skipped, so
            // an emptied pick does not bump the version.
            foreach (var (column, picks) in _picks.Where(p => p.Value.Count > 0).OrderBy(p => p.Key, StringComparer.Ordinal))
                key.Append('\u001E').Append(column).Append(IsLeftOut(column) ? '!' : '\u001F').AppendJoin('\u001F', picks);
            foreach (var (column, (from, to)) in _ranges.OrderBy(r => r.Key, StringComparer.Ordinal))
                key.Append('\u001E').Append(column).Append('\u001F').Append(from).Append('\u001F').Append(to);
            // The cache key is rebuilt on every read; the version only moves when Rows is a
            // different instance or the key text differs, so mutating the same Rows list in place
            // leaves the version unchanged.
            if (!ReferenceEquals(Rows, _rowSetOf.Item1) || key.ToString() is var k && k != _rowSetOf.Item2)
            {
                _rowSetOf = (Rows, key.ToString());
                _rowSetVersion += 1;
            }
            return _rowSetVersion;
        }
    }

    private List<TRow> ComputeShown(string? tile = null)
    {
        IEnumerable<TRow> shown = Rows;

        // Outside rows are set apart before any other step, so the filters apply to them too.
        _outside.Clear();
        if (OutsideOn)
        {
            foreach (var row in OutsideTeam)
                if (row is not null)
                    _outside.Add(row);
            shown = shown.Concat(OutsideTeam);
        }
        foreach (string key in ActiveFilterKeys)
        {
            var column = FieldFor(key);
            if (column.ServerFilter)
                continue;
            var allowed = Picked(key);
            bool keep = !IsLeftOut(key);
            // Picked and IsLeftOut are read once per key outside the lambda; a row stays when its
            // value's membership in the picks equals keep, so a left-out filter drops the picked
            // values and keeps the rest.
            shown = shown.Where(r => allowed.Contains(column.Value(r)) == keep);
        }
        foreach (string key in ActiveRangeKeys)
        {
            var column = FieldFor(key);
            var (from, to) = _ranges[key];
            var lo = GridRules.RangeBound(column.RangeKind, from);
            var hi = GridRules.RangeBound(column.RangeKind, to);
            shown = shown.Where(r => GridRules.InRange(column.RangeKind, RangeValueOf(column, r), lo, hi));
        }

        if (!ServerSearch && !string.IsNullOrWhiteSpace(_query))
        {
            var needle = _query.Trim();
            shown = shown.Where(r => Matches(r, needle));
        }

        foreach (var column in ScopeFields)
        {
            if (!_scopePicks.TryGetValue(column.Key, out string? scope) || scope.Length == 0)
                continue;
            shown = shown.Where(r => string.Equals(column.Value(r), scope, StringComparison.Ordinal));
        }

        // After every filter, the rows are kept as they stand before the tile pick.
        var tileValue = TileValue;
        if (tileValue is not null)
        {
            // With no tile argument, the rows before the tile pick are stored in _preTile and then
            // narrowed to _tile, unless no tile is chosen or Tiles has its own pick. With a tile
            // argument, only that tile's rows are returned, which lets a tile's count be worked
            // out without touching _preTile.
            shown = tile is null ? (_preTile = [.. shown]).Where(r => _tile.Length == 0 || Tiles?.Picked is not null || string.Equals(tileValue(r), _tile, StringComparison.Ordinal))
                : shown.Where(r => string.Equals(tileValue(r), tile, StringComparison.Ordinal)).ToList();
        }

        if (!ServerSort)
        {
            if (_sort is { } sort)
            {
                var column = FieldFor(sort.Key);
                // A column's sort value ranks it when there is one.
                var sortOf = column.SortValue ?? (r => column.Value(r));
                var ordered = sort.Descending ? shown.OrderByDescending(sortOf, GridComparer.Instance) : shown.OrderBy(sortOf, GridComparer.Instance);
                if (_then is { } second && second.Key != sort.Key)
                {
                    var thenColumn = FieldFor(second.Key);
                    var thenOf = thenColumn.SortValue ?? (r => thenColumn.Value(r));
                    ordered = second.Descending ? ordered.ThenByDescending(thenOf, GridComparer.Instance) : ordered.ThenBy(thenOf, GridComparer.Instance);
                }
                shown = ordered;
            }
        }
        // Each later OrderBy is stable and sorts over the earlier order, so the last one applied
        // ranks highest: SortLast rows sink within the main order, bands rank above that, and
        // SortFirst, applied after the outside count, ranks above all.
        if (!ServerSort)
        {
            if (SortLast is { } last)
                shown = shown.OrderBy(r => last(r) ? 1 : 0);
        }
        if (!ServerSort)
        {
            if (EffectiveBands is { } bands)
                shown = shown.OrderBy(bands.Rank);
        }

        // Counts how many of the selection's own rows are shown, apart from the outside ones.
        if (OutsideOn)
        {
            // The sequence is made concrete here so the inside count and the later SortFirst pass
            // enumerate the same rows once, and not the whole deferred chain twice.
            shown = shown.ToList();
            // Null rows cannot be held in _outside, so they always count as inside rows.
            _insideShown = shown.Count(r => r is null || !_outside.Contains(r));
        }
        if (!ServerSort)
        {
            if (SortFirst is { } first)
                shown = shown.OrderBy(r => first(r) ? 0 : 1);
        }
        return shown.ToList();
    }

    private List<KeyValuePair<string, List<TRow>>> AllBuckets
    {
        get
        {
            var shown = Shown;
            // The buckets are rebuilt only when there are none or the group column has changed;
            // reading Shown first lets its own refresh run, and whatever clears _buckets when the
            // shown rows change has to do so for the cached buckets to follow them.
            if (_buckets is null || _bucketsGroup != _group)
            {
                _buckets = BucketsOf(shown, FieldFor(_group));
                _bucketsGroup = _group;
            }
            return _buckets;
        }
    }

    /// <summary>The visible buckets, windowed to the local page when the grid pages locally.</summary>
    private List<GridBucketWindow<TRow>> Buckets()
    {
        var opened = AllBuckets;
        if (!LocalPaging)
            return GridRules.WindowBuckets<TRow>(opened, _collapsed, 1, 0);
        // The page is clamped against the rows left open once collapsed buckets are taken out, so
        // collapsing a group can never leave the grid on a page past the end.
        _localPage = GridRules.ClampPage(_localPage, GridRules.OpenRowCount<TRow>(opened, _collapsed), EffectivePageSize);
        return GridRules.WindowBuckets<TRow>(opened, _collapsed, _localPage, EffectivePageSize);
    }

    /// <summary>The rows bucketed by a column's value, in order of first appearance; rows with
    /// no value fall under "Not recorded".</summary>
    private static List<KeyValuePair<string, List<TRow>>> BucketsOf(IEnumerable<TRow> rows, Field column)
    {
        var order = new List<string>();
        var buckets = new Dictionary<string, List<TRow>>();
        foreach (var row in rows)
        {
            string group = column.Value(row);
            // A null or empty value and a literal "Not recorded" value fall into the same bucket.
            if (string.IsNullOrEmpty(group))
                group = "Not recorded";
            if (!buckets.TryGetValue(group, out var bucket))
            {
                bucket = [];
                buckets[group] = bucket;
                order.Add(group);
            }
            bucket.Add(row);
        }
        // Buckets come out in the order their first row was met, so grouping keeps the sort order
        // of the rows within and across groups.
        return order.Select(g => new KeyValuePair<string, List<TRow>>(g, buckets[g])).ToList();
    }

    /// <summary>The export: the rows given, or else the rows shown, in group order — behind a
    /// group-label column when grouping — with the footer's sentences as its note.</summary>
    public CsvExport BuildExport(string title, IReadOnlyList<TRow>? allRows = null)
    {
        var rows = allRows ?? Shown;
        var column = !string.IsNullOrEmpty(_group) ? FieldFor(_group) : null;
        return new(
            title,
            string.Join(" · ", FooterBits()) + (string.IsNullOrEmpty(TotalNote) ? string.Empty : $" · {TotalNote}")
                + (string.Join(" · ", AllAggregateFigures(rows)) is { Length: > 0 } shown ? $" · {shown}" : string.Empty),
            column is null ? Drawn.Select(c => c.Label).ToList() : [GroupLabels(column), .. Drawn.Select(c => c.Label)],
            InGroupOrder(rows, column, Group2Field).Select(g => (IReadOnlyList<string>)(column is null
                ? [.. Drawn.Select(c => c.Value(g.Row) + (c.Sub?.Invoke(g.Row) is { Length: > 0 } s ? " · " + s : string.Empty))]
                : [g.Group ?? string.Empty, .. Drawn.Select(c => c.Value(g.Row) + (c.Sub?.Invoke(g.Row) is { Length: > 0 } s ? " · " + s : string.Empty))])).ToList());
    }

    /// <summary>Every visible group's rows in group order, paired with the group's label: the CSV's
    /// walk, and the copy's.</summary>
    private static IEnumerable<(string? Group, TRow Row)> InGroupOrder(IReadOnlyList<TRow> shown, Field? groupColumn, Field? second = null)
        => groupColumn is null ? shown.Select(r => ((string?)null, r))
            : second is null ? BucketsOf(shown, groupColumn).SelectMany(b => b.Value.Select(r => ((string?)b.Key, r)))
            : BucketsOf(shown, groupColumn).SelectMany(b => BucketsOf(b.Value, second).SelectMany(s => s.Value.Select(r => ((string?)$"{b.Key} · {s.Key}", r))));

    private string GroupLabels(Field groupColumn)
    {
        var second = Group2Field;
        return second is null ? groupColumn.Label : $"{groupColumn.Label} · {second.Label}";
    }

    private string GroupNouns()
    {
        var second = Group2Field;
        return Noun(FieldFor(_group)) + (second is null ? string.Empty : $", then {Noun(second)}");
    }

    private string BuildCopyText()
    {
        var shown = Shown;
        var group = string.IsNullOrEmpty(_group) ? null : FieldFor(_group);
        return GridCopy.Text(
            GridCopy.Heading(string.IsNullOrWhiteSpace(Title)
                ? CultureInfo.InvariantCulture.TextInfo.ToTitleCase(CountNoun?.Many ?? "rows") : Title,
                shown.Count, PageTotal ?? Rows.Count, Count),
            CopyApplied(),
            Drawn,
            InGroupOrder(shown, group, Group2Field),
            group is null ? null : GroupLabels(group));
    }

    /// <summary>The applied parts the grid writes into a shared copy, one clause per part:
    /// filters first, then ranges, free text, sort, and grouping last.</summary>
    private List<string> CopyApplied()
    {
        var applied = new List<string>();
        foreach (string key in ActiveFilterKeys)
            applied.Add(GridCopy.Filtered(Noun(FieldFor(key)), Picked(key), IsLeftOut(key)));
        foreach (string key in ActiveRangeKeys)
        {
            var column = FieldFor(key);
            applied.Add($"{Noun(column)} {GridRules.RangeSentence(column.RangeKind, RangeFrom(key), RangeTo(key))}");
        }
        if (!string.IsNullOrWhiteSpace(_query))
            applied.Add(GridCopy.Searched(_query));
        if (_sort is { } sort)
        {
            var column = FieldFor(sort.Key);
            applied.Add(GridRules.Order(
                Noun(column), Direction(column, sort.Descending),
                _then is { } then && then.Key != sort.Key ? Noun(FieldFor(then.Key)) : null,
                _then is { } then2 && then2.Key != sort.Key ? Direction(FieldFor(then2.Key), then2.Descending) : null));
        }
        if (!string.IsNullOrEmpty(_group))
            applied.Add(GridCopy.Grouped(GroupNouns()));
        return applied;
    }

    /// <summary>Writes the copy to the clipboard, and notes it in the footer for a moment.</summary>
    private async Task CopyRowsAsync()
    {
        var text = BuildCopyText();
        var copied = Shown.Count;
        try
        {
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", text);
        }
        catch (JSException)
        {
            // On a failed clipboard write the failure note stays and the copied flag is not set;
            // nothing here clears it later.
            _copyNote = "The rows could not be copied";
            return;
        }
        catch (TaskCanceledException) { return; }
        // A second copy within the 1.5-second window cancels the earlier reset, so the earlier
        // call returns at its Delay and only the newest one clears the note.
        _copyReset?.Cancel();
        _copyReset?.Dispose();
        var cancel = _copyReset = new CancellationTokenSource();
        _copied = true;
        _copyNote = copied == 1 ? "Copied 1 row" : "Copied " + copied.ToString("N0", CultureInfo.InvariantCulture) + " rows";
        StateHasChanged();
        // A cancelled wait returns without clearing, so a newer copy's note is not wiped by an
        // older timer.
        try { await Task.Delay(1500, cancel.Token); } catch (TaskCanceledException) { return; }
        _copied = false;
        _copyNote = string.Empty;
    }

    private string CopyTitle => _copied ? "Copied"
        : Shown.Count != 1 ? "Copy these " + Shown.Count.ToString("N0", CultureInfo.InvariantCulture) + " rows as plain text, as they are filtered and sorted"
        : "Copy this row as plain text, as it is filtered and sorted";

    /// <summary>The choices a column's picker offers: each distinct value in the rows, counted
    /// over the rows the other filters and the search leave. A server-filtered column offers the
    /// options the server sent instead, with their counts.</summary>
    private List<(string Value, int Count)> OptionsFor(Field column)
    {
        // A server-filtered column with no options from the server falls through and is counted
        // locally like any other column.
        if (column.ServerFilter
            && ServerOptions is { } options && options.TryGetValue(column.Key, out var ranked))
        {
            // Every ranked value, in the order the server ranked them.
            return ranked.Select(o => (o.Value, o.Count)).ToList();
        }
        // The choices are counted over the rows as they read once every filter but this one
        // has been applied, searched the same way, so each count is what picking that value would show.
        var others = ActiveFilterKeys.Where(k => k != column.Key && !FieldFor(k).ServerFilter).ToList();
        string needle = _query.Trim();
        var narrowed = (OptionRows ?? Rows)
            .Where(r => others.All(k => Picked(k).Contains(FieldFor(k).Value(r)) == !IsLeftOut(k))
                && (needle.Length == 0 || Matches(r, needle)));
        var counts = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (var row in narrowed)
        {
            string value = column.Value(row);
            counts[value] = counts.TryGetValue(value, out int n) ? n + 1 : 1;
        }
        // The offered values come from all rows and not the narrowed ones, so a value the other
        // filters hide stays in the list with a count of 0; empty values are never offered.
        return (OptionRows ?? Rows)
            .Select(column.Value)
            .Where(v => !string.IsNullOrEmpty(v))
            .Distinct()
            .OrderBy(v => v, StringComparer.OrdinalIgnoreCase)
            .Select(v => (v, counts.TryGetValue(v, out int n) ? n : 0))
            .ToList();
    }
    private List<(string Kind, string Value, Func<Task> Drop)> Chips
    {
        get
        {
            var chips = new List<(string, string, Func<Task>)>();
            if (!PageStatesSearch && _query.Trim() is { Length: > 0 } needle)
                chips.Add(("Search", needle, () => { ClearSearch(); return Task.CompletedTask; }));
            foreach (var chip in PageChips)
                chips.Add((chip.Key, chip.Value, chip.Drop));
            foreach (string key in ActiveFilterKeys)
            {
                // The key is copied into a local for each chip so each Drop closure removes its
                // own filter.
                string pickedKey = key;
                chips.Add((FieldFor(pickedKey).Label, GridRules.PickedWords(Picked(pickedKey), IsLeftOut(pickedKey)), () => ClearPick(pickedKey)));
            }
            foreach (string key in ActiveRangeKeys)
            {
                var column = FieldFor(key);
                string rangeKey = key;
                chips.Add((column.Label, GridRules.RangeSentence(column.RangeKind, RangeFrom(rangeKey), RangeTo(rangeKey)), () => { ClearRange(rangeKey); return Task.CompletedTask; }));
            }
            if (!string.IsNullOrEmpty(_group))
                chips.Add(("Grouped by", FieldFor(_group).Label.ToLowerInvariant() + (Group2Field is { } second ? $", then {second.Label.ToLowerInvariant()}" : string.Empty), StopGrouping));
            return chips;
        }
    }

    /// <summary>The footer's sentences: the count, outside rows, the selection, left-out filters,
    /// ranges, grouping and order.</summary>
    private List<string> FooterBits()
    {
        var bits = new List<string>();
        string counted = GridRules.CountSentence(Shown.Count, Rows.Count, PageTotal, Count);
        // The line count is added only when it is less than the shown count, as in "120 rows on 40
        // lines".
        if (FoldsOn && GridRules.TopLines(Lines) is { } top && top < Shown.Count)
            counted += " on " + Plural(top, "line", "lines");
        bits.Add(counted);
        if (OutsideShown is { } misc)
            bits.Add(GridRules.OutsideCount(misc, TeamLabel));
        if (Selecting)
        {
            var shown = Shown;
            int selected = SelectPool(shown).Count(SelSet.Contains);
            if (GridRules.SelectionSentence(selected, SelSet.Count - selected) is { } ticked)
                bits.Add(ticked);
        }
        // Left-out filters are named with what they leave out.
        foreach (string key in ActiveFilterKeys.Where(IsLeftOut))
            bits.Add($"{Noun(FieldFor(key))}: {GridRules.PickedWords(Picked(key), true)}");
        foreach (string key in ActiveRangeKeys)
        {
            var column = FieldFor(key);
            bits.Add($"{Noun(column)} {GridRules.RangeSentence(column.RangeKind, RangeFrom(key), RangeTo(key))}");
        }
        if (!string.IsNullOrEmpty(_group))
            bits.Add($"grouped by {GroupNouns()}");
        if (_sort is { } sort)
        {
            var column = FieldFor(sort.Key);
            bits.Add(GridRules.Order(
                Noun(column), Direction(column, sort.Descending),
                _then is { } then && then.Key != sort.Key ? Noun(FieldFor(then.Key)) : null,
                _then is { } then2 && then2.Key != sort.Key ? Direction(FieldFor(then2.Key), then2.Descending) : null));
        }
        return bits;
    }

    /// <summary>A column's noun for a sentence: its noun override or its label, lower-cased.</summary>
    private static string Noun(Field column) => (column.Noun ?? column.Label).ToLowerInvariant();

    /// <summary>The words an order reads under on this column.</summary>
    private static string Direction(Field column, bool descending) => GridRules.Direction(column.Mono, column.SortLabels, descending);

    /// <summary>A count, with thousands separators, and its noun in the singular or plural.</summary>
    private static string Plural(int n, string one, string many) => n.ToString("N0", CultureInfo.InvariantCulture) + " " + (n == 1 ? one : many);

    /// <summary>The row's tracks: fixed-width cards while stacked, the grid's own tracks otherwise.</summary>
    private string RowTracks() => Stacked ? "repeat(auto-fit,minmax(148px,1fr))" : Tracks();

    private string One => CountNoun?.One ?? "row";

    private string Count(int n) => Plural(n, One, CountNoun?.Many ?? "rows");

    private void MemoTracks()
    {
        bool selecting = Selecting;
        bool actions = HasRowActions;
        // The tracks are recomputed only when the Columns instance, the selecting or actions
        // state, or ShapeVersion changes; changing a column inside the same Columns list does not
        // refresh them.
        if (ReferenceEquals(_trackMemo.Item1, Columns) && _trackMemo.Item2 == selecting && _trackMemo.Item3 == actions && _trackMemo.Item4 == ShapeVersion)
            return;
        _trackMemo = (Columns, selecting, actions, ShapeVersion, ComputeTracks(), ComputeTrackFloor());
    }
}
