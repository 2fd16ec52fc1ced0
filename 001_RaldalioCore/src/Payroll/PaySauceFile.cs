/*
 * Turns pay lines into the CSV handed to PaySauce: Csv writes the header row, then one row per
 * line with each cell taken from Cell by column index and quoted only where needed, and Bytes
 * prefixes the UTF-8 byte-order mark. Cell's column numbers must stay in step with the order of
 * Headers, because Csv loops over Headers.Count.
 */
namespace Raldalio.Core.Payroll;

/// <summary>
/// The hand-off: a CSV headed for PaySauce Cloud, UTF-8.
/// </summary>
public static class PaySauceFile
{
    /// <summary>
    /// Cell's date column uses this culture's short date pattern and Number its decimal format, so
    /// both follow New Zealand conventions.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Nz = System.Globalization.CultureInfo.GetCultureInfo("en-NZ");

    public static IReadOnlyList<string> Headers { get; } =
    [
        "Date", "IRDNO", "Factor", "Total", "Allowance Code", "TH", "Bank Hours", "Rate PHW", "Rate Code", "Name", "Payroll Code"
    ];

    /// <summary>"PaySauce pay run 14-27 Jun 2026.csv": the first day alone when both days fall in one month.</summary>
    public static string FileName(DateTime start, DateTime end)
    {
        // Example: 14 to 27 June gives "14", so the name reads "14-27 Jun 2026"; 28 June to 11
        // July gives "28 Jun-11 Jul 2026".
        var first = start.Month == end.Month
            ? start.Day.ToString(System.Globalization.CultureInfo.InvariantCulture)
            : start.ToString("d MMM", System.Globalization.CultureInfo.InvariantCulture);
        return $"PaySauce pay run {first}-{end.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture)}.csv";
    }

    public static string Csv(IEnumerable<PayLine> lines)
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(string.Join(",", Headers.Select(Quote))).Append("\r\n");

        foreach (var line in lines)
        {
            for (var i = 0; i < Headers.Count; i++)
            {
                if (i > 0) sb.Append(',');
                // A cell holding a comma, quote, CR or LF is wrapped in quotes with inner quotes
                // doubled, so a"b,c becomes "a""b,c".
                sb.Append(Quote(Cell(line, i)));
            }
            // Each row, like the header, ends with CRLF.
            sb.Append("\r\n");
        }

        return sb.ToString();
    }

    public static byte[] Bytes(IEnumerable<PayLine> lines) =>
        System.Text.Encoding.UTF8.GetPreamble().Concat(System.Text.Encoding.UTF8.GetBytes(Csv(lines))).ToArray();

    /// <summary>One column of one line, as text.</summary>
    public static string Cell(PayLine l, int column) => column switch
    {
        0 => l.Date.ToString("d", Nz),
        1 => l.Irdno ?? "",
        2 => l.Factor ?? "",
        3 => Number(l.Total),
        4 => l.Allowance ?? "",
        5 => l.Th ?? "",
        6 => Number(l.BankHours),
        7 => Number(l.RatePhw),
        8 => l.RateCode ?? "",
        9 => l.Name ?? "",
        10 => l.PayrollCode ?? "",
        _ => throw new ArgumentOutOfRangeException(nameof(column)),
    };

    /// <summary>Up to fifteen significant digits, in New Zealand format.</summary>
    public static string Number(double value) => value.ToString("G15", Nz);

    private static string Quote(string value) => value.IndexOfAny([',', '"', '\r', '\n']) < 0
        ? value
        : "\"" + value.Replace("\"", "\"\"") + "\"";
}
