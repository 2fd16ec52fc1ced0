using System.Globalization;
using System.Text;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Components;

/// <summary>
/// <b>Builds the one-sheet workbook a page offers for download.</b> A page says which columns belong in the
/// workbook and how each is laid out, while the sheet writer keeps numbers, styles and column widths in one
/// place. A sheet carries the title and caption the page shows above its rows.
/// </summary>
public static class XlsxSheet
{
    /// <summary>A worksheet column.</summary>
    /// <param name="label">The heading on the sheet.</param>
    public static GridExportPart<TRow> Column<TRow>(string label, Func<TRow, object?> value)
        => new(label, value, false, false, null);

    /// <summary>A money column, rounded to two decimal places. <paramref name="total"/> sums the column at the
    /// foot of the sheet.</summary>
    public static GridExportPart<TRow> Money<TRow>(string label, Func<TRow, decimal?> value, bool total = true)
        => new(
            label,
            row => value(row) is { } money ? Math.Round(money, 2) : null,
            true, total, null);

    /// <summary>A plain figure, not money: a usage charge, a quantity. <paramref name="twoPlaces"/> shows it with
    /// two decimal places. Always summed.</summary>
    public static GridExportPart<TRow> Figure<TRow>(string label, Func<TRow, decimal?> value, bool twoPlaces = false)
        => new(label, row => value(row), twoPlaces, true, null);

    /// <summary>A stored value as words: <c>AfterHours</c> → "After hours".</summary>
    public static string Words(Enum value)
    {
        // Every capital after the first letter becomes a space plus its lowercase form, so runs of
        // capitals split letter by letter: "ABC" gives "A b c".
        string name = value.ToString();
        StringBuilder words = new(name.Length + 4);
        for (int i = 0; i < name.Length; i++)
        {
            if (i > 0 && char.IsUpper(name[i]))
            {
                words.Append(' ').Append(char.ToLowerInvariant(name[i]));
            }
            else
            {
                words.Append(name[i]);
            }
        }
        return words.ToString();
    }

    /// <summary>
    /// One worksheet: the title with the row count, the caption the page shows, the column headings in a header
    /// row, the rows — numbers as numbers, dates as dates — and, when a column is summed, a totals row beneath
    /// with formulas Excel will recalculate. <paramref name="rows"/> is the rows the screen is showing, not the
    /// whole table.
    /// </summary>
    public static byte[] Build<TRow>(
        string title, string shown, string sheetName,
        IReadOnlyList<GridExportPart<TRow>> columns, IReadOnlyList<TRow> rows)
    {
        // Invariant culture keeps the separator fixed whatever the server culture: 1234 rows gives
        // "1,234 rows", and exactly one gives "1 row".
        string count = rows.Count.ToString("N0", CultureInfo.InvariantCulture) + (rows.Count == 1 ? " row" : " rows");
        List<IReadOnlyList<GridXlsxCell>> sheet =
        [
            [new GridXlsxCell(title + " — " + count, GridXlsxStyle.Title)],
            [new GridXlsxCell(string.IsNullOrWhiteSpace(shown) ? "Everything shown" : shown, GridXlsxStyle.Note)],
            [],
            [.. columns.Select(c => new GridXlsxCell(c.Label, GridXlsxStyle.Header))],
        ];
        // headRow counts the rows above the data: title, caption, blank and headings, so 4. It is
        // also the zero-based index of the first data row.
        int headRow = sheet.Count;
        foreach (TRow row in rows)
        {
            sheet.Add([.. columns.Select(c => CellFor(c, row))]);
        }
        // lastData is one past the last data row's zero-based index. With 3 rows, headRow is 4 and
        // lastData is 7, and the sum formula gets 5 and 7.
        int lastData = sheet.Count;
        // There is no totals row when nothing is shown, so no formula ever spans an empty range.
        if (columns.Any(c => c.Sum) && rows.Count > 0)
        {
            sheet.Add([]);
            // "Total" goes in the first column only when that column is not itself summed. Each
            // summed cell carries both the computed value and the formula, so it shows a figure
            // before Excel recalculates.
            sheet.Add([.. columns.Select((c, i) =>
                i == 0 && !c.Sum ? new GridXlsxCell("Total", GridXlsxStyle.Group)
                : c.Sum ? new GridXlsxCell(
                    Math.Round(rows.Sum(r => GridXlsx.Number(c.Value(r)) ?? 0m), 2),
                    c.TwoPlaces ? GridXlsxStyle.MoneyTwoPlaceBold : GridXlsxStyle.MoneyBold,
                    GridXlsx.SumFormula(i, headRow + 1, lastData))
                : new GridXlsxCell(null, GridXlsxStyle.Group))]);
        }
        // Wide enough for the heading and the widest value, between 8 and 48 characters.
        List<int> widths = [.. columns.Select((c, i) => Math.Max(8, Math.Min(48, Math.Max(c.Label.Length,
            sheet.Skip(headRow).Select(r => i < r.Count
                ? Convert.ToString(r[i]?.Value, CultureInfo.InvariantCulture)?.Length ?? 0
                : 0).DefaultIfEmpty(0).Max()) + 2)))];
        // headRow and lastData go to the writer too, so it knows where the headings and the data
        // end.
        return GridXlsx.Write(sheetName, sheet, headRow, widths, lastData);
    }

    /// <summary>A column's value for one row, ready for the workbook: a number stays a number (and keeps its two
    /// places), a date is written as a date, and free text that reads as a number is written as one.</summary>
    internal static GridXlsxCell CellFor<TRow>(GridExportPart<TRow> part, TRow row)
    {
        object? v = part.Value(row);
        bool twoPlaces = part.TwoPlaces;
        if (v is string text)
        {
            // Text that reads as an amount forces two places even in a column not declared that
            // way.
            v = GridXlsx.Typed(text, out bool amount);
            twoPlaces |= amount;
        }
        // A DateTime is turned into its stamp before the number check, so a date never gets a
        // number style.
        if (v is DateTime moment)
        {
            v = NzStamp.ToStamp(moment, "d MMM yyyy");
        }
        // Anything GridXlsx.Number cannot read as a number, including null, gets the plain style.
        return GridXlsx.Number(v) is not null
            ? new GridXlsxCell(v, twoPlaces ? GridXlsxStyle.MoneyTwoPlace : GridXlsxStyle.Money)
            : new GridXlsxCell(v, GridXlsxStyle.Plain);
    }
}
