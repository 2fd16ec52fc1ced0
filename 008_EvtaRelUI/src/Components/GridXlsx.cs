/*
 * Turns grid rows into a one-sheet .xlsx byte array by writing each package part as an XML string
 * into an in-memory ZipArchive. Number and Typed share Read, which decides whether text is a
 * number and whether it looked like money. Cell uses Number to choose between numeric, boolean and
 * inline-text cells. SumFormula and Write both name columns through Letters, so callers' formulas
 * match the references written here. A cell's style index is its position in the Styles cellXfs
 * list, so the GridXlsxStyle enum and that list must stay in the same order.
 */
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security;
using System.Text;

namespace EvtaRel.UI.Components;

/// <summary>
/// The workbook writer the grids and sheets share: reads cell text as numbers, builds sum
/// formulas, names the file, and writes one styled worksheet as an .xlsx (Office Open XML in a
/// zip), with no client library.
/// </summary>
public static class GridXlsx
{
    /// <summary>
    /// Invariant culture makes "." the decimal point and "," the thousands separator whatever the
    /// machine's culture, both when reading text and when writing values.
    /// </summary>
    private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

    /// <summary>A value as a number: numbers as they are, text that reads as one ("$1,234.50",
    /// "-12"), otherwise null. Text with a leading zero ("021 …", "0042") stays text.</summary>
    public static decimal? Number(object? value) => value switch
    {
        null => null,
        decimal d => d,
        int or long or short or byte or uint or ulong or ushort => Convert.ToDecimal(value, Invariant),
        double or float => Convert.ToDouble(value, Invariant) is var x && double.IsFinite(x) ? (decimal)x : null,
        string text => Read(text, out _),
        _ => null,
    };

    /// <summary>Text that reads as a number becomes a decimal; <paramref name="amount"/> says it was
    /// written as money (a dollar sign or exactly two decimal places). Other text comes back as it is.</summary>
    public static object Typed(string text, out bool amount)
    {
        // A parsed number comes back boxed as a decimal. Text that Read rejects comes back as the
        // same string, so callers tell the two cases apart by type.
        return Read(text, out amount) is { } number ? number : text;
    }

    private static decimal? Read(string text, out bool amount)
    {
        // amount is cleared first so that every early return reports not-money.
        amount = false;
        string t = text?.Trim() ?? "";
        if (t.Length == 0) return null;
        // Negative means a leading minus, or parentheses around the whole text. Trace
        // "($1,234.50)": negative is true, the body is "$1,234.50", dollar is true, and the body
        // becomes "1,234.50". The dot is at index 5 of 8 characters, so 8-5-1 = 2 places. amount
        // is true and the result is -1234.50.
        bool negative = t.StartsWith('-') || (t.StartsWith('(') && t.EndsWith(')'));
        // Trim removes every leading and trailing minus, parenthesis and space, but none inside
        // the text.
        string body = t.Trim('-', '(', ')', ' ');
        bool dollar = body.StartsWith('$');
        body = body.TrimStart('$');
        // A zero followed by a digit keeps text such as "0042" as text, so its zeros survive.
        // "0.5" and a lone "0" still pass, because the character after the zero is not a digit or
        // there is none.
        if (body.Length > 1 && body[0] == '0' && char.IsDigit(body[1])) return null;
        // Only digits, commas and dots may remain, so "1e5", "+5" and "5%" stay text.
        if (body.Length == 0 || !body.All(c => char.IsDigit(c) || c == ',' || c == '.')) return null;
        // Text made of the allowed characters can still fail here, for example "1.2.3". It then
        // stays text.
        if (!decimal.TryParse(body, NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint, Invariant, out decimal n))
            return null;
        int dot = body.IndexOf('.');
        // Money means a dollar sign or exactly two places after the dot. "12.50" and "$12" count
        // as money; "12.5" and "12" do not.
        amount = dollar || (dot >= 0 && body.Length - dot - 1 == 2);
        return negative ? -n : n;
    }

    /// <summary>A sum of one column over one-based rows <paramref name="first"/> to <paramref name="last"/>.
    /// A grouped sheet sums with SUBTOTAL, so the band subtotals inside the range are not counted twice.</summary>
    public static string SumFormula(int col, int first, int last, bool grouped = false)
    {
        // col is zero-based and rows are one-based. Example: col 0 and rows 2 to 10 give "A2:A10",
        // so the grouped form is SUBTOTAL over A2:A10.
        string range = $"{Letters(col)}{first}:{Letters(col)}{last}";
        return grouped ? $"SUBTOTAL(9,{range})" : $"SUM({range})";
    }

    /// <summary>A file name for the workbook: characters a file system refuses become spaces.</summary>
    public static string FileName(string title)
    {
        // The Windows-invalid characters are listed explicitly, so the name comes out the same on
        // servers whose own invalid set is smaller.
        char[] bad = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
        // Splitting on the bad characters, dropping empty pieces and joining with single spaces
        // collapses runs. "Q1/Q2: report" becomes "Q1 Q2 report".
        string name = string.Join(" ", (title ?? "").Split(bad, StringSplitOptions.RemoveEmptyEntries)).Trim();
        // A title with nothing left after cleaning gives "Export.xlsx".
        return (name.Length == 0 ? "Export" : name) + ".xlsx";
    }

    /// <summary>
    /// One worksheet as an .xlsx. <paramref name="headRow"/> is the number of rows above the data
    /// (the heading row is row <paramref name="headRow"/>): the rows above the data stay frozen.
    /// A <paramref name="lastRow"/> above zero puts a filter over the headings and the data down to it.
    /// </summary>
    public static byte[] Write(string sheetName, IReadOnlyList<IReadOnlyList<GridXlsxCell>> rows, int headRow,
        IReadOnlyList<int> widths, int lastRow)
    {
        var sheet = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
            + "<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">");
        // ySplit freezes the top headRow rows, and topLeftCell starts the lower pane on the first
        // data row. A headRow of 0 freezes nothing.
        if (headRow > 0)
            sheet.Append($"<sheetViews><sheetView workbookViewId=\"0\"><pane ySplit=\"{headRow}\" topLeftCell=\"A{headRow + 1}\" activePane=\"bottomLeft\" state=\"frozen\"/></sheetView></sheetViews>");
        if (widths.Count > 0)
        {
            sheet.Append("<cols>");
            for (int i = 0; i < widths.Count; i++)
                sheet.Append($"<col min=\"{i + 1}\" max=\"{i + 1}\" width=\"{Math.Max(1, widths[i])}\" customWidth=\"1\"/>");
            sheet.Append("</cols>");
        }
        sheet.Append("<sheetData>");
        int width = 0;
        // Rows are numbered r+1 and cells are lettered by position. A null cell writes nothing but
        // still takes up its letter, so later cells keep their columns.
        for (int r = 0; r < rows.Count; r++)
        {
            sheet.Append($"<row r=\"{r + 1}\">");
            for (int c = 0; c < rows[r].Count; c++)
            {
                if (rows[r][c] is { } cell) sheet.Append(Cell(cell, $"{Letters(c)}{r + 1}"));
            }
            // width tracks the widest row, which sets the right edge of the filter.
            width = Math.Max(width, rows[r].Count);
            sheet.Append("</row>");
        }
        sheet.Append("</sheetData>");
        // Example: headRow 2, a width of 3 and lastRow 40 give a filter over "A2:C40". A lastRow
        // above the heading row is kept as it is; a smaller one is raised to headRow, so the range
        // never runs upward. This condition must match the one for the defined name below, so both
        // are written or neither is.
        if (lastRow > 0 && headRow > 0 && width > 0)
            sheet.Append($"<autoFilter ref=\"A{headRow}:{Letters(width - 1)}{Math.Max(headRow, lastRow)}\"/>");
        sheet.Append("</worksheet>");

        // The name is cleaned once and used both for the sheet entry and inside the defined name.
        string name = SheetName(sheetName);
        using var stream = new MemoryStream();
        // leaveOpen is true so that disposing the archive, which finishes the zip, leaves the
        // stream readable. ToArray therefore runs only after this block ends.
        using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
        {
            Add(zip, "[Content_Types].xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                + "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>"
                + "<Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                + "<Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/>"
                + "<Override PartName=\"/xl/worksheets/sheet1.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml\"/>"
                + "<Override PartName=\"/xl/styles.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml\"/>"
                + "</Types>");
            Add(zip, "_rels/.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"xl/workbook.xml\"/>"
                + "</Relationships>");
            // The hidden filter name repeats the autoFilter range with absolute references. The
            // sheet name is quoted, with its own apostrophes doubled, then escaped for XML.
            Add(zip, "xl/workbook.xml", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                + "<workbook xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
                + $"<sheets><sheet name=\"{SecurityElement.Escape(name)}\" sheetId=\"1\" r:id=\"rId1\"/></sheets>"
                + (lastRow > 0 && headRow > 0 && width > 0
                    ? $"<definedNames><definedName name=\"_xlnm._FilterDatabase\" localSheetId=\"0\" hidden=\"1\">'{SecurityElement.Escape(name.Replace("'", "''"))}'!$A${headRow}:${Letters(width - 1)}${Math.Max(headRow, lastRow)}</definedName></definedNames>"
                    : "")
                + "</workbook>");
            Add(zip, "xl/_rels/workbook.xml.rels", "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
                + "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/worksheet\" Target=\"worksheets/sheet1.xml\"/>"
                + "<Relationship Id=\"rId2\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles\" Target=\"styles.xml\"/>"
                + "</Relationships>");
            // Styles is one fixed string, so every workbook carries the same style list.
            Add(zip, "xl/styles.xml", Styles);
            Add(zip, "xl/worksheets/sheet1.xml", sheet.ToString());
        }
        return stream.ToArray();
    }

    private static string Cell(GridXlsxCell cell, string at)
    {
        // The enum value cast to int is the index into cellXfs.
        string s = $" s=\"{(int)cell.Style}\"";
        string formula = cell.Formula is { Length: > 0 } f ? $"<f>{SecurityElement.Escape(f)}</f>" : "";
        // Strings are passed to Number as null, so only values that are already numeric become
        // numeric cells; the text "12" stays text. A non-finite double gets null from Number and
        // falls through to the text path.
        if (Number(cell.Value is string ? null : cell.Value) is { } n)
            return $"<c r=\"{at}\"{s}>{formula}<v>{n.ToString(Invariant)}</v></c>";
        // Booleans are written as 1 or 0 with the boolean cell type.
        if (cell.Value is bool b)
            return $"<c r=\"{at}\"{s} t=\"b\">{formula}<v>{(b ? 1 : 0)}</v></c>";
        // A DateTime becomes text with the day, short month name and four-digit year, not a
        // spreadsheet date number. Other formattable values use invariant formatting, and anything
        // else its ToString.
        string text = cell.Value switch
        {
            null => "",
            DateTime d => d.ToString("d MMM yyyy", Invariant),
            IFormattable x => x.ToString(null, Invariant),
            var v => v.ToString() ?? "",
        };
        // Empty text leaves either a cell holding only its formula, with no stored result, or a
        // bare styled cell.
        if (text.Length == 0)
            return formula.Length > 0 ? $"<c r=\"{at}\"{s}>{formula}</c>" : $"<c r=\"{at}\"{s}/>";
        // Control characters are stripped before escaping. xml:space="preserve" keeps leading and
        // trailing spaces.
        return $"<c r=\"{at}\"{s} t=\"inlineStr\"><is><t xml:space=\"preserve\">{SecurityElement.Escape(Clean(text))}</t></is></c>";
    }

    // Control characters are not allowed in the sheet's XML.
    private static string Clean(string text) => new(text.Where(c => c >= ' ' || c is '\t' or '\n' or '\r').ToArray());

    /// <summary>
    /// Replaces the characters sheet names refuse with spaces and trims spaces and outer
    /// apostrophes. An empty result becomes "Sheet1", and anything longer than 31 characters is cut
    /// to 31.
    /// </summary>
    private static string SheetName(string name)
    {
        string clean = new string((name ?? "").Select(c => "[]:*?/\\".Contains(c) ? ' ' : c).ToArray()).Trim().Trim('\'');
        if (clean.Length == 0) clean = "Sheet1";
        return clean.Length > 31 ? clean[..31] : clean;
    }

    private static string Letters(int col)
    {
        string letters = "";
        // Counts in base 26 with no zero digit. Column 0 gives "A" and 25 gives "Z". Column 26
        // starts at n=27: (26%26)=0 gives "A", then n=1 gives another "A", so the result is "AA".
        // Column 27 gives "AB".
        for (int n = col + 1; n > 0; n = (n - 1) / 26)
            letters = (char)('A' + (n - 1) % 26) + letters;
        return letters;
    }

    private static void Add(ZipArchive zip, string path, string xml)
    {
        // The encoding writes no byte-order mark. Disposing the writer flushes and closes the
        // entry's stream before the next entry is created, which Create mode requires because only
        // one entry may be open at a time.
        using var writer = new StreamWriter(zip.CreateEntry(path, CompressionLevel.Optimal).Open(), new UTF8Encoding(false));
        writer.Write(xml);
    }

    // One cellXfs entry per GridXlsxStyle, in the enum's order: fonts 0 plain, 1 bold, 2 title, 3 italic;
    // number format 4 is "#,##0.00".
    private static readonly string Styles = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>"
        + "<styleSheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\">"
        + "<fonts count=\"4\"><font><sz val=\"11\"/><name val=\"Calibri\"/></font><font><b/><sz val=\"11\"/><name val=\"Calibri\"/></font>"
        + "<font><b/><sz val=\"14\"/><name val=\"Calibri\"/></font><font><i/><sz val=\"10\"/><color rgb=\"FF666666\"/><name val=\"Calibri\"/></font></fonts>"
        + "<fills count=\"3\"><fill><patternFill patternType=\"none\"/></fill><fill><patternFill patternType=\"gray125\"/></fill>"
        + "<fill><patternFill patternType=\"solid\"><fgColor rgb=\"FFE8ECF2\"/><bgColor indexed=\"64\"/></patternFill></fill></fills>"
        + "<borders count=\"2\"><border><left/><right/><top/><bottom/><diagonal/></border>"
        + "<border><left/><right/><top/><bottom style=\"thin\"><color rgb=\"FF999999\"/></bottom><diagonal/></border></borders>"
        + "<cellStyleXfs count=\"1\"><xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\"/></cellStyleXfs>"
        + "<cellXfs count=\"11\">"
        + "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\"/>"                                                   // Plain
        + "<xf numFmtId=\"0\" fontId=\"1\" fillId=\"2\" borderId=\"1\" xfId=\"0\" applyFont=\"1\" applyFill=\"1\" applyBorder=\"1\"/>" // Header
        + "<xf numFmtId=\"0\" fontId=\"1\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\"/>"                                  // Group
        + "<xf numFmtId=\"0\" fontId=\"2\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\"/>"                                  // Title
        + "<xf numFmtId=\"4\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\"/>"                          // TwoPlaces
        + "<xf numFmtId=\"4\" fontId=\"1\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\" applyFont=\"1\"/>"          // GroupTwoPlaces
        + "<xf numFmtId=\"0\" fontId=\"3\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyFont=\"1\"/>"                                  // Note
        + "<xf numFmtId=\"0\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\"/>"                          // Money
        + "<xf numFmtId=\"0\" fontId=\"1\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\" applyFont=\"1\"/>"          // MoneyBold
        + "<xf numFmtId=\"4\" fontId=\"0\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\"/>"                          // MoneyTwoPlace
        + "<xf numFmtId=\"4\" fontId=\"1\" fillId=\"0\" borderId=\"0\" xfId=\"0\" applyNumberFormat=\"1\" applyFont=\"1\"/>"          // MoneyTwoPlaceBold
        + "</cellXfs><cellStyles count=\"1\"><cellStyle name=\"Normal\" xfId=\"0\" builtinId=\"0\"/></cellStyles></styleSheet>";
}
