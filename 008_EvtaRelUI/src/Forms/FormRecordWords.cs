using Raldalio.Application.DTOs.Forms;

namespace EvtaRel.UI.Forms;

/// <summary>The words and colours a form page shows, computed from a form read —
/// the date stamps, who the team leaders are, and how bad a level reads.</summary>
public static class FormRecordWords
{
    /// <summary>
    /// Invariant culture keeps month names in English whatever the server culture is.
    /// </summary>
    public static string Day(DateTime? d) => d?.ToString("d MMM yy", System.Globalization.CultureInfo.InvariantCulture) ?? "";

    /// <summary>A date as the user reads it, in NZ time. Blank for a row that has none.</summary>
    public static string Stamp(DateTime? d) => Raldalio.Core.Time.NzStamp.ToStamp(d, "d MMM yy", "");

    /// <summary>The two team leaders, first names only. When both have the same team
    /// leader, they are named once.</summary>
    public static string? Leaders(FormRecordDto r)
    {
        // Only the first word of each name is used; a blank or spaced-only name stays as it was
        // given.
        var author = First(r.Row.AuthorName);
        var client = r.Row.ClientName is { } person ? First(person) : null;
        var aLeader = r.AuthorLeaderName;
        var cLeader = r.ClientLeaderName;
        // Equal leader names are merged into one sentence; a missing leader on one side drops that
        // side entirely.
        return (aLeader, cLeader) switch
        {
            (null, null) => null,
            (_, null) => author + "'s team leader is " + aLeader,
            (null, _) => client + "'s team leader is " + cLeader,
            (var a, var b) when a == b => $"{a} is team leader for both {author} and {client}",
            (var a, var b) => $"{author}'s team leader is {a} · {client}'s team leader is {b}",
        };
    }

    /// <summary>
    /// A split that finds no word, as with an empty string, returns the name unchanged rather than
    /// throwing.
    /// </summary>
    private static string First(string name) => name.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries) is [var first, ..] ? first : name;

    /// <summary>The level's mark on a page that shows one level: serious reads red, a
    /// non-serious level above the bottom reads amber, the bottom level reads plainly.
    /// Null for a form that has no levels.</summary>
    public static string? LevelTone(FormRecordDto r)
    {
        // The urgent flag and the two legacy words are checked before the scale, so old forms
        // without levels still get a tone.
        if (r.Row.Urgent) return "bad";
        if (r.Row.Level == Raldalio.Core.Forms.LegacyForms.LevelWord("legacy-serious")) return "bad";
        if (r.Row.Level == Raldalio.Core.Forms.LegacyForms.LevelWord("legacy-nonserious")) return null;
        if (r.Body.Levels is not { } levels || r.Body.Field(levels.Field) is not { } field) return null;
        // Levels switched off are removed before indexing, so "above the bottom" means above the
        // lowest active level.
        var active = field.ScaleLevels.Where(l => !l.Off).ToList();
        var index = active.FindIndex(l => l.Name == r.Row.Level);
        // A level name not on the active scale gives no tone rather than a guess.
        return index < 0 ? null : active[index].Serious ? "bad" : index > 0 ? "warn" : null;
    }
}
