/*
 * Turns an hours grid and its summary into a sheet export request for either staff or clients.
 * Build gathers the headline figures. A column is typed as numeric when every non-blank cell
 * starts with a digit after any sign. Each cell is split on " · " into a main value and a second
 * part. The staff flag picks the nouns, labels, empty-view line and the Source key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Raldalio.Client.Appointments;
using Raldalio.Client.Export;
using Raldalio.Core;

using EvtaRel.UI.Profile;

namespace EvtaRel.UI.People;

public static class HoursExportSheet
{
    private static readonly CultureInfo Nz = NzCulture.Nz;

    public static string ListName(bool staff)
    {
        if (!staff)
        {
            return "Client hours";
        }
        return "Staff hours";
    }

    public static string Source(bool staff, string period)
    {
        // For example, staff with period "week" gives "hours:staff:week".
        return "hours:" + (staff ? "staff" : "clients") + ":" + period;
    }

    public static RecordExportRequest Build(CsvExport grid, PeopleHoursWords.Summary summary, string period, string band, bool staff)
    {
        List<ExportFigure> list = new List<ExportFigure>
        {
            new ExportFigure(Capital(summary.Measure), summary.Figure)
        };
        string hours = summary.Hours;
        // The Hours figure is added only when non-empty, so the list holds two or three figures.
        if (hours != null && hours.Length > 0)
        {
            list.Add(new ExportFigure("Hours", hours));
        }
        list.Add(new ExportFigure(staff ? "On target" : "On track", summary.Count));
        List<ExportColumn> columns = grid.Header.Select((string label, int i) => new ExportColumn(label, IsNumber(grid.Rows, i), false)).ToList();
        List<ExportRow> rows = (from r in grid.Rows
                                select new ExportRow(r.Select(new Func<string, ExportCell>(Cell)).ToList())).ToList();
        (string, string) tuple = (staff ? ("person", "people") : ("service line", "service lines"));
        return new RecordExportRequest(RecordExportKind.Sheet)
        {
            SheetTitle = grid.Title,
            Line = period,
            Applied = ((band != null && band.Length > 0) ? (band + " only") : string.Empty),
            Figures = list,
            Table = new ExportTable(columns, rows)
            {
                Noun = tuple,
                Count = rows.Count,
                EmptyLine = (staff ? "No staff in this view." : "No client service lines in this view.")
            },
            Footnote = (string.IsNullOrWhiteSpace(grid.Footer) ? null : grid.Footer),
            Source = Source(staff, period)
        };
    }

    public static ExportCell Cell(string text)
    {
        int num = text.IndexOf(" · ", StringComparison.Ordinal);
        if (num > 0)
        {
            // For example, "12 · of 20" becomes main "12" and second "of 20"; the separator is
            // three characters, hence num + 3. A separator at index 0 is not split.
            return new ExportCell(text[..num], text[(num + 3)..]);
        }
        return new ExportCell(text, (string)null);
    }

    public static bool IsNumber(IReadOnlyList<IReadOnlyList<string>> rows, int column)
    {
        // A row too short to reach this column counts as blank and is skipped with the other
        // blanks.
        List<string> list = (from c in rows.Select((IReadOnlyList<string> r) => column < r.Count ? r[column] : string.Empty)
                             where !string.IsNullOrWhiteSpace(c)
                             select c).ToList();
        if (list.Count > 0)
        {
            // Plus, hyphen-minus and the Unicode minus are trimmed before the digit test; a cell
            // made only of signs yields '\0', which is not a digit. A column with no non-blank
            // cells is not numeric.
            return list.All((string c) => char.IsDigit(c.TrimStart(new char[3] { '+', '-', '−' }).FirstOrDefault()));
        }
        return false;
    }

    private static string Capital(string words)
    {
        if (!string.IsNullOrEmpty(words))
        {
            // Only the first character is uppercased, using the NZ culture; null or empty input is
            // returned unchanged.
            return char.ToUpper(words[0], Nz) + words.Substring(1);
        }
        return words;
    }
}
