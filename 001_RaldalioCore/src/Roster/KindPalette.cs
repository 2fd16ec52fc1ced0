namespace Raldalio.Core.Roster;

/// <summary>Which of a swatch's association colours a kind wears.</summary>
public static class KindPalette
{
    /// <summary>The colours a kind can wear.</summary>
    public static readonly IReadOnlyList<string> Keys = ["teal", "cyan", "indigo", "rose", "amber", "orange", "violet", "blue", "grey",
                                                         "green", "sky", "purple", "apricot", "coral", "pink", "yellow", "royal", "silver"];

    /// <summary>Yes if the key is one a kind can wear.</summary>
    public static bool IsKey(string? key) => key is not null && Keys.Contains(key, StringComparer.Ordinal);

    /// <summary>The word a colour is called by, in sentence case, for a heading.</summary>
    public static string Word(string key) => key.Length == 0 ? key : char.ToUpperInvariant(key[0]) + key[1..];
}
