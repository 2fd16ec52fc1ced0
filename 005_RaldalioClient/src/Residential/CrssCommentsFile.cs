using System.Globalization;
using System.Text;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Residential;

/// <summary>
/// The CRSS checks the comments file against this shape when it is uploaded, so the file has to
/// be built to the spec: the header row, the collection period in the top right, and no invented
/// reference numbers.
/// </summary>
public static class CrssCommentsFile
{
    /// <summary>
    /// The region ID written when the sheet carries none.
    /// </summary>
    public const string NoRegionId = "0000000";

    /// <summary>
    /// The column order has to match the cells each item row writes in Text: site, name, NHI, date
    /// of birth, start, end, comment.
    /// </summary>
    public const string Header = "Site,Client's full name,NHI,Date of birth,Start date,End date,Comment";

    /// <summary>The file's name, in the pattern CRSS's example used.</summary>
    public static string FileName(string areaName, int month, int year) =>
        $"CRSS Comments Sheet {areaName} {new DateTime(year, month, 1).ToString("MMMM yyyy", CultureInfo.InvariantCulture)}.csv";

    /// <summary>
    /// Builds the preamble rows first, then the header, then one row per item. Lines end in CRLF.
    /// </summary>
    public static string Text(RegionalDssSheetDto sheet)
    {
        var periodStart = new DateTime(sheet.Year, sheet.Month, 1);
        // The last day of the month. For April 2026 this is 30/04/2026, and for February 2024 it
        // is 29/02/2024.
        var periodEnd = periodStart.AddMonths(1).AddDays(-1);
        var regionId = string.IsNullOrWhiteSpace(sheet.RegionId) ? NoRegionId : sheet.RegionId.Trim();
        var sb = new StringBuilder();
        // Every preamble row has seven cells, the same as the header, so the columns line up.
        Line(sb, Escape("Region ID"), Escape(regionId), Escape("Period start date"), Escape(Date(periodStart)),
            Escape("Funder"), Escape("DSS"), "");
        Line(sb, "", "", Escape("Period end date"), Escape(Date(periodEnd)), "", "", "");
        // A blank row of seven empty cells separates the preamble from the header.
        Line(sb, "", "", "", "", "", "", "");
        sb.Append(Header).Append("\r\n");
        // Items marked as left off are not written to the file.
        foreach (var i in sheet.Items.Where(i => !i.LeftOff))
        {
            // No-change rows keep the identifying cells and leave the start date, end date and
            // comment empty.
            bool noChange = i.EventType == DssEventType.NoChange;
            Line(sb, Escape(i.SiteName?.Trim()), Escape(i.ClientName), Escape(i.ClientNhi),
                Escape(i.ClientDateOfBirth is { } dob ? Date(dob) : null),
                Escape(noChange ? null : Date(i.EventDate)),
                Escape(noChange ? null : i.EndDate is { } end ? Date(end) : null),
                Escape(noChange ? null : i.Description));
        }
        return sb.ToString();
    }

    /// <summary>The file's text as UTF-8, preceded by a byte-order mark.</summary>
    public static byte[] Bytes(RegionalDssSheetDto sheet)
    {
        // A byte-order mark, so that names with accented letters are read as UTF-8.
        var encoding = new UTF8Encoding(true);
        // The byte-order mark must come first, ahead of the text's own bytes.
        return encoding.GetPreamble().Concat(encoding.GetBytes(Text(sheet))).ToArray();
    }

    private static void Line(StringBuilder sb, params string[] cells) =>
        sb.Append(string.Join(",", cells)).Append("\r\n");

    /// <summary>
    /// The day has no leading zero but the month does, so 5 March 2026 is written 5/03/2026.
    /// </summary>
    private static string Date(DateTime d) => d.ToString("d/MM/yyyy", CultureInfo.InvariantCulture);

    internal static string Escape(string? value)
    {
        if (value is null)
        {
            value = string.Empty;
        }
        // Only values holding a comma, a quote or a newline are quoted, and quotes inside them are
        // doubled: a"b becomes "a""b". A null is written as an empty cell.
        return value.Contains(',') || value.Contains('"') || value.Contains('\n')
            ? "\"" + value.Replace("\"", "\"\"") + "\""
            : value;
    }
}
