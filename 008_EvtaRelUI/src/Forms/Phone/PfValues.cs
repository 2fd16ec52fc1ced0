using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Raldalio.Core.Forms;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Forms.Phone;

// The little statements a screen uses about what a taker typed, kept apart from the controls that
// show them, so each is written once.
public static class PfValues
{
    // Nothing where there is nothing, never an empty statement. One rule, so an answer that was
    // all removed reads as never answered anywhere, and nowhere keeps its own copy of the test.
    public static FormValue? OrNull(FormValue v) => v is null || v.IsEmpty ? null : v;

    /// <summary>
    /// Free text goes through the field's format only when there is both a format and text; an
    /// answer left empty by the format still becomes nothing through OrNull.
    /// </summary>
    public static FormValue? Text(FormFieldDef f, string? text) => OrNull(new FormValue
    {
        Text = f.Format is { } format && text is not null ? FormRules.ApplyFormat(format, text) : text,
    });

    /// <summary>
    /// Numbers follow the money rule, so anything it cannot read leaves the answer unset rather
    /// than zero.
    /// </summary>
    public static FormValue? Number(string? text) => FormRules.ParseMoney(text) is { } money
        ? new FormValue { Number = money }
        : null;

    /// <summary>
    /// Invariant culture with at most two decimals, so 12.50 shows as "12.5" and 3.00 as "3", and
    /// the box always reads back what the money rule parses.
    /// </summary>
    public static string NumberText(FormValue? v) => v is not null && FormRules.NumberOf(v) is { } n
        ? n.ToString("0.##", CultureInfo.InvariantCulture)
        : string.Empty;

    // The date takes the time with it, unless a new time is given, so a taker who picks when,
    // having already set a time, is not asked for it a second time.
    public static FormValue? Date(FormValue? current, string? iso, string? time = null) =>
        DateTime.TryParse(iso, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            ? new FormValue { Date = d.Date, Time = time ?? current?.Time }
            : (time ?? current?.Time) is { Length: > 0 } kept
                ? new FormValue { Time = kept }
                : null;

    // The time takes its day with it, whichever comes first.
    public static FormValue? Time(FormValue? current, string? hhmm) => OrNull(new FormValue
    {
        Date = current?.Date,
        Time = string.IsNullOrEmpty(hhmm) ? null : TimeFieldText.HourMinute(hhmm) ?? hhmm,
    });

    /// <summary>
    /// The date input wants yyyy-MM-dd whatever the person's culture; no date gives an empty box,
    /// not a placeholder.
    /// </summary>
    public static string DateIso(FormValue? v) => v?.Date is { } d
        ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
        : string.Empty;

    /// <summary>
    /// Picking the one already chosen unpicks it; any other key replaces the choice, as only the
    /// first key is looked at.
    /// </summary>
    public static FormValue? ToggleOne(FormValue? v, string key) =>
        v?.Keys.FirstOrDefault() == key ? null : FormValue.OfKey(key);

    public static FormValue? ToggleSeveral(FormValue? v, string key)
    {
        // Treats a missing answer as no keys, so the first tick starts a fresh list.
        var keys = v?.Keys ?? [];

        // Adds the key at the end or drops it; dropping the last key leaves an empty value, which
        // OrNull turns into nothing.
        return OrNull(new FormValue
        {
            Keys = keys.Contains(key) ? [.. keys.Where(k => k != key)] : [.. keys, key],
        });
    }

    /// <summary>
    /// Without an id the pick is cleared, and a name alone is never kept.
    /// </summary>
    public static FormValue? Picked(int? id, string? name) => id is null
        ? null
        : new FormValue { Id = id, Text = name };

    // Marked or not, with what the person has written about it kept.
    public static FormValue? Mark(FormValue? v, string key) => OrNull(new FormValue
    {
        Keys = (v?.Keys ?? []).Contains(key) ? [] : [key],
        Text = v?.Text,
    });

    /// <summary>
    /// Ticks are kept while the written part changes; whitespace alone counts as no comment, so
    /// unticked with no words reads as unanswered.
    /// </summary>
    public static FormValue? Comment(FormValue? v, string text) => OrNull(new FormValue
    {
        Keys = v?.Keys ?? [],
        Text = string.IsNullOrWhiteSpace(text) ? null : text,
    });

    // Taking away a document: what is left, kept with what else was written, or nothing where
    // nothing is left.
    public static FormValue? WithoutDocument(FormValue? v, Guid id)
    {
        // Every copy of the id goes, so a document listed twice is taken away at once.
        var left = (v?.Documents ?? []).Where(d => d != id).ToList();

        // Keeps the rest of the answer through a copy with only the documents changed.
        return OrNull((v ?? new FormValue()) with { Documents = left });
    }

    // A grid always answers with every row, blank ones included, so that a blank first row does
    // not read as not answered. Kept as copies, so nothing in the answer is edited by working out
    // what is there.
    public static List<Dictionary<string, FormValue>> Rows(FormValue? v) =>
        (v?.Rows ?? []).Select(r => new Dictionary<string, FormValue>(r)).ToList();

    /// <summary>
    /// Removing the last row leaves the grid unanswered, not an empty grid.
    /// </summary>
    public static FormValue? OfRows(List<Dictionary<string, FormValue>> rows) =>
        rows.Count == 0 ? null : new FormValue { Rows = rows };

    public static FormValue? AddRow(FormValue? v)
    {
        var rows = Rows(v);
        // The new row starts empty and stays, as OfRows only looks at the number of rows.
        rows.Add([]);

        return OfRows(rows);
    }

    public static FormValue? RemoveRow(FormValue? v, int at)
    {
        var rows = Rows(v);
        // An index outside the rows changes nothing, though the answer still comes back as a fresh
        // copy.
        if (at >= 0 && at < rows.Count) rows.RemoveAt(at);

        return OfRows(rows);
    }

    // One cell of a grid, from what was typed in it: the chip's value for a pick, the money rule
    // for a number, the day for a date, and the thing itself otherwise.
    public static FormValue? Cell(FormFieldDef sub, string? raw)
    {
        // Blank or whitespace-only input clears the cell before its kind is looked at.
        if (string.IsNullOrWhiteSpace(raw)) return null;

        // Text is trimmed, but a pick's key is used just as it came from the chip.
        return sub.Kind switch
        {
            FormFieldKind.Pick => FormValue.OfKey(raw),
            FormFieldKind.Number or FormFieldKind.Money =>
                FormRules.ParseMoney(raw) is { } n ? new FormValue { Number = n } : null,
            FormFieldKind.Date => DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                ? new FormValue { Date = d.Date }
                : null,
            _ => FormValue.OfText(raw.Trim()),
        };
    }

    // A new copy with one cell of one row replaced. Empty means taken away, and a row with
    // nothing in it stays, so the ones after it keep their place.
    public static FormValue? SetCell(FormValue? v, int at, string key, FormValue? cell)
    {
        var rows = Rows(v);
        // A row that is not there returns the answer as it was, the same instance, not a copy.
        if (at < 0 || at >= rows.Count) return v;

        if (cell is null || cell.IsEmpty) rows[at].Remove(key);
        else rows[at][key] = cell;

        // The row count is unchanged here, so this never turns a grid into nothing.
        return OfRows(rows);
    }

    // The cost of a worked set of rows, from the columns that are money.
    public static decimal Total(FormFieldDef rows, FormValue? v) => Rows(v).Sum(r => rows.Sub
        .Where(s => s.Kind == FormFieldKind.Money)
        .Sum(s => r.TryGetValue(s.Key, out var c) ? (FormRules.NumberOf(c) ?? 0m) : 0m));

    // One cell of a row, written on its own, the rest of the row kept.
    public static FormValue? SetCaused(FormValue? v, int at, string key, FormValue? cell)
    {
        // Same guard as SetCell: an out-of-range row hands back the answer unchanged.
        var rows = Rows(v);
        if (at < 0 || at >= rows.Count) return v;

        if (cell is null || cell.IsEmpty) rows[at].Remove(key);
        else rows[at][key] = cell;

        // A new kind clears everything in the row but the kind and the level.
        if (key == "kind")
            foreach (var k in rows[at].Keys.Where(k => k is not "kind" and not "level").ToList())
                rows[at].Remove(k);

        // Clearing the other cells happens on the copy, so the answer passed in is left as it was.
        return OfRows(rows);
    }

    // One reason, ticked or not, on a row, its other reasons kept.
    public static FormValue? ToggleCaused(FormValue? v, int at, string key, string option)
    {
        // Worked out on a copy only to read the current ticks; SetCaused makes its own copy from
        // the answer.
        var rows = Rows(v);
        if (at < 0 || at >= rows.Count) return v;

        // A cell not yet set counts as no reasons ticked.
        var keys = rows[at].TryGetValue(key, out var c) ? c.Keys : [];
        // Unticking the last reason gives an empty value, which SetCaused treats as removing the
        // cell.
        var next = keys.Contains(option) ? keys.Where(k => k != option).ToList() : [.. keys, option];

        return SetCaused(v, at, key, new FormValue { Keys = next });
    }
}
