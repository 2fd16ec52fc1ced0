using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaRel.UI.Components;

/// <summary>The keys a grid stores for its columns' visibility, widths and order, each kind told apart by a leading mark</summary>
public static class GridHidden
{
    /// <summary>Added before the key of a column that is hidden at first but was shown, or of a column the session added</summary>
    public const string ShownMark = "+";

    /// <summary>Added before a column width entry, stored as `=key:width`</summary>
    public const string WidthMark = "=";

    /// <summary>Added before the stored column order, the keys joined by <c>|</c></summary>
    public const string OrderMark = "^";

    /// <summary>The keys of the hidden columns: a column hidden at first stays hidden unless its key is stored with <see cref="ShownMark"/>, any other column is hidden where its key is stored</summary>
    public static IEnumerable<string> Put<TRow>(IEnumerable<GridColumn<TRow>> columns, IEnumerable<string> stored)
    {
        var keys = stored?.ToHashSet(StringComparer.Ordinal) ?? [];

        return from c in columns
               where c.HiddenAtFirst ? !keys.Contains(ShownMark + c.Key) : keys.Contains(c.Key)
               select c.Key;
    }

    /// <summary>The keys to store: the columns whose visibility differs from their default, the added columns, the columns' widths and their order</summary>
    public static List<string> Stored<TRow>(
        IEnumerable<GridColumn<TRow>> columns,
        IReadOnlySet<string> hidden,
        IReadOnlySet<string>? added = null,
        IReadOnlyDictionary<string, int>? widths = null,
        IReadOnlyList<string>? order = null)
    {
        var result = new List<string>();

        // Only departures from each column's default are stored, so an unchanged grid stores
        // nothing for visibility.
        result.AddRange(
            from c in columns
            where c.HiddenAtFirst ? !hidden.Contains(c.Key) : hidden.Contains(c.Key)
            select c.HiddenAtFirst ? ShownMark + c.Key : c.Key);

        result.AddRange(
            from c in columns
            where !c.HiddenAtFirst && added?.Contains(c.Key) == true && !hidden.Contains(c.Key)
            select ShownMark + c.Key);

        result.AddRange(
            from c in columns
            where widths?.ContainsKey(c.Key) == true
            select $"{WidthMark}{c.Key}:{widths[c.Key]}");

        if (order is { Count: > 0 })
        {
            result.Add(OrderMark + string.Join('|', order));
        }

        return result;
    }

    /// <summary>The keys of a stored list's order entry, split on <c>|</c>, in the order they stand</summary>
    public static IReadOnlyList<string> Order(IEnumerable<string>? stored)
    {
        // Only the first order entry counts; any later one is ignored.
        var entry = stored?.FirstOrDefault(s => s.StartsWith(OrderMark, StringComparison.Ordinal));

        return entry is null
            ? []
            : entry[OrderMark.Length..].Split('|', StringSplitOptions.RemoveEmptyEntries);
    }

    /// <summary>The columns with a stored order applied, the first column always kept first</summary>
    public static IReadOnlyList<GridColumn<TRow>> Arranged<TRow>(IReadOnlyList<GridColumn<TRow>> columns, IReadOnlyList<string> order)
    {
        // With no order or a single column there is nothing to rearrange, so the same list comes
        // back.
        if (order.Count == 0 || columns.Count < 2)
        {
            return columns;
        }

        var byKey = columns.ToDictionary(c => c.Key, StringComparer.Ordinal);

        // A key named twice counts once; a key for no column is ignored.
        var first = columns[0];
        var arranged = new List<GridColumn<TRow>> { first };

        foreach (var key in order.Distinct(StringComparer.Ordinal))
        {
            // The first column is skipped here because it was already placed at the front,
            // whatever position the order gave it.
            if (byKey.TryGetValue(key, out var column) && !ReferenceEquals(column, first))
            {
                arranged.Add(column);
            }
        }

        // A column the order does not name goes right after the column
        // that precedes it in the definition.
        for (var i = 1; i < columns.Count; i++)
        {
            if (!arranged.Contains(columns[i]))
            {
                // An unnamed column goes after its predecessor in definition order; the
                // predecessor is already placed, since index 0 is always first and earlier columns
                // were placed on earlier passes. With order "c" over a,b,c the result is a,c,b.
                arranged.Insert(arranged.IndexOf(columns[i - 1]) + 1, columns[i]);
            }
        }

        return arranged;
    }

    /// <summary>The positive column widths a stored list keeps for columns that still exist</summary>
    public static IEnumerable<KeyValuePair<string, int>> Widths<TRow>(IEnumerable<GridColumn<TRow>> columns, IEnumerable<string>? stored)
    {
        var keys = columns.Select(c => c.Key).ToHashSet(StringComparer.Ordinal);

        foreach (var entry in stored ?? [])
        {
            if (!entry.StartsWith(WidthMark, StringComparison.Ordinal))
            {
                continue;
            }

            // The last colon splits key from width, so a key holding a colon still parses:
            // "=a:b:120" gives key "a:b" and width 120.
            var colon = entry.LastIndexOf(':');

            // The colon must come after the mark so the key is never empty; a width of zero, a
            // negative width or text that is not a number drops the entry.
            if (colon > WidthMark.Length && int.TryParse(entry[(colon + 1)..], out var width) && width > 0)
            {
                var key = entry[WidthMark.Length..colon];

                if (keys.Contains(key))
                {
                    yield return new KeyValuePair<string, int>(key, width);
                }
            }
        }
    }

    /// <summary>The keys of the columns stored with <see cref="ShownMark"/></summary>
    public static IEnumerable<string> Added<TRow>(IEnumerable<GridColumn<TRow>> columns, IEnumerable<string>? stored)
    {
        var stored2 = stored?.ToHashSet(StringComparer.Ordinal) ?? [];

        return from c in columns where stored2.Contains(ShownMark + c.Key) select c.Key;
    }
}
