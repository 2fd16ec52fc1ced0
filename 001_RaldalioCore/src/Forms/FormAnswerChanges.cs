using System.Text.Json;

namespace Raldalio.Core.Forms;

/* Which answers on a form changed, from what and to what, kept as a JSON note. */
public static class FormAnswerChanges
{
    public sealed record Change(string Key, FormValue? Before, FormValue? After);

    // The longest note written. Past it, the after-values are dropped first, then the last
    // changes, until it fits.
    public const int MaxNote = 60000;

    /* Whether two answers say the same. A blank answer is no answer, blank text is no text and an
       unset flag is a cleared one. */
    public static bool Same(FormValue a, FormValue b)
    {
        // A null answer and an empty one both count as blank. Two blanks are the same, and a blank
        // never matches an answer that holds something.
        var aBlank = a == null || a.IsEmpty;
        var bBlank = b == null || b.IsEmpty;
        if (aBlank || bBlank)
            return aBlank && bBlank;
        if (Text(a.Text) != Text(b.Text))
            return false;
        if (a.Number != b.Number)
            return false;
        if (a.Date != b.Date)
            return false;
        if (Text(a.Time) != Text(b.Time))
            return false;
        if (a.Id != b.Id)
            return false;
        // An unset flag is read as false, so it matches a cleared flag but not a set one.
        if ((a.Flag ?? false) != (b.Flag ?? false))
            return false;
        if (!SameSet(a.Keys, b.Keys))
            return false;
        if (!SameSet(a.Documents, b.Documents))
            return false;
        // Rows are compared by position, so the same rows in a different order count as a change.
        if (a.Rows.Count != b.Rows.Count)
            return false;
        return a.Rows.Zip(b.Rows).All(p => SameRow(p.First, p.Second));
    }

    static string Text(string s) => string.IsNullOrWhiteSpace(s) ? "" : s;

    static bool SameSet<T>(List<T> a, List<T> b) => a.Count == b.Count && a.ToHashSet().SetEquals(b);

    /// <summary>
    /// A key that only one row holds is compared against a missing answer, which counts as blank.
    /// </summary>
    static bool SameRow(Dictionary<string, FormValue> a, Dictionary<string, FormValue> b) =>
        a.Keys.Union(b.Keys).All(k => Same(a.GetValueOrDefault(k), b.GetValueOrDefault(k)));

    /* Local answers laid over the server's: where mine still say what was loaded, the server's
       answer is taken, otherwise mine. Blank answers are left out. */
    public static Dictionary<string, FormValue> Rebase(IReadOnlyDictionary<string, FormValue> mine, IReadOnlyDictionary<string, FormValue> loaded, IReadOnlyDictionary<string, FormValue> server)
    {
        var result = new Dictionary<string, FormValue>();
        foreach (var key in mine.Keys.Union(loaded.Keys).Union(server.Keys))
        {
            var value = Same(mine.GetValueOrDefault(key), loaded.GetValueOrDefault(key))
                ? server.GetValueOrDefault(key)
                : mine.GetValueOrDefault(key);
            // An answer that ends up blank leaves its key out rather than keeping an empty entry.
            if (value is not null && !value.IsEmpty)
                result[key] = value;
        }
        return result;
    }

    static readonly JsonSerializerOptions Json = new() { DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };

    public static string Write(IReadOnlyList<Change> changes)
    {
        var swritten = JsonSerializer.Serialize(changes, Json);
        if (swritten.Length <= MaxNote)
            return swritten;
        // Too long: drop the after-values, then the last changes until it fits.
        var list = changes.Select(c => c with { After = null }).ToList();
        // The list is in key order, so trimming from the end keeps the earliest keys. If not even
        // one before-only change fits, the note is an empty list.
        while (list.Count > 0)
        {
            swritten = JsonSerializer.Serialize(list, Json);
            if (swritten.Length <= MaxNote)
                return swritten;
            list.RemoveAt(list.Count - 1);
        }
        return "[]";
    }

    public static List<Change> Read(string? note)
    {
        // A note that is not a JSON list holds no changes.
        if (string.IsNullOrWhiteSpace(note) || note[0] != '[')
            return [];
        try
        {
            // A note that parses to JSON null also gives no changes.
            return JsonSerializer.Deserialize<List<Change>>(note, Json) ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /* The changes from one set of answers to another: every answer the first holds that the
       second no longer says the same of, in key order. A blank answer is no answer. */
    public static List<Change> Between(IReadOnlyDictionary<string, FormValue> before, IReadOnlyDictionary<string, FormValue> after)
        => before.Where(b => !b.Value.IsEmpty && !Same(b.Value, after.GetValueOrDefault(b.Key)))
            .OrderBy(b => b.Key, StringComparer.Ordinal)
            .Select(b => new Change(b.Key, b.Value, after.GetValueOrDefault(b.Key) is { IsEmpty: false } a ? a : null))
            .ToList();

    /* Two records of changes read as one: each answer keeps what it was first changed from and
       what it was last changed to. One that ended where it started is left out. */
    public static List<Change> Fold(IReadOnlyList<Change> earlier, IReadOnlyList<Change> later)
    {
        // The earlier record must hold each key once.
        var folded = earlier.ToDictionary(c => c.Key);
        foreach (var c in later)
            folded[c.Key] = folded.TryGetValue(c.Key, out var before) ? before with { After = c.After } : c;
        // An answer changed from A to B and then back to A is dropped, because Same compares its
        // first before with its last after.
        return folded.Values.Where(c => !Same(c.Before, c.After)).OrderBy(c => c.Key, StringComparer.Ordinal).ToList();
    }
}
