/*
 * Compares a published form definition with the current draft and groups the differences under
 * plain headings, and makes short unique keys for options and columns a person typed. Compare
 * checks questions, sections, steps and the keyed lists in a fixed order, and a heading is kept
 * only when it has items. Count totals the items. Two values count as the same when their JSON
 * text matches under FormBodyJson.Options. Unique builds a key from the words and adds a number
 * when the key is taken, and the key builders add each new key to the taken list.
 */
using System.Text.Json;
using Raldalio.Core.Forms;

namespace Raldalio.Client.Forms.Designs;

public static class FormDesignChanges
{
    // What changed, in the words a person uses
    public static List<FormChangeGroup> Compare(FormDefinitionBody? published, FormDefinitionBody now)
    {
        // A null published body is compared as an empty one, so every current question, section
        // and step shows as added.
        var was = published ?? new FormDefinitionBody();
        var groups = new List<FormChangeGroup>();
        // Empty groups are dropped, so the result holds only headings with at least one item.
        void Add(string head, IEnumerable<string> items)
        {
            var list = items.ToList();
            if (list.Count > 0) groups.Add(new FormChangeGroup(head, list));
        }

        // Questions
        var old = was.AllFields().ToDictionary(f => f.Key);
        // The published fields are keyed by Key, so two published fields with the same key make
        // ToDictionary throw.
        var fields = now.AllFields().ToList();
        Add("Added", fields.Where(f => !old.ContainsKey(f.Key)).Select(FormDesignWords.RowLabel));
        Add("Taken off new forms", fields.Where(f => f.Off && old.TryGetValue(f.Key, out var b) && !b.Off)
            .Select(FormDesignWords.RowLabel));
        Add("Put back on new forms", fields.Where(f => !f.Off && old.TryGetValue(f.Key, out var b) && b.Off)
            .Select(FormDesignWords.RowLabel));
        Add("Removed", old.Values.Where(o => now.Field(o.Key) == null).Select(FormDesignWords.RowLabel));
        // A relabel from or to an empty label is not listed here. Because Changed copies the new
        // label, it is not listed there either.
        Add("Relabelled", fields
            .Where(f => old.TryGetValue(f.Key, out var b) && b.Label != f.Label && b.Label.Length > 0 && f.Label.Length > 0)
            .Select(f => old[f.Key].Label + " → " + f.Label));
        // The new label and Off flag are copied onto the old field before comparing, so a rename
        // or an on/off switch alone does not also show as Changed.
        Add("Changed", fields.Where(f => old.TryGetValue(f.Key, out var b)
            && !Same(b with { Label = f.Label, Off = f.Off }, f)).Select(FormDesignWords.RowLabel));

        // Sections
        var sectionGroup = new List<string>();
        // Any added, removed or reordered section gives this one shared line, not one line for
        // each section.
        if (!was.Sections.Select(s => s.Key).SequenceEqual(now.Sections.Select(s => s.Key)))
            sectionGroup.Add("Sections added, removed or moved");
        foreach (var s in now.Sections)
        {
            var b = was.Sections.FirstOrDefault(x => x.Key == s.Key);
            if (b == null) continue;
            // A renamed section reports only its rename. With Fields emptied, field edits are left
            // to the question checks and field order is checked just below.
            if (b.Title != s.Title) sectionGroup.Add(b.Title + " → " + s.Title);
            else if (!Same(b with { Fields = [] }, s with { Fields = [] }))
                sectionGroup.Add(s.Title + ": who fills or reads it");
            if (!b.Fields.Select(f => f.Key).SequenceEqual(s.Fields.Select(f => f.Key)))
                sectionGroup.Add(s.Title + ": the order of its fields");
        }
        Add("Sections", sectionGroup);

        // Steps
        var steps = new List<string>();
        steps.AddRange(now.Steps.Where(s => was.Step(s.Key) == null).Select(s => "Added " + s.Name));
        steps.AddRange(was.Steps.Where(s => now.Step(s.Key) == null).Select(s => "Removed " + s.Name));
        foreach (var s in now.Steps)
        {
            // A renamed step reports only the rename, like sections above.
            var b = was.Step(s.Key); if (b == null) continue;
            if (b.Name != s.Name) steps.Add(b.Name + " → " + s.Name);
            else if (!Same(b, s)) steps.Add(s.Name + " changed");
        }
        Add("Steps", steps);

        Add("Outcomes", Keyed(was.Outcomes, now.Outcomes, o => o.Key, o => o.Label));
        Add("Suggested actions", Keyed(was.Suggestions, now.Suggestions, s => s.Key, s => s.What));
        // These parts give one fixed line when their JSON differs, without naming what changed.
        if (!Same(was.Links, now.Links)) Add("Linked forms", ["The forms it raises, or what carries over"]);
        if (!Same(was.Levels, now.Levels)) Add("Levels", ["Levels, times or who is told"]);
        if (!Same(was.Settings, now.Settings)) Add("Settings", ["How it is filed, cancelled or copied"]);
        if (!Same(was.Sending, now.Sending) || !Same(was.Templates, now.Templates))
            Add("Sending", ["The link, the privacy notice or the messages"]);

        return groups;
    }

    // Lost, added and changed rows between two lists a person built
    static IEnumerable<string> Keyed<T>(List<T> was, List<T> now, Func<T, string> key,
        Func<T, string> words)
    {
        // Rows are matched by key with a linear search. A changed row reads "X changed" when its
        // words are the same and "old → new" when they differ. Removed rows come after all added
        // and changed ones.
        foreach (var n in now)
        {
            var o = was.FirstOrDefault(x => key(x) == key(n));
            if (o == null) yield return "Added " + words(n);
            else if (!Same(o, n)) yield return words(o) == words(n)
                ? words(n) + " changed" : words(o) + " → " + words(n);
        }
        foreach (var o in was.Where(o => now.All(n => key(n) != key(o)))) yield return "Removed " + words(o);
    }

    /// <summary>
    /// Property order and the shared options decide equality, since plain strings are compared.
    /// </summary>
    static bool Same<T>(T a, T b)
        => JsonSerializer.Serialize(a, FormBodyJson.Options) == JsonSerializer.Serialize(b, FormBodyJson.Options);

    public static int Count(IEnumerable<FormChangeGroup> groups) => groups.Sum(g => g.Items.Count);
}

public static class FormDesignKeys
{
    // A short name nobody sees, from what they typed
    public static string Unique(string words, IEnumerable<string> taken, string fallback)
    {
        // With "name" and "name-2" taken, the result is "name-3". The 40-character cut and the
        // hyphen trim happen before the suffix is added.
        var key = SystemForms.Slug(words ?? "");
        if (key.Length == 0) key = fallback;
        if (key.Length > 40) key = key[..40].TrimEnd('-');
        var all = taken.ToHashSet(StringComparer.Ordinal);
        if (!all.Contains(key)) return key;
        var n = 2;
        while (all.Contains($"{key}-{n}")) n++;
        return $"{key}-{n}";
    }

    // A choice without a name keeps its words as its name, once each
    public static List<FormOptionDef> KeyOptions(IEnumerable<FormOptionDef> options)
    {
        // Options with no key and a blank label are dropped. Existing keys are reserved first, so
        // new keys never reuse them.
        var list = options.Where(o => !string.IsNullOrWhiteSpace(o.Label) || o.Key.Length > 0).ToList();
        var taken = list.Where(o => o.Key.Length > 0).Select(o => o.Key).ToList();
        var result = new List<FormOptionDef>();
        foreach (var o in list)
        {
            // Keyed options keep their key and only get a trimmed label. Unkeyed ones get a key
            // built from the untrimmed label.
            if (o.Key.Length > 0) { result.Add(o with { Label = o.Label.Trim() }); continue; }
            var key = Unique(o.Label, taken, "option");
            taken.Add(key);
            result.Add(new FormOptionDef(key, o.Label.Trim()));
        }
        return result;
    }

    // A column without a name keeps its words as its name
    public static List<FormFieldDef> KeyColumns(IEnumerable<FormFieldDef> columns)
    {
        var list = columns.ToList();
        var taken = list.Where(c => c.Key.Length > 0).Select(c => c.Key).ToList();
        var result = new List<FormFieldDef>();
        foreach (var c in list)
        {
            // Columns that have a key pass through unchanged. Unlike options, no column is dropped
            // and labels are not trimmed.
            if (c.Key.Length > 0) { result.Add(c); continue; }
            var key = Unique(c.Label, taken, "column");
            taken.Add(key);
            result.Add(c with { Key = key });
        }
        return result;
    }
}
