using Microsoft.AspNetCore.Components;
using EvtaRel.UI.Services.Diagnostics;

namespace EvtaRel.UI.Components;

/// <summary>
/// One column of a <see cref="DataGrid{TRow}"/>.
///
/// A column is interaction policy as much as layout, so the copy and
/// spreadsheet defaults below (<see cref="Sortable"/>,
/// <see cref="Copy"/>, <see cref="Export"/>) are on — turning one off is a
/// visible decision in the grid's markup.
/// </summary>
/// <typeparam name="TRow">The grid's row type.</typeparam>
public sealed class GridColumn<TRow>
{
    /// <summary>
    /// Reserved key of the record-id column
    /// (<see cref="GridColumn{TRow}.RecordId"/>).
    /// </summary>
    public const string RecordIdKey = "record-id";

    /// <summary>Stable identity — sort keys, filter targets, and the model's own key.</summary>
    public required string Key { get; init; }

    /// <summary>Header text.</summary>
    public required string Label { get; init; }

    /// <summary>CSS grid track text; <c>null</c> lets the engine fit the column to its content.</summary>
    public string? Width { get; init; }

    /// <summary>Distribution rank; <c>null</c> for an unranked column.</summary>
    public int? Rank { get; init; }

    /// <summary>Plain projection of a record's cell — copy, export and filter values.</summary>
    public required Func<TRow, string> Value { get; init; }

    /// <summary>Second line under the value, e.g. a job's type under its title.</summary>
    public Func<TRow, string?>? Sub { get; init; }

    /// <summary>Fragment form of the cell, for content that goes beyond text; falls back to plain text when omitted.</summary>
    public RenderFragment<TRow>? Render { get; init; }

    /// <summary>
    /// Whether the column takes part in filtering.
    /// </summary>
    public bool Filter { get; init; }

    /// <summary>
    /// Filter style; null leaves the choice to the grid.
    /// </summary>
    public GridFilterKind? FilterKind { get; init; }

    /// <summary>
    /// How the range filter reads RangeValue.
    /// </summary>
    public GridRangeKind RangeKind { get; init; }

    /// <summary>The single numeric value the range filter compares against.</summary>
    public Func<TRow, decimal?>? RangeValue { get; init; }

    /// <summary>
    /// Whether the column shows a total.
    /// </summary>
    public bool Sum { get; init; }

    /// <summary>
    /// Separate tallies that make up the total, when the column has several.
    /// </summary>
    public IReadOnlyList<GridSumPart<TRow>>? SumParts { get; init; }

    /// <summary>
    /// Whether the column comes first in the panel.
    /// </summary>
    public bool PanelFirst { get; init; }

    /// <summary>The per-row tally projection summed instead of what the column paints.</summary>
    public Func<TRow, decimal>? SumValue { get; init; }

    /// <summary>
    /// Shows the average instead of the sum.
    /// </summary>
    public bool Average { get; init; }

    /// <summary>
    /// Formats the tally; null leaves the grid's default.
    /// </summary>
    public Func<decimal, string>? SumFormat { get; init; }

    /// <summary>
    /// Text shown beside the tally.
    /// </summary>
    public string? SumLabel { get; init; }

    /// <summary>The column's total over the given records, where summing or averaging the cells would be wrong.</summary>
    public Func<IReadOnlyList<TRow>, string>? TotalOf { get; init; }

    /// <summary>
    /// Null leaves grouping to the grid's default.
    /// </summary>
    public bool? Groupable { get; init; }

    /// <summary>
    /// Field shown under the value as its second line.
    /// </summary>
    public GridSubField? SubField { get; init; }

    /// <summary>Alignment — <c>Right</c>/<c>Center</c>.</summary>
    public string? Align { get; init; }

    /// <summary>Cell tone — semantic colour, <c>muted</c> for low-emphasis text (an id).</summary>
    public string? Tone { get; init; }

    /// <summary>True when the cell's text is what it names — a number, ID, date or code.</summary>
    public bool Mono { get; init; }

    /// <summary>Whether the column starts hidden.</summary>
    public bool HiddenAtFirst { get; init; }

    /// <summary>The record-id column: numeric ids sort by value, anything else by its text.</summary>
    public static GridColumn<TRow> RecordId(Func<TRow, object> id, string label = "ID", bool sortable = true, bool idFilter = false) => new()
    {
        Sortable = sortable,
        FilterKind = idFilter ? GridFilterKind.Text : null,
        Key = RecordIdKey,
        Label = label,
        Width = "minmax(64px,max-content)",
        Value = r => OpenRecords.IdText(id(r)) ?? string.Empty,
        SortValue = r =>
        {
            // No id sorts first as an empty key.
            string? text = OpenRecords.IdText(id(r));
            if (text is null)
                return string.Empty;
            // Ids that are not all digits, or too long to pad, are prefixed with "~", which sorts
            // after every digit, so they land after the numeric ids, ordered by text.
            if (text.Length >= 20 || !text.All(char.IsAsciiDigit))
                return "~" + text;
            // Zero-padding to 20 makes text order match numeric order: "9" becomes 19 zeros then 9
            // and precedes "10".
            return text.PadLeft(20, '0');
        },
        Mono = true,
        Tone = "muted",
        HiddenAtFirst = true,
        Noun = "id",
    };

    /// <summary>
    /// Key used for sorting instead of Value; null sorts by the cell text.
    /// </summary>
    public Func<TRow, IComparable>? SortValue { get; init; }

    /// <summary>The record noun of the column — "id" for the record-id column.</summary>
    public string? Noun { get; init; }

    /// <summary>
    /// Custom text for the two sort directions.
    /// </summary>
    public (string, string)? SortLabels { get; init; }

    /// <summary>
    /// Text of the filter choice that selects everything.
    /// </summary>
    public string? AllLabel { get; init; }

    /// <summary>
    /// Filtering is applied by the server, not over the loaded records.
    /// </summary>
    public bool ServerFilter { get; init; }

    /// <summary>
    /// The column appears only as a filter, not as a grid column.
    /// </summary>
    public bool FilterOnly { get; init; }

    /// <summary>
    /// The column is exported even when it is hidden from the grid.
    /// </summary>
    public bool ExportAlways { get; init; }

    /// <summary>
    /// Filter panel section the column is listed under.
    /// </summary>
    public string? FilterSection { get; init; }

    /// <summary>
    /// Spreadsheet columns written in place of this column's single value.
    /// </summary>
    public IReadOnlyList<GridExportPart<TRow>>? ExportAs { get; init; }

    /// <summary>Whether the header offers the sort action at all.</summary>
    public bool Sortable { get; init; } = true;

    /// <summary>Whether the cell offers the copy action on hover.</summary>
    public bool Copy { get; init; } = true;

    /// <summary>Whether the column is included in worksheet export.</summary>
    public bool Export { get; init; } = true;
}
