using System.Text.Json;
using System.Text.Json.Serialization;

namespace Raldalio.Application.Updates;

/// <summary>
/// What this person last saw of What's new: when they opened it, and the ids of the lines they
/// were being shown at the time, so a line is flagged new once even though it is revisited.
/// </summary>
public sealed record WhatsNewSeen(DateTime Since, IReadOnlyList<long> Ids)
{
    /// <summary>One per person per sheet, like the Library's list of favourites.</summary>
    public static string KeyFor(WhatsNewSheet sheet) => "WhatsNew.Seen." + (sheet == WhatsNewSheet.Phone ? "Phone" : "Pc");

    /// <summary>The ids are capped so a person who never lets the flags lapse cannot leave all of history here.</summary>
    public const int MaxLength = 4000;

    /// <summary>
    /// A first visit counts lines from FirstTimeDays back as new, so with a 7-day window the last
    /// week's changes are flagged.
    /// </summary>
    public static WhatsNewSeen First(DateTime nowUtc) => new(nowUtc.AddDays(-WhatsNewRules.FirstTimeDays), Array.Empty<long>());

    public static WhatsNewSeen? Parse(string? json)
    {
        // A missing or blank value reads as never visited, and so does JSON that fails to parse or
        // has no Since, leaving the caller to start over with First.
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            // The stored name is "seen" in camel case, not "ids", so renaming Stored's members
            // changes what older values read back as.
            Stored? s = JsonSerializer.Deserialize<Stored>(json, Json);
            return s?.Since == null
                ? null
                : new WhatsNewSeen(DateTime.SpecifyKind(s.Since.Value, DateTimeKind.Utc), s.Seen ?? []);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The same record with these ids noted, as seen, and the lines still listed carried forward -
    /// the lines no longer being shown are forgotten, which is what lets the list stay short.
    /// </summary>
    public WhatsNewSeen With(IEnumerable<long> shown, IReadOnlyCollection<long> stillListed)
    {
        ArgumentNullException.ThrowIfNull(shown);
        ArgumentNullException.ThrowIfNull(stillListed);
        ISet<long> listed = stillListed as ISet<long> ?? stillListed.ToHashSet();
        // Ids no longer listed are dropped here, which keeps the record bounded by what the page
        // shows as well as by MaxLength.
        List<long> ids = Ids.Concat(shown).Where(listed.Contains).Distinct().Order().ToList();
        var next = this with { Ids = ids };

        // The oldest go rather than the newest.
        while (next.ToJson().Length > MaxLength && ids.Count > 0)
        {
            ids.RemoveAt(0);
            next = this with { Ids = ids };
        }

        return next;
    }

    /// <summary>
    /// Since is always written as UTC, so Parse can mark it as UTC on the way back.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(new Stored(DateTime.SpecifyKind(Since, DateTimeKind.Utc), Ids.ToList()), Json);

    /// <summary>Web defaults: camel-case names, case-insensitive reading.</summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private sealed record Stored(DateTime? Since, List<long>? Seen);
}
