/*
 * Builds an export sheet as rows of cells, where a band reserves its own row, lets a body append
 * rows under it, then fills that row with the label and per-column totals over those rows. Totals
 * carry a sum formula only where the cells alone add up to them. BucketRows writes one bucket's
 * rows through the export held by its InnerGrouping, nesting inner bands when a second field is
 * set. ColumnWidth sizes a column from its label and the longest value below the header row.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ValraNix.DocumentStorage;

namespace EvtaRel.UI.Components;

public partial class DsDataGrid<TRow> : ComponentBase, IAsyncDisposable
{
    private sealed partial class XlsxExport(List<IReadOnlyList<GridXlsxCell>> sheet, List<GridExportPart<TRow>> parts, bool grouped, int headRow)
    {
        internal readonly List<IReadOnlyList<GridXlsxCell>> sheet = sheet;
        internal readonly List<GridExportPart<TRow>> parts = parts;

        internal List<GridXlsxCell> TotalsRow(string label, IReadOnlyList<TRow> rows, int first, int last)
        {
            // A column gets a sum only where every value is a number or empty.
            return parts.Select((part, i) =>
            {
                // The first column carries the band label instead of a total.
                if (i == 0)
                    return new GridXlsxCell(label, GridXlsxStyle.Group);

                var style = part.TwoPlaces ? GridXlsxStyle.Money2 : GridXlsxStyle.Money;

                if (part.Total != null)
                {
                    // A formula is attached only when each row's number, with null taken as 0,
                    // equals its Total; otherwise the cells would not sum to the stored figure.
                    var decomposed = rows.All(r => (GridXlsx.Number(part.Value(r)) ?? 0) == part.Total(r));

                    return new GridXlsxCell(
                        Math.Round(rows.Sum(part.Total), 2),
                        style,
                        decomposed ? GridXlsx.SumFormula(i, first, last, grouped) : null);
                }

                var values = rows.Select(r => part.Value(r)).ToList();
                var numbers = values.Select(GridXlsx.Number).ToList();

                // Example: values 3, "" and null give a sum of 3, while a text value such as "x"
                // leaves the column blank.
                var keep = part.Sum
                    && numbers.Any(n => n != null)
                    && values.Zip(numbers).All(p => p.Second != null || p.First == null || (p.First as string)?.Length == 0);

                return keep
                    ? new GridXlsxCell(Math.Round(numbers.Sum(n => n ?? 0), 2), style, GridXlsx.SumFormula(i, first, last, grouped))
                    : new GridXlsxCell(null, GridXlsxStyle.Group);
            }).ToList();
        }

        internal void Band(string label, IReadOnlyList<TRow> rows, Action body)
        {
            // The band row is held open while the body writes its rows, then
            // filled with the totals over them.
            var group = sheet.Count;
            // The empty placeholder fixes the band's index while the body appends after it.
            sheet.Add(new List<GridXlsxCell>());

            body();

            // With the band at index 4 and three body rows, first is 6 and last is sheet.Count, 8:
            // the body's positions counted from one.
            sheet[group] = TotalsRow(label, rows, group + 2, sheet.Count);
        }

        internal int ColumnWidth(GridExportPart<TRow> p, int i)
        {
            // Example: a longest value of 50 characters gives 48, and a 3-letter label with no
            // values gives 8. DefaultIfEmpty yields 0 when no rows follow the header.
            return Math.Max(8, Math.Min(48,
                Math.Max(p.Label.Length,
                    sheet.Skip(headRow).Select(row =>
                    {
                        // Rows shorter than the part list count as empty.
                        var value = i < row.Count ? row[i]?.Value : null;
                        return value == null ? 0 : Convert.ToString(value, CultureInfo.InvariantCulture)?.Length ?? 0;
                    }).DefaultIfEmpty().Max()) + 2));
        }
    }

    private sealed class InnerGrouping
    {
        public Field second;
        public XlsxExport export;
    }

    private sealed class BucketRows
    {
        public KeyValuePair<string, List<TRow>> bucket;
        public InnerGrouping grouping;

        internal void Write()
        {
            if (grouping.second is not null)
            {
                foreach (var inner in BucketsOf(bucket.Value, grouping.second))
                {
                    // Inner band labels are indented four spaces and show the row count.
                    grouping.export.Band($"    {grouping.second.Label}: {inner.Key} ({inner.Value.Count})", inner.Value, () =>
                    {
                        foreach (var row in inner.Value)
                            grouping.export.sheet.Add(grouping.export.parts.Select(p => ExportCell(p, row)).ToList());
                    });
                }
            }
            else
            {
                // Without a second field, rows sit directly under the outer band.
                foreach (var row in bucket.Value)
                    grouping.export.sheet.Add(grouping.export.parts.Select(p => ExportCell(p, row)).ToList());
            }
        }
    }
}
