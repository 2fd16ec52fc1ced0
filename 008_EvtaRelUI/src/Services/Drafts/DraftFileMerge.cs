using System.Text.Json;
using System.Text.Json.Nodes;

namespace EvtaRel.UI.Services.Drafts;

/// <summary>
/// Joins two copies of one drafts file, keeping for each key the entry saved last.
/// </summary>
/// <remarks>
/// <para>
/// Pure: text in, text out, nothing read from disk, nothing from a clock.
/// </para>
/// <para>
/// The merge is at the draft level, not within one: each entry is taken whole rather than
/// reconciling two drafts' fields, so the winner is a state that really was saved, exactly
/// as it stands.
/// </para>
/// <para>
/// A copy that does not parse as a JSON array cannot be merged, and the other copy is
/// returned as it stands.
/// </para>
/// </remarks>
public static class DraftFileMerge
{
    /// <summary>
    /// The union of both copies' entries, keyed by each entry's <c>Key</c>.
    /// </summary>
    /// <param name="current">The file as it now reads on disk.</param>
    /// <param name="other">The other copy of the file.</param>
    public static string Merge(string current, string other)
    {
        var first = Parse(current);
        var second = Parse(other);

        // A copy that cannot be read is the survivable failure: the other one is returned
        // unchanged.
        if (second is null)
        {
            // Checked first, so when neither copy parses the disk copy is the one returned.
            return current;
        }

        if (first is null)
        {
            return other;
        }

        var entries = new Dictionary<string, JsonObject>(StringComparer.Ordinal);

        // Ordered by SavedAtUtc within a key: a tie goes to the entry seen first, which is
        // the disk's copy.
        foreach (JsonNode? node in first.Concat(second))
        {
            if (node is not JsonObject entry)
            {
                // Entries that are not objects, such as nulls or numbers, are dropped from the
                // result.
                continue;
            }

            var key = KeyOf(entry);
            if (key is null)
            {
                // An entry with no string Key is dropped rather than kept under a made-up key.
                continue;
            }

            // Strictly less than, so an equal time keeps the earlier entry. An unreadable
            // SavedAtUtc counts as MinValue and loses to any readable one.
            if (!entries.TryGetValue(key, out var existing) || SavedAt(existing) < SavedAt(entry))
            {
                entries[key] = entry;
            }
        }

        // Deep-cloned: a JsonNode has one parent at a time, and these still belong to the
        // two copies being merged.
        return new JsonArray(entries.Values.Select(static e => e.DeepClone()).ToArray())
            .ToJsonString();
    }

    /// <summary>
    /// Null when the text is not a JSON array --- which includes an empty or blank file.
    /// </summary>
    private static JsonArray? Parse(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        try
        {
            // Valid JSON that is not an array, such as an object, also comes back as null.
            return JsonNode.Parse(text) as JsonArray;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static string? KeyOf(JsonObject draft) =>
        draft["Key"] is JsonValue value && value.TryGetValue<string>(out string? key) ? key : null;

    private static DateTime SavedAt(JsonObject draft) =>
        draft["SavedAtUtc"] is JsonValue value && value.TryGetValue<DateTime>(out DateTime at)
            ? at
            : DateTime.MinValue;
}
