using System.Globalization;
using System.Text.RegularExpressions;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// One line of the partner funder's results file, matched back to the
/// invoice line it answers.
/// </summary>
public sealed record FunderMatch(
    FunderResultRow Row,
    int? InvoiceLineId,
    string? Problem);

public static class FunderResultFile
{
    // The invoice number after `MOH` in the file's name. A letter and a
    // `-02` suffix are kept with it.
    private static readonly Regex NumberInName =
        new(@"MOH(?<n>\d+[A-Za-z]?(?:-\d+)?)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    // `…_20250414_23946_Results.csv`: the number that follows the date.
    private static readonly Regex NumberAfterDate =
        new(@"_\d{8}_(?<n>\d+[A-Za-z]?(?:-\d+)?)(?:_|\.|$)",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    public static string? InvoiceNumberFromFileName(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName)) return null;
        // Only the name is searched, so digits in a folder path are never read as the invoice
        // number.
        var name = Path.GetFileName(fileName);
        // The MOH form wins; the number after an eight-digit date is tried only when the name has
        // no MOH. For example, "MOH5481a-02.csv" gives "5481a-02".
        var match = NumberInName.Match(name);
        if (!match.Success) match = NumberAfterDate.Match(name);
        return match.Success ? match.Groups["n"].Value : null;
    }

    /// <summary>The columns this works from, under the names the funder uses.</summary>
    private static readonly string[] Required =
        ["Status", "NHI", "Service Start", "Service End", "Claimed Value", "Line ID", "Error Code"];

    /// <summary>
    /// Reads one of the funder's results files from its text.
    ///
    /// The file has no fixed shape: a preamble may come before the header,
    /// then the rows themselves. The header is the first row that names
    /// both the `Status` and the `NHI` columns, wherever the preamble left it.
    /// </summary>
    public static FunderResultParse Parse(string? content)
    {
        var p = new FunderResultParse();
        if (string.IsNullOrWhiteSpace(content))
        {
            p.Problems.Add("The file is empty.");
            return p;
        }

        // A leading byte order mark would otherwise stick to the first cell and hide a header that
        // starts there.
        var records = ReadCsv(content.TrimStart('\uFEFF'));

        // The first qualifying row is the header. A later row repeating the header has a non-blank
        // NHI cell, so it is read as data.
        var header = records.FindIndex(r =>
            r.Any(c => Is(c, "Status")) && r.Any(c => Is(c, "NHI")));
        if (header < 0)
        {
            p.Problems.Add(
                "This is not the funder's results file: no row names the Status and NHI columns.");
            return p;
        }

        var columns = records[header];

        // All missing required columns are reported together, not one at a time.
        var missing = Required.Where(r => Col(r) < 0).ToList();
        if (missing.Count > 0)
        {
            p.Problems.Add(
                $"The file has no {string.Join(", ", missing)} column{(missing.Count == 1 ? "" : "s")}, so its rows cannot be matched.");
            return p;
        }

        int Col(string name) => columns.FindIndex(c => Is(c, name));

        int status = Col("Status"), nhi = Col("NHI"), start = Col("Service Start");
        int end = Col("Service End"), claimed = Col("Claimed Value"), lineId = Col("Line ID");
        // Number of Units, Name and Amount Paid are optional. Col gives -1 for them, Cell then
        // yields an empty string, and that parses to null.
        int errorCode = Col("Error Code"), units = Col("Number of Units");
        int funderName = Col("Name"), amountPaid = Col("Amount Paid");

        // Rows may be shorter than the header, and a missing cell reads as empty rather than
        // throwing.
        string Cell(int col, List<string> row) =>
            col >= 0 && col < row.Count ? row[col].Trim() : string.Empty;

        for (var i = header + 1; i < records.Count; i++)
        {
            var row = records[i];

            // A line with no NHI is not a result line.
            if (string.IsNullOrWhiteSpace(Cell(nhi, row))) continue;

            // Row counts parsed records from 1, preamble included. A quoted cell holding a line
            // break makes it differ from the physical line in the file.
            p.Rows.Add(new FunderResultRow(
                RowNumber: i + 1,
                LineId: int.TryParse(Cell(lineId, row), NumberStyles.Integer, CultureInfo.InvariantCulture, out var id)
                    ? id : null,
                Nhi: Cell(nhi, row),
                Name: Cell(funderName, row) is { Length: > 0 } n ? n : null,
                Start: Date(Cell(start, row)),
                End: Date(Cell(end, row)),
                Units: Money(Cell(units, row)),
                Claimed: Money(Cell(claimed, row)),
                Status: Cell(status, row),
                ErrorCode: Cell(errorCode, row) is { Length: > 0 } cd ? cd : null,
                AmountPaid: Money(Cell(amountPaid, row))));
        }

        // This is reached only when a header was found, so the file has a header but every later
        // record lacked an NHI.
        if (p.Rows.Count == 0)
            p.Problems.Add("The file has a header but no lines.");

        return p;
    }

    /// <summary>
    /// Matches the rows of a file to the invoice's lines.
    ///
    /// A row goes to the line its Line ID names, but only if the NHI, the
    /// two dates and the amount say the same thing and no other row has
    /// taken that line. The rows that fail that are offered the free lines
    /// whose NHI, dates and amount all agree, and when exactly one does,
    /// that is the line. A row matching two lines has answered nothing for
    /// either, and says so.
    /// </summary>
    public static List<FunderMatch> Match(IReadOnlyList<FunderResultRow> rows, IReadOnlyList<FunderMatchLine> lines)
    {
        // ToDictionary throws when two lines share an ExportNumber, so export numbers must be
        // unique.
        var byId = lines.ToDictionary(l => l.ExportNumber);
        var taken = new HashSet<int>();
        var results = new List<FunderMatch>();

        foreach (var row in rows)
        {
            FunderMatchLine? match = null;
            string? problem = null;

            // A named line is used only while it is still free. Otherwise the row falls through to
            // the search below.
            if (row.LineId is int id && byId.TryGetValue(id, out var named) && Agrees(row, named)
                && !taken.Contains(named.InvoiceLineId))
            {
                match = named;
            }
            else
            {
                // Rows are handled in file order, so an earlier row claims a line before a later
                // one can.
                var candidates = lines.Where(l => Agrees(row, l) && !taken.Contains(l.InvoiceLineId)).ToList();
                if (candidates.Count == 1) match = candidates[0];
                else if (candidates.Count > 1)
                    problem = $"{candidates.Count} lines have this NHI, these dates and this amount, so which it answers cannot be told.";
                else if (lines.Any(l => Agrees(row, l)))
                    problem = "Another row in the file already answers the only line it fits.";
                else
                    problem = "No line on the invoice has this NHI, these dates and this amount.";
            }

            // A row with a problem claims no line.
            if (match != null) taken.Add(match.InvoiceLineId);
            results.Add(new FunderMatch(row, match?.InvoiceLineId, problem));
        }

        return results;
    }

    // The same NHI, the same start and end dates, and the same claimed amount.
    private static bool Agrees(FunderResultRow row, FunderMatchLine line)
    {
        // Two null NHIs compare equal here.
        if (!string.Equals(row.Nhi?.Trim(), line.Nhi?.Trim(), StringComparison.OrdinalIgnoreCase)) return false;
        // A row with a missing date never equals a line date, so it never agrees.
        if (row.Start?.Date != line.Start.Date || row.End?.Date != line.End.Date) return false;
        // Decimal equality ignores scale, so 100.00 equals 100.
        return row.Claimed is decimal amount && amount == line.Amount;
    }

    /// <summary>
    /// Runs of whitespace collapse to one space, including a line break inside a quoted header
    /// cell, so "Service  Start" still matches.
    /// </summary>
    private static bool Is(string cell, string name) =>
        string.Equals(Regex.Replace(cell, @"\s+", " ").Trim(), name, StringComparison.OrdinalIgnoreCase);

    private static DateTime? Date(string text)
    {
        // Dates are read day first only. 04/14/2025 fails and gives null rather than a wrong date.
        if (!DateTime.TryParseExact(
                text,
                ["dd/MM/yyyy", "d/MM/yyyy", "d/M/yyyy", "dd/MM/yy", "yyyy-MM-dd"],
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
            return null;
        return value.Date;
    }

    /// <summary>
    /// Thousands separators and "$" are removed first, so "$1,234.50" gives 1234.50. A leading
    /// minus sign is accepted.
    /// </summary>
    private static decimal? Money(string text) =>
        decimal.TryParse(text.Replace(",", string.Empty).Replace("$", string.Empty).Trim(),
            NumberStyles.Number, CultureInfo.InvariantCulture, out var value)
            ? value
            : null;

    /// <summary>
    /// Reads comma-separated text into rows of cells.
    ///
    /// A quoted cell can hold a comma or a line break, and `""` inside one
    /// is one quote: the funder's commentary is written that way, and a
    /// split on commas alone reads a sentence as columns.
    /// </summary>
    private static List<List<string>> ReadCsv(string text)
    {
        var rows = new List<List<string>>();
        var row = new List<string>();
        var cell = new System.Text.StringBuilder();
        bool quoted = false;

        for (var i = 0; i < text.Length; i++)
        {
            var c = text[i];

            // Inside quotes, everything but a quote is kept as is, including commas, \r and \n.
            if (quoted)
            {
                if (c == '"')
                {
                    if (i + 1 < text.Length && text[i + 1] == '"') { cell.Append('"'); i++; }
                    else quoted = false;
                }
                else cell.Append(c);
                continue;
            }

            switch (c)
            {
            // Outside quotes, \r is dropped, so CRLF and LF both end a row.
            case '\r': break;
            // A quote opens quoting anywhere in an unquoted cell, not only at its start.
            case '"': quoted = true; break;
            case ',': row.Add(cell.ToString()); cell.Clear(); break;
            // A blank line becomes a row with one empty cell, which Parse skips because it has no
            // NHI.
            case '\n': row.Add(cell.ToString()); cell.Clear(); rows.Add(row); row = []; break;
            default: cell.Append(c); break;
            }
        }

        // A last row with no trailing newline is still kept, and a trailing newline adds no empty
        // row.
        if (cell.Length > 0 || row.Count > 0)
        {
            row.Add(cell.ToString());
            rows.Add(row);
        }
        return rows;
    }
}
