using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvtaRel.UI.Services.Diagnostics;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Components;

public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
{
    #region Groups

    /// <summary>
    /// True when at least one top-level bucket key is missing from _collapsed; sub-group keys are
    /// not checked, and with no buckets the result is false.
    /// </summary>
    private bool AnyGroupOpen => AllBuckets.Any(b => !_collapsed.Contains(b.Key));

    // Folds every group while any is open, otherwise opens them all.
    private void FoldEveryGroup()
    {
        // When any group is open, every top-level key is added; otherwise the whole set is
        // cleared, which also reopens every sub-group.
        if (AnyGroupOpen)
        {
            foreach (var bucket in AllBuckets)
                _collapsed.Add(bucket.Key);
        }
        else
        {
            _collapsed.Clear();
        }
        ResetPage();
    }

    // Opens the group (and sub-group) holding the selected row and turns to its page.
    public void RevealSelected()
    {
        // Both the selected key and the key selector are needed to match a row, so without either
        // nothing changes and no render is asked for.
        if (SelectedKey == null || RowKey == null) return;
        bool IsIt(TRow r) => Equals(RowKey(r), SelectedKey);

        // Buckets are only opened while grouping is on; ungrouped, the method goes straight to
        // paging.
        if (!string.IsNullOrEmpty(_group))
        {
            foreach (var bucket in AllBuckets)
            {
                if (!bucket.Value.Any(IsIt)) continue;
                // Only the bucket that contains the selected row is opened; each matching
                // sub-group is reopened under the same joined key that OpenRowsInOrder tests.
                _collapsed.Remove(bucket.Key);
                var second = Group2Field;
                if (second is null) continue;
                foreach (var sub in BucketsOf(bucket.Value, second))
                    if (sub.Value.Any(IsIt))
                        _collapsed.Remove(bucket.Key + "\u0001" + sub.Key);
            }
        }
        if (LocalPaging)
        {
            // The index is taken after the groups above are opened, so the row is found; the page
            // is 1-based, so index 25 with a page size of 10 gives page 25/10+1 = 3.
            int index = OpenRowsInOrder().FindIndex(IsIt);
            if (index >= 0)
                _localPage = index / EffectivePageSize + 1;
        }
        // The _reveal flag is set before the render is requested.
        _reveal = true;
        StateHasChanged();
    }

    // The key of the row after the given one, or the one before it when it is the last.
    public object KeyNextTo(object key)
    {
        if (RowKey == null) return null;
        var rows = OpenRowsInOrder();
        // Only open rows count, so a key inside a folded group gives null. With keys A,B,C, asking
        // for B gives C, asking for C gives B, and a single row gives null.
        int at = rows.FindIndex(r => Equals(RowKey(r), key));
        if (at < 0) return null;
        if (at + 1 < rows.Count) return RowKey(rows[at + 1]);
        return at > 0 ? RowKey(rows[at - 1]) : null;
    }

    // The rows as they read on screen, skipping folded groups and sub-groups.
    private List<TRow> OpenRowsInOrder()
    {
        // Ungrouped, this is simply Shown. Grouped, a new list is built in bucket order, leaving
        // out folded buckets and, when a second group field is set, folded sub-groups.
        if (string.IsNullOrEmpty(_group)) return Shown;
        var second = Group2Field;
        return AllBuckets
            .Where(b => !_collapsed.Contains(b.Key))
            .SelectMany(b => second is null
                ? b.Value
                : BucketsOf(b.Value, second)
                    .Where(s => !_collapsed.Contains(b.Key + "\u0001" + s.Key))
                    .SelectMany(s => s.Value))
            .ToList();
    }

    #endregion

    #region Search and filter

    private Task TogglePick(string key, string value)
    {
        // Each column's pick list is created on first use.
        if (!_picks.TryGetValue(key, out var picked))
        {
            picked = new List<string>();
            _picks[key] = picked;
        }
        // Remove returns false when the value is absent, so one call either unticks or ticks the
        // value.
        if (!picked.Remove(value))
            picked.Add(value);
        ResetPage();
        // Only columns marked ServerFilter notify the host; the other columns filter locally and
        // return a completed task.
        return FieldFor(key).ServerFilter ? RaiseServerFiltersAsync() : Task.CompletedTask;
    }

    private Task ClearPick(string key)
    {
        // The key is kept with an empty list rather than removed, and its _leftOut entry is
        // dropped as well.
        _picks[key] = new List<string>();
        _leftOut.Remove(key);
        ResetPage();
        return FieldFor(key).ServerFilter ? RaiseServerFiltersAsync() : Task.CompletedTask;
    }

    // Each search sent out is remembered as the last one raised.
    private async Task RaiseSearchAsync(string query)
    {
        // The query is recorded before the host callback runs.
        _sentSearch = query;
        await OnSearchChanged.InvokeAsync(query);
    }

    // Shows a search the host already holds, without raising it again.
    public void ShowSearch(string text)
    {
        // Cancelling the pending debounce stops an older keystroke from replacing this text; no
        // page reset or search event follows.
        _searchDebounce?.Cancel();
        _typed = _query = text;
        StateHasChanged();
    }

    // Clears the filters and runs a search for the given term.
    public async Task SearchForAsync(string term)
    {
        // A debounced query still pending must not land after this one.
        _searchDebounce?.Cancel();
        await ClearFilters();
        // term must not be null, since Trim is called on it directly.
        _typed = _query = term.Trim();
        ResetPage();
        StateHasChanged();
        // The search event goes out only when searching is done by the server and the host has
        // subscribed.
        if (ServerSearch && OnSearchChanged.HasDelegate)
            await RaiseSearchAsync(_query);
    }

    // "Clear all" unticks every picker, clears the search and stops grouping.
    private async Task ClearAll()
    {
        ClearSearch();
        // Taken before the clears so it reflects the filters that were in force.
        bool hadServerPicks = ActiveFilterKeys.Any(k => FieldFor(k).ServerFilter);
        _picks.Clear(); _leftOut.Clear(); _ranges.Clear(); _pickerQuery.Clear(); ResetPage();
        // Grouping is stopped before the server is told that the filters changed.
        await StopGrouping();
        if (hadServerPicks)
            await RaiseServerFiltersAsync();
    }

    // Clears the picks and the quick-find only; the primary search stays as it is.
    private async Task ClearFilters()
    {
        bool hadServerPicks = ActiveFilterKeys.Any(k => FieldFor(k).ServerFilter);
        _picks.Clear(); _leftOut.Clear(); _ranges.Clear(); _pickerQuery.Clear();
        _filterFind = string.Empty; _openAll.Clear(); ResetPage();
        if (hadServerPicks)
            await RaiseServerFiltersAsync();
    }

    // Sets a column's picks to exactly these values.
    public async Task ApplyFilter(string key, IReadOnlyList<string> values)
    {
        // ToList copies the values, so later changes to the caller's list do not reach the grid.
        _picks[key] = values.ToList();
        _leftOut.Remove(key);
        ResetPage();
        StateHasChanged();
        if (FieldFor(key).ServerFilter)
            await RaiseServerFiltersAsync();
    }

    #endregion

    // A then-sort on the same column as the new sort is dropped.
    public void ApplySort(GridSort sort)
    {
        _sort = sort;
        // Sorting by Name while Name is also the then-sort clears the then-sort; a null sort
        // clears any then-sort whose key is null.
        if (_then != null && _then.Key == sort?.Key) _then = null;
        ResetPage();
        StateHasChanged();
    }

    #region Layout

    private int StackThreshold => StackFloor;

    /// <summary>
    /// A width of 0 never stacks. With StackFloor 600, a width of 500 stacks unless KeepColumns is
    /// set.
    /// </summary>
    private bool Stacked => !KeepColumns && _width > 0 && _width < StackThreshold;

    /// <summary>
    /// Only a count of exactly one takes the singular; 0 reads "0 columns hidden".
    /// </summary>
    private string HiddenColumnsWords => _dropped.Count == 1 ? "1 column hidden" : $"{_dropped.Count} columns hidden";

    /// <summary>
    /// The threshold is the larger of TrackFloor() and StackFloor, so any stacked grid is also
    /// narrow.
    /// </summary>
    private bool Narrow => !KeepColumns && _width > 0 && _width < Math.Max(TrackFloor(), StackFloor);

    /// <summary>
    /// The last drawn column that has a non-empty label, or null when none has one.
    /// </summary>
    private GridColumn<TRow> NextColumn => Drawn.LastOrDefault(c => !string.IsNullOrEmpty(c.Label));

    #endregion

    #region Search box

    private void ClearSearch()
    {
        _typed = string.Empty;
        // A no-op must not raise the search again.
        if (_query.Length == 0) return;
        _query = string.Empty;
        ResetPage();
        _searchDebounce?.Cancel();
        if (ServerSearch) RaiseSearchAsync(string.Empty);
    }

    // Each keystroke restarts the debounce window; only the last one in a burst goes through.
    private async Task OnQueryInput(string value)
    {
        _typed = value;
        _searchDebounce?.Cancel();
        _searchDebounce?.Dispose();
        var cts = new CancellationTokenSource();
        _searchDebounce = cts;
        // The server path commits _query at once and after 250 ms sends the trimmed text. The
        // local path waits InMemorySearchPauseMs and then commits the untrimmed text.
        if (ServerSearch)
        {
            _query = value; ResetPage();
            // Blazor renders after the synchronous part of an event handler, so setting the flag
            // before the await makes ShouldRender skip the render for this keystroke.
            _skipRender = true;
            try { await Task.Delay(250, cts.Token); }
            catch (TaskCanceledException) { _skipRender = true; return; }
            _skipRender = false;
            await RaiseSearchAsync(value.Trim());
            return;
        }
        _skipRender = true;
        try { await Task.Delay(InMemorySearchPauseMs, cts.Token); }
        catch (TaskCanceledException) { _skipRender = true; return; }
        _skipRender = false;
        // If the committed query already matches, the page is not reset.
        if (_query == value) return;
        _query = value; ResetPage();
    }

    protected override bool ShouldRender()
    {
        // The flag is used once: each time it is set, one render is skipped and recorded on the
        // meter, and then it is cleared.
        if (!_skipRender) { _renderMeter.Asked(); return true; }
        _skipRender = false;
        _renderMeter.Skipped();
        return false;
    }

    #endregion

    #region Rendering

    private RenderFragment RenderRow(TRow row, bool member = false)
    {
        // Three shapes are built: a plain row when no click handler is bound, a clickable row, and
        // a card when a Card template is given.
        if (Card == null)
        {
            if (!OnRowClick.HasDelegate)
                return builder =>
                {
                    builder.OpenElement(0, "div");
                    builder.AddAttribute(1, "class", "dsg-row");
                    builder.AddAttribute(2, "role", "row");
                    // When stacked, the tracks are written inline; otherwise the --dsg-tracks CSS
                    // variable wins, with RowTracks() as its fallback.
                    builder.AddAttribute(3, "style", "grid-template-columns:" + (Stacked ? RowTracks() : $"var(--dsg-tracks,{RowTracks()})"));
                    // Blazor leaves out attributes whose value is null, so these flags only appear
                    // as "1".
                    builder.AddAttribute(4, "data-member", member ? "1" : null);
                    builder.AddAttribute(5, "data-outside", IsOutside(row) ? "1" : null);
                    builder.AddAttribute(6, "data-sel", Selecting && CanSelect(row) && IsTicked(row) ? "1" : null);
                    builder.AddAttribute(7, "data-on", SelectedKey != null && RowKey != null && Equals(RowKey(row), SelectedKey) ? "1" : null);
                    builder.AddAttribute(8, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this,
                        e => OpenMenu(e, row, Drawn.Count > 0 ? Drawn[0].Key : string.Empty)));
                    builder.AddEventPreventDefaultAttribute(9, "oncontextmenu", true);
                    builder.AddContent(10, RenderCells(row, null, null, null));
                    builder.CloseElement();
                };

            return builder =>
            {
                builder.OpenElement(0, "div");
                builder.AddAttribute(1, "class", "dsg-row");
                builder.AddAttribute(2, "role", "row");
                builder.AddAttribute(3, "style", "grid-template-columns:" + (Stacked ? RowTracks() : $"var(--dsg-tracks,{RowTracks()})"));
                builder.AddAttribute(4, "data-member", member ? "1" : null);
                builder.AddAttribute(5, "data-outside", IsOutside(row) ? "1" : null);
                builder.AddAttribute(6, "data-click", "1");
                builder.AddAttribute(7, "data-sel", Selecting && CanSelect(row) && IsTicked(row) ? "1" : null);
                builder.AddAttribute(8, "data-on", SelectedKey != null && RowKey != null && Equals(RowKey(row), SelectedKey) ? "1" : null);
                builder.AddAttribute(9, "data-selects", SelectsFirst ? "1" : null);
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RowClicked(row)));
                builder.AddAttribute(11, "ondblclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RowDoubleClicked(row)));
                builder.AddAttribute(12, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this,
                    e => OpenMenu(e, row, Drawn.Count > 0 ? Drawn[0].Key : string.Empty)));
                builder.AddEventPreventDefaultAttribute(13, "oncontextmenu", true);
                // The clickable row hands its "Open …" label to the cells.
                builder.AddContent(14, RenderCells(row, null, OpenName(row), null));
                builder.CloseElement();
                builder.AddMarkupContent(15, "\r\n");
            };
        }
        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dsg-crow");
            builder.AddAttribute(2, "data-on", SelectedKey != null && RowKey != null && Equals(RowKey(row), SelectedKey) ? "1" : null);
            builder.AddContent(3, Card(row));
            builder.CloseElement();
            builder.AddMarkupContent(4, "\r\n");
        };
    }

    /// <summary>
    /// If MenuValue yields "Invoice 12" for the first column, the label reads "Open Invoice 12"; a
    /// null falls back to "Open this" plus One.
    /// </summary>
    private string OpenName(TRow row) => Drawn.Count > 0 && MenuValue(Drawn[0].Value(row)) is { } first
        ? $"Open {first}" : $"Open this {One}";

    /// <summary>
    /// Any kind other than Row, Member, Fold or More renders as a band heading with a count; 1234
    /// shows as "1,234" in the invariant culture.
    /// </summary>
    private RenderFragment RenderLine(GridLine<TRow> line) => line.Kind switch
    {
        GridLineKind.Row    => RenderRow(line.Row),
        GridLineKind.Member => RenderRow(line.Row, member: true),
        GridLineKind.Fold   => RenderFoldLine(line),
        GridLineKind.More   => RenderFoldMore(line),
        _                   => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dsg-band");
            builder.AddAttribute(2, "role", "row");
            // The band is marked outside only when OutsideOn is set and no Bands template is
            // given.
            builder.AddAttribute(3, "data-outside", OutsideOn && Bands == null ? "1" : null);
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", "dsg-band-t");
            builder.AddContent(6, line.Label);
            builder.CloseElement();
            builder.AddMarkupContent(7, "\r\n            ");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "dsg-count");
            builder.AddContent(10, line.Count.ToString("N0", CultureInfo.InvariantCulture));
            builder.CloseElement();
            builder.CloseElement();
        }
    };

    // The head row of a fold; a tap opens or shuts it.
    private RenderFragment RenderFoldLine(GridLine<TRow> line)
    {
        // Open state comes from _foldsOpen; the head takes its name from the first drawn column
        // and falls back to "This group".
        bool open = _foldsOpen.Contains(line.Fold);
        string name = Drawn.Count > 0 ? MenuValue(Drawn[0].Value(line.Row)) : null;
        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dsg-row");
            builder.AddAttribute(2, "role", "row");
            builder.AddAttribute(3, "style", "grid-template-columns:" + (Stacked ? RowTracks() : $"var(--dsg-tracks,{RowTracks()})"));
            builder.AddAttribute(4, "data-fold", open ? "open" : "shut");
            builder.AddAttribute(5, "data-click", "1");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleFold(line.Fold)));
            builder.AddEventPreventDefaultAttribute(7, "oncontextmenu", true);
            builder.AddContent(8, RenderCells(line.Row, line, name ?? "This group", open));
            builder.CloseElement();
        };
    }

    // The "and N more" line under an opened fold, with its show-all switch.
    private RenderFragment RenderFoldMore(GridLine<TRow> line)
    {
        // Once all members are shown, the "and N more" text is left out and the button reads "Show
        // fewer".
        bool all = _foldsAll.Contains(line.Fold);
        return builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dsg-fmore");
            builder.AddAttribute(2, "role", "row");
            if (!all)
            {
                builder.OpenElement(3, "span");
                builder.AddAttribute(4, "class", "dsg-fmore-t");
                builder.AddContent(5, "and " + line.Count.ToString("N0", CultureInfo.InvariantCulture) + " more");
                builder.CloseElement();
            }
            builder.OpenElement(6, "button");
            builder.AddAttribute(7, "type", "button");
            builder.AddAttribute(8, "class", "dsg-fall");
            // bool.ToString gives "True" or "False", so it is lowered to the form ARIA expects.
            builder.AddAttribute(9, "aria-expanded", all.ToString().ToLowerInvariant());
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleFoldAll(line.Fold)));
            builder.AddContent(11, all ? "Show fewer" : "Show all");
            builder.CloseElement();
            builder.CloseElement();
        };
    }

    // A column's own template, or its value with an optional second line under it.
    private static RenderFragment CellContent(GridColumn<TRow> column, TRow row)
    {
        // A column's own template wins over the default value and sub-line spans.
        if (column.Render != null)
            return column.Render(row);

        return builder =>
        {
            // The value is read when the fragment renders, not when it is built, and it also fills
            // the tooltip.
            string value = column.Value(row);
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "dsg-v");
            builder.AddAttribute(2, "title", value);
            builder.AddContent(3, value);
            builder.CloseElement();
            string sub = column.Sub?.Invoke(row);
            // The second line is only drawn when Sub is set and returns a non-empty string.
            if (!string.IsNullOrEmpty(sub))
            {
                builder.OpenElement(4, "span");
                builder.AddAttribute(5, "class", "dsg-k");
                builder.AddAttribute(6, "title", sub);
                builder.AddContent(7, sub);
                builder.CloseElement();
            }
        };
    }

    #endregion
}
