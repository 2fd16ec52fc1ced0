using System.Text;

namespace EvtaRel.UI.Components;

/// <summary>Putting a grid on the clipboard "as text" keeps what you see — shown columns, tidy cells — and drops the rest.</summary>
public static class GridCopy
{
    public const string Empty = "—";

    public const string NothingApplied = "no filters applied";

    /// <summary>No cell is allowed to widen a column past this.</summary>
    public const int AlignCap = 48;

    /// <summary>
    /// Hidden columns and those marked not to copy are dropped here, so the header and every row
    /// are built from the same list and line up.
    /// </summary>
    public static List<GridColumn<TRow>> Columns<TRow>(IEnumerable<GridColumn<TRow>> columns) => [.. columns.Where(c => c.Copy)];

    /// <summary>A cell, written out: the main value and, when there is one, the second thing in brackets. A cell with no value at all is <see cref="Empty"/> rather than nothing, so the columns stay lined up.</summary>
    public static string Cell<TRow>(GridColumn<TRow> column, TRow row)
    {
        // Line breaks and tabs inside a value are turned into spaces, since one cell must stay on
        // one line of the copied text.
        var main = Flat(column.Value(row));
        var sub = column.Sub is null ? string.Empty : Flat(column.Sub(row));

        var shown = main.Length == 0 ? Empty : main;
        return sub.Length == 0 ? shown : $"{shown} ({sub})";
    }

    /// <summary>A heading that is true of the text itself — "Grid of projects — 3 of 3" — rather than of whatever happens to be on screen.</summary>
    public static string Heading(string title, int copied, int total, Func<int, string> count) => $"{title} — {copied} of {count(total)}";

    public static string Applied(IReadOnlyList<string> parts) => parts.Count == 0 ? NothingApplied : string.Join(" · ", parts);

    public static string Filtered(string noun, IEnumerable<string> values) => $"filtered by {noun}: {string.Join(", ", values)}";

    /// <summary>A multi-pick filter's value: the word that says it keeps them or leaves them out, and the values themselves.</summary>
    public static string Filtered(string noun, IReadOnlyList<string> values, bool leftOut) => $"filtered by {noun}: {GridRules.PickedWords(values, leftOut)}";

    public static string Searched(string query) => $"searched for “{query.Trim()}”";

    public static string Grouped(string noun) => $"grouped by {noun}";

    /// <summary>The copied columns of the given rows; with a group label, each row's group comes first as a column of its own.</summary>
    public static string Text<TRow>(string heading, IReadOnlyList<string> applied, IEnumerable<GridColumn<TRow>> columns, IEnumerable<(string Group, TRow Row)> rows, string? groupLabel = null)
    {
        var shown = Columns(columns);
        var grouped = groupLabel is not null;

        var header = new List<string>();
        if (grouped)
        {
            header.Add(Flat(groupLabel));
        }
        header.AddRange(shown.Select(c => Flat(c.Label)));

        var body = new List<IReadOnlyList<string>>();
        foreach (var (group, row) in rows)
        {
            var cells = new List<string>();
            if (grouped)
            {
                // A row with no group still gets a cell, so the columns after it keep their place.
                cells.Add(string.IsNullOrEmpty(group) ? Empty : Flat(group));
            }
            cells.AddRange(shown.Select(c => Cell(c, row)));
            body.Add(cells);
        }

        return Text(heading, applied, header, body);
    }

    /// <summary>The heading, the applied filters, then the header, a rule and the rows, lined up in columns.</summary>
    public static string Text(string heading, IReadOnlyList<string> applied, IReadOnlyList<string> header, IReadOnlyList<IReadOnlyList<string>> body)
    {
        // each column as wide as its widest cell, capped so one long value cannot push the rest out
        var widths = header.Select((h, i) => Math.Min(AlignCap, body.Select(r => r[i].Length).Prepend(h.Length).Max())).ToList();

        var sb = new StringBuilder();
        sb.Append(Flat(heading)).Append('\n');
        sb.Append(Applied(applied)).Append('\n');
        sb.Append('\n');
        sb.Append(Line(header, widths)).Append('\n');
        // The rule under the header is one line of box-drawing dashes per column, each as wide as
        // that column.
        sb.Append(Line([.. widths.Select(w => new string('─', w))], widths));
        foreach (var row in body)
        {
            sb.Append('\n').Append(Line(row, widths));
        }

        return sb.ToString();

        static string Line(IReadOnlyList<string> cells, IReadOnlyList<int> widths)
        {
            var line = new StringBuilder();
            for (var i = 0; i < cells.Count; i++)
            {
                if (i == cells.Count - 1)
                {
                    // Leaving the last cell unpadded, and trimming the line, means no line ends in
                    // trailing spaces.
                    line.Append(cells[i]); // the last cell is never padded
                }
                else
                {
                    line.Append(Pad(cells[i], widths[i]));
                }
            }

            return line.ToString().TrimEnd();

            // A cell at or past its width still gets two spaces, so an over-long value runs on but
            // is never glued to the next cell.
            static string Pad(string cell, int width) => cell.Length >= width ? cell + "  " : cell.PadRight(width + 2);
        }
    }

    private static string Flat(string? s) => string.IsNullOrEmpty(s)
        ? string.Empty
        : s.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ').Replace('\t', ' ').Trim();
}
