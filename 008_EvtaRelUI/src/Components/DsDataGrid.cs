using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

/// <summary>
/// The host's data grid: rows come in, get a free-text search, filters and toggleable sorts,
/// and ticked rows go out to the host.
/// </summary>
/// <typeparam name="TRow">The row type.</typeparam>
public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
{
	private List<Field> ScopeFields => IsFull && Scopes is { } scopes
		? scopes.Select(k => Fields.FirstOrDefault(f => f.Key == k)).OfType<Field>().ToList()
		: new List<Field>();

	private Func<TRow, string> TileValue
	{
		get
		{
			var tiles = Tiles;
			if (tiles is null)
				return null;
			return Fields.FirstOrDefault(f => f.Key == tiles.Column)?.Value ?? tiles.Value;
		}
	}

	private string TileGroupLabel
	{
		get
		{
			var tiles = Tiles;
			if (tiles is null)
				return string.Empty;
			return tiles.Label ?? Fields.FirstOrDefault(f => f.Key == tiles.Column)?.Label ?? string.Empty;
		}
	}

	private IReadOnlyList<GridTile> TileList
	{
		get
		{
			// Touching Shown first refreshes its cache and the derived state tied to it, so the
			// tiles count against current settings.
			_ = Shown;
			var tiles = Tiles;
			if (tiles is null)
				return null;
			var value = TileValue;
			if (value is null)
				return null;
			return GridToolbarRules.Tiles(OptionRows ?? Rows, _preTile, value, tiles);
		}
	}

	private IEnumerable<string> ValuesOf(Field field)
		=> (OptionRows ?? Rows).Select(r => field.Value(r) ?? string.Empty)
			.Where(v => v.Length > 0)
			.Distinct(StringComparer.Ordinal);

	private void PickTile(string value)
	{
		// Resetting the overflow list and page happens even on a repeat pick, but the callbacks
		// fire only on a real change.
		var changed = _tile != value;
		_tile = value;
		_moreOpen = false;
		_moreFind = string.Empty;
		_localPage = 1;
		if (changed && OnTileChange.HasDelegate)
			_ = OnTileChange.InvokeAsync(value);
		if (changed)
			Tiles?.OnChange?.Invoke(value);
	}

	private void PickScope(string key, string value)
	{
		// An empty value means "all", so the scope is removed rather than stored as a blank pick.
		if (value.Length == 0)
			_scopePicks.Remove(key);
		else
			_scopePicks[key] = value;
		_localPage = 1;
	}

	/// <summary>
	/// Ticking needs all three: a rule for which rows may be ticked, a host listening for changes,
	/// and a key to identify rows.
	/// </summary>
	private bool Selecting => Selectable is not null && SelectedKeysChanged.HasDelegate && RowKey is not null;

	private IReadOnlyCollection<object> SelKeys => SelectedKeys ?? Array.Empty<object>();

	private HashSet<object> SelSet
	{
		get
		{
			// With no keys from the host, an empty set is reused and a filled one replaced, so
			// stale ticks never survive the host clearing its selection.
			if (SelectedKeys is null)
				return _selSet.Count == 0 ? _selSet : _selSet = new HashSet<object>();
			// The set is rebuilt only when the host passes a different collection instance;
			// mutating the same collection in place is not picked up.
			if (!ReferenceEquals(_selOf, SelectedKeys))
			{
				_selOf = SelectedKeys;
				_selSet = new HashSet<object>();
				foreach (var key in SelectedKeys)
					_selSet.Add(key);
			}
			return _selSet;
		}
	}

	private bool CanSelect(TRow row) => Selectable?.Invoke(row) == true;
	private bool IsTicked(TRow row) => RowKey is not null && SelSet.Contains(RowKey(row));

	/// <summary>
	/// Only rows the host allows are pooled, so "tick all" never ticks a row CanSelect refuses.
	/// </summary>
	private List<object> SelectPool(IReadOnlyList<TRow> shown) => shown.Where(CanSelect).Select(r => RowKey(r)).ToList();

	private Task ToggleRowTick(TRow row)
		=> SelectedKeysChanged.InvokeAsync(GridRules.Toggle(SelKeys, RowKey(row)));

	private Task ToggleAllTicks()
		=> SelectedKeysChanged.InvokeAsync(GridRules.ToggleAll(SelKeys, SelectPool(Shown)));

	/// <summary>What the grid is showing right now, after scope and find and the rest, before the
	/// rows are cut into pages.</summary>
	public IReadOnlyList<TRow> ShownRows() => Shown;

	private RenderFragment TickBox(bool on, bool mixed) => __builder2 =>
	{
		__builder2.OpenElement(1232, "span");
		__builder2.AddAttribute(1233, "class", "dsg-box");
		__builder2.AddAttribute(1234, "data-on", on ? "1" : null);
		__builder2.AddAttribute(1235, "data-mixed", mixed ? "1" : null);
		__builder2.AddAttribute(1236, "aria-hidden", "true");
		if (mixed)
			__builder2.AddMarkupContent(1237, "<span class=\"dsg-boxbar\"></span>");
		else if (on)
			__builder2.AddContent(1238, "✓");
		__builder2.CloseElement();
	};

	private List<Field> SortFields => GridRules.PanelOrder(
		Fields.Where(f => f.Sortable && (f.OwnsHeader || !ServerSort)),
		static f => f.PanelFirst);

	private List<Field> GroupFields
	{
		get
		{
			IReadOnlyList<TRow> pool = OptionRows ?? Rows;
			// Cached per pool instance, because Groupable scans every row; a new Rows or
			// OptionRows reference forces a rescan.
			if (_groupFields is not null && ReferenceEquals(_groupPool, pool))
				return _groupFields;
			_groupPool = pool;
			_groupFields = GridRules.PanelOrder(
				Fields.Where(f => Groupable(f, pool) || f.Key == _group),
				static f => f.PanelFirst);
			return _groupFields;
		}
	}

	private bool Groupable(Field field, IReadOnlyList<TRow> pool)
	{
		if (field.Groupable is { } explicitAnswer)
			return explicitAnswer;
		// When paging is left to the host and no option rows are given, the pool is only one page,
		// too little to judge repetition, so grouping is not offered by inference.
		if (OnPage.HasDelegate && OptionRows is null)
			return false;
		var seen = new HashSet<string>(StringComparer.Ordinal);
		int longest = 0;
		foreach (var row in pool)
		{
			var text = field.Value(row) ?? string.Empty;
			seen.Add(text);
			if (text.Length > longest)
				longest = text.Length;
		}
		return GridRules.Repeats(pool.Count, seen.Count, longest);
	}

	// A value in a deeper layer is still a hit, so searching reveals the row rather than
	// stranding it halfway down a column it does not match.
	private bool Matches(TRow row, string needle)
		=> Columns.Any(c => c.Value(row).Contains(needle, StringComparison.OrdinalIgnoreCase)
			|| (c.Sub?.Invoke(row) ?? string.Empty).Contains(needle, StringComparison.OrdinalIgnoreCase));

	private Field FieldFor(string key)
	{
		// An unknown key gets a blank field rather than failing.
		return Fields.FirstOrDefault(f => f.Key == key) ?? new Field(key, key, _ => string.Empty,
			null, false, null, null, null, true, null, null, true, GridRangeKind.Date, null, false, false, null);
	}

	private List<string> Picked(string key)
		=> _picks.TryGetValue(key, out var list) ? list : new List<string>();

	// Filter order is the user's: raising a field's count should reorder nothing.
	private List<string> ActiveFilterKeys => _picks.Where(p => p.Value.Count > 0).Select(static p => p.Key).ToList();
	private List<string> ActiveRangeKeys => _ranges
		.Where(static p => !string.IsNullOrEmpty(p.Value.From) || !string.IsNullOrEmpty(p.Value.To))
		.Select(static p => p.Key).ToList();
	private int AppliedFilterCount => ActiveFilterKeys.Count + ActiveRangeKeys.Count;

	private static decimal? RangeValueOf(Field column, TRow row)
	{
		if (column.RangeValue is { } range)
			return range(row);
		var value = column.SortValue?.Invoke(row);
		if (value is int integer) return integer;
		if (value is long number) return number;
		// Converting a double outside the decimal range throws an OverflowException.
		if (value is double real) return (decimal)real;
		if (value is decimal exact) return exact;
		return null;
	}

	private string RangeFrom(string key)
		=> _ranges.TryGetValue(key, out var range) ? range.From : null;

	private string RangeTo(string key)
		=> _ranges.TryGetValue(key, out var range) ? range.To : null;

	private bool RangeApplied(string key)
		=> !string.IsNullOrEmpty(RangeFrom(key)) || !string.IsNullOrEmpty(RangeTo(key));

	private void SetRangeFrom(string key, string value)
	{
		_ranges[key] = (RangeInput(key, value), RangeTo(key));
		ResetPage();
	}

	private void SetRangeTo(string key, string value)
	{
		_ranges[key] = (RangeFrom(key), RangeInput(key, value));
		ResetPage();
	}

	// A time bound is kept as hour and minute, the shape it is compared in.
	private string RangeInput(string key, string value)
		=> FieldFor(key).RangeKind == GridRangeKind.Time ? TimeFieldText.HourMinute(value) : value;

	private void ClearRange(string key)
	{
		_ranges.Remove(key);
		ResetPage();
	}

	// The input type of the box that edits a bound, by the field's range kind.
	private static string RangeInputType(Field column) => column.RangeKind switch
	{
		GridRangeKind.Number => "number",
		GridRangeKind.Time => "time",
		_ => "date"
	};

	private string PickerQuery(string key)
		=> _pickerQuery.TryGetValue(key, out var query) ? query : string.Empty;

	/// <summary>The value rows the sheet offers for one column: picked values rank first, then the
	/// most frequent; an idle list shows eight with the rest behind their tally, while a search
	/// or an opened list shows them all.</summary>
	private (List<(string Value, int Count)> Options, int Overflow, string Find, int TotalMatching) SheetOptions(Field column, string sheetTerm)
	{
		var picker = PickerQuery(column.Key).Trim();
		// A term that names the column's label picks the section, not its values, so the list is
		// not narrowed by it; a term typed into the column's own picker always wins.
		var term = picker.Length > 0
			? picker
			: LabelHit(column, sheetTerm) ? string.Empty : sheetTerm;
		var applied = Picked(column.Key);
		var options = OptionsFor(column);
		var ranked = options.OrderByDescending(o => applied.Contains(o.Value)).ThenByDescending(o => o.Count)
			.Where(o => term.Length == 0 || o.Value.Contains(term, StringComparison.OrdinalIgnoreCase))
			.ToList();
		if (_openAll.Contains(column.Key) || term.Length > 0 || ranked.Count <= 8)
			return (ranked, 0, term, options.Count);
		// Applied values survive the cap: hiding a pick the tally still counts would leave
		// the user with a filter and nothing on the sheet to undo it.
		var visible = ranked.Where((o, i) => i < 8 || applied.Contains(o.Value)).ToList();
		return (visible, ranked.Count - visible.Count, term, options.Count);
	}

	private static bool LabelHit(Field column, string term)
		=> term.Length > 0 && column.Label.Contains(term, StringComparison.OrdinalIgnoreCase);

	/// <summary>True while a query names the filter — by its label or by a value it offers.</summary>
	private bool FilterHits(Field column, string term)
		=> term.Length == 0 || LabelHit(column, term)
			// A range is one shape and its bound is no vocabulary, so it answers only to a hit on its label.
			|| (column.Kind != GridFilterKind.Range && OptionsFor(column).Any(o => o.Value.Contains(term, StringComparison.OrdinalIgnoreCase)));

	private bool FilterOn(Field column)
		=> column.Kind == GridFilterKind.Range ? RangeApplied(column.Key) : Picked(column.Key).Count > 0;

	private bool FilterOpen(Field column, string term)
		=> _openSec.TryGetValue(column.Key, out var open) ? open : term.Length > 0 && !LabelHit(column, term);

	/// <summary>What a sheet group names while its sections are shut. Left out of the set is
	/// said outright: a group can be entirely deselected, and a label that still read "All…"
	/// there would promise the opposite of the filter.</summary>
	private string FilterSummary(Field column)
	{
		if (column.Kind == GridFilterKind.Range)
			return RangeApplied(column.Key)
				? GridRules.RangeSentence(column.RangeKind, RangeFrom(column.Key), RangeTo(column.Key))
				: "Any";
		var applied = Picked(column.Key);
		return applied.Count > 0 ? GridRules.PickedWords(applied, IsLeftOut(column.Key)) : column.AllLabel ?? "Any";
	}

	/// <summary>The sheet's filters for one reading of the find, in the rendered order.</summary>
	private List<(string Title, List<Field> Fields)> SheetSectionsFor(string term)
		=> GridRules.SheetSections(
			FilterFields.Where(f => FilterHits(f, term)),
			static f => f.Section,
			FilterSections);

	private static decimal SumOf(IEnumerable<TRow> rows, GridColumn<TRow> column)
		=> column.SumValue is not null ? rows.Sum(column.SumValue) : 0;

	private static string SumText(GridColumn<TRow> column, decimal total)
		=> column.SumFormat is not null ? column.SumFormat(total) : total.ToString("N2", System.Globalization.CultureInfo.InvariantCulture);

	private List<GridColumn<TRow>> SumColumns => Columns.Where(c => c.Sum).ToList();

	private List<GridColumn<TRow>> GroupTotalColumns => Columns.Where(c => c.Sum || c.TotalOf is not null).ToList();

	private string GroupTotals(IReadOnlyList<TRow> rows) => string.Join(" · ", GroupTotalColumns
		.Select(c => c.TotalOf is { } total ? total(rows) : SumText(c, SumOf(rows, c)))
		.Where(t => !string.IsNullOrEmpty(t)));

	private List<GridColumn<TRow>> AggregateColumns => Columns
		.Where(c => c.Sum || c.Average || c.TotalOf is not null).ToList();

	/// <summary>Every figure an aggregate column shows for the shown rows: its sum, split into
	/// its parts where it has them, otherwise the host's total, and the average where asked.</summary>
	private List<string> AggregateFigures(GridColumn<TRow> column, IReadOnlyList<TRow> shown)
	{
		var figures = new List<string>();
		if (column.Sum)
		{
			var parts = column.SumParts;
			if (parts is not null && parts.Count > 0)
				figures.AddRange(parts.Select(p => p.Label + " " + SumText(column, shown.Sum(p.Value))));
			else
				figures.Add((column.SumLabel ?? column.Label) + " " + SumText(column, SumOf(shown, column)));
		}
		else
		{
			var total = column.TotalOf?.Invoke(shown);
			if (!string.IsNullOrEmpty(total))
				figures.Add((column.SumLabel ?? column.Label) + " " + total);
		}
		// Skipped on no rows to avoid dividing by zero. Beside a sum the label is already shown,
		// so only "avg" is added.
		if (column.Average && shown.Count > 0)
			figures.Add((column.Sum ? "avg " : (column.SumLabel ?? column.Label) + " avg ")
				+ SumText(column, SumOf(shown, column) / shown.Count));
		return figures;
	}

	private List<string> AllAggregateFigures(IReadOnlyList<TRow> shown) => AggregateColumns
		.SelectMany(c => AggregateFigures(c, shown)).ToList();

	private List<TRow> Shown
	{
		get
		{
			var key = ShownKey();
			// Rebuilding the list also drops _buckets, which are derived from the old rows and
			// would otherwise outlive them.
			if (_shown is null || _shownKey != key)
			{
				_shown = ComputeShown(null);
				_shownKey = key;
				_buckets = null;
			}
			return _shown;
		}
	}

	private string TileAndScopes()
		=> _tile + "\u001F" + string.Join('\u001F', _scopePicks
			.OrderBy(p => p.Key, StringComparer.Ordinal)
			.Select(p => p.Key + "=" + p.Value));

	/// <summary>
	/// The cache key for Shown: every setting that changes which rows show or their order goes in,
	/// separated by control characters so adjacent parts cannot run together. Keys are sorted
	/// ordinally so the same picks in a different dictionary order give the same key. The query is
	/// left out under server search, since then the server, not this grid, applies it.
	/// </summary>
	private string ShownKey()
	{
		var key = new StringBuilder();
		key.Append(ServerSearch ? string.Empty : _query.Trim()).Append('\u001E')
			.Append(_sort).Append('\u001E')
			.Append(_then).Append('\u001E')
			.Append(ServerSort).Append(ServerSearch).Append('\u001E')
			.Append(TileAndScopes());
		foreach (var (field, values) in _picks.Where(p => p.Value.Count > 0).OrderBy(p => p.Key, StringComparer.Ordinal))
			key.Append('\u001E').Append(field).Append(IsLeftOut(field) ? '!' : '\u001F').AppendJoin('\u001F', values);
		foreach (var (field, (from, to)) in _ranges.OrderBy(r => r.Key, StringComparer.Ordinal))
			key.Append('\u001E').Append(field).Append('\u001F').Append(from).Append('\u001F').Append(to);
		return key.ToString();
	}
}
