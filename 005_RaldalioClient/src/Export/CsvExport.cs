using System.Text;

namespace Raldalio.Client.Export;

/// <summary>
/// A grid's rows as a CSV file. The cells are worded exactly as the screen
/// words them, so a report always agrees with the screen it came from - a column
/// toggled away, a sort reversed, a search kept, are all reflected.
/// </summary>
public sealed record CsvExport(string Title, string Footer, IReadOnlyList<string> Header,
                               IReadOnlyList<IReadOnlyList<string>> Rows)
{
    /// <summary>The number of rows written.</summary>
    public int RowCount => Rows.Count;
}

/// <summary>
/// Turning a <see cref="CsvExport"/> into a file.
///
/// A cell that begins with = + - or @ is read as a formula when the file opens,
/// which is how a CSV becomes a way of running something on the recipient's
/// machine. A leading tab defuses it.
///
/// The file carries a UTF-8 byte order mark at the front, so Excel reads it as UTF-8.
/// </summary>
public static class CsvWriter
{
    /// <summary>The media type the download is given.</summary>
    public const string ContentType = "text/csv";

    /// <summary>The file, with its byte order mark for Excel to read it by.</summary>
    public static byte[] ToBytes(CsvExport export) =>
        new UTF8Encoding(encoderShouldEmitUTF8Identifier: true).GetPreamble()
            .Concat(Encoding.UTF8.GetBytes(ToText(export)))
            .ToArray();

    /// <summary>
    /// Each of these characters is replaced by '-' in the file name. A title of "A/B" on 3 Mar 2025
    /// gives "A-B 3 Mar 2025.csv".
    /// </summary>
    private static readonly HashSet<char> InvalidInName = ['/', '\\', ':', '*', '?', '"', '<', '>', '|'];

    // CRLF after every line, the last included.
    public static string ToText(CsvExport export)
    {
        var sb = new StringBuilder();
        // The footer goes out first as a single field, ahead of the header row, and the title is
        // not written into the file.
        sb.Append(Field(export.Footer)).Append("\r\n");
        sb.Append(Line(export.Header)).Append("\r\n");
        foreach (var row in export.Rows) sb.Append(Line(row)).Append("\r\n");
        return sb.ToString();
    }

    /// <summary>The title and the given date, with anything a file name cannot hold put right.</summary>
    public static string FileName(CsvExport export, DateTime on) =>
        new((export.Title + " " + on.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture) + ".csv")
            .Select(c => InvalidInName.Contains(c) ? '-' : c).ToArray());

    private static string Line(IReadOnlyList<string> cells)
        => string.Join(",", cells.Select(Field));

    private static string Field(string? value)
    {
        var v = value ?? string.Empty;

        // The tab is added before the quoting test below, so a defused cell always ends up quoted.
        // For example, "=1+1" is written as a quote, a tab, =1+1 and a closing quote.
        if (v.Length > 0 && v[0] is '+' or '-' or '=' or '@') v = "\t" + v;

        // A cell needing none of these characters goes out bare. A null cell becomes an empty
        // field.
        if (!v.Any(c => c is ',' or '"' or '\r' or '\n' or '\t'))
            return v;

        // Inner quotes are doubled, so He said "hi" becomes "He said ""hi""".
        return "\"" + v.Replace("\"", "\"\"") + "\"";
    }
}

/// <summary>The pulling of a screen's rows out of it in pages.</summary>
public static class ExportPaging
{
    /// <summary>
    /// Whether the pulling has come to its end: a page that gave nothing back has
    /// nothing more to give, and a page that reached the number the server said
    /// were there has got them all. The first is what a server that ignored the
    /// size it was asked for runs to.
    /// </summary>
    public static bool Done(int rowsThisPage, int accumulated, int totalCount)
        => rowsThisPage == 0 || accumulated >= totalCount;

    /// <summary>
    /// Whether a result is larger than the cap allows, so the person is
    /// told to narrow the search instead.
    /// </summary>
    public static bool TooMany(int totalCount, int cap) => totalCount > cap;
}
