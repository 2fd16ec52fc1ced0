namespace EvtaRel.UI.Services;

/// <summary>
/// What the backdrop is made of: a pattern, a tint and how pronounced the lines are,
/// each stored as a reading.
/// </summary>
public static class BackdropLook
{
    public const string PatternReading = "look.backdrop";
    public const string TintReading = "look.tint";
    public const string LinesReading = "look.lines";

    // The stored form is the key itself.
    public const string None = "none";

    public const string DefaultLines = "light";

    /// <summary>
    /// Keys that do not exist fall back, so a value written by a later version never blanks
    /// the backdrop on this one.
    /// </summary>
    public static string Pattern(string? stored) => Known(Patterns, stored) ?? None;
    public static string Tint(string? stored) => Known(Tints, stored) ?? None;
    /// <summary>The line strength, falling back to the default.</summary>
    public static string LineStrength(string? stored) => Known(Lines, stored) ?? DefaultLines;

    public static string PatternName(string key) => Name(Patterns, key);
    public static string TintName(string key) => Name(Tints, key);
    public static string LinesName(string key) => Name(Lines, key);

    /// <summary>
    /// Whether anything will be drawn at all: a pattern or a tint.
    /// </summary>
    public static bool Any(string pattern, string tint) => pattern != None || tint != None;

    /// <summary>
    /// Strips the backdrop from a worn theme. High contrast and Offline wear none.
    /// </summary>
    public static (string Pattern, string Tint, string Lines) Wear(string? wornTheme, string? pattern, string? tint, string? lines)
    {
        // Empty strings, not None, so these themes draw no backdrop at all.
        if (wornTheme == "highcontrast" || wornTheme == "offline") return ("", "", "");
        var p = Pattern(pattern);
        var t = Tint(tint);
        // Lines are dropped whenever there is no pattern, since a tint alone has no lines to draw.
        return (p == None ? "" : p, t == None ? "" : t, p == None ? "" : LineStrength(lines));
    }

    /// <summary>
    /// Keys are sign-in surfaces; each value must be a key in Patterns.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> SignInPatterns = new Dictionary<string, string>
    {
        ["pc"] = "ribbon", ["web"] = "network", ["terminal"] = "terrain", ["visitorlog"] = "circles",
    };

    public static readonly IReadOnlyList<(string Key, string Name)> Patterns = new[]
    {
        (None, "None"),
        ("network", "Network"),
        ("ribbon", "Ribbon"),
        ("terrain", "Terrain"),
        ("circles", "Circles of support"),
        ("woven", "Woven"),
        ("contours", "Contour lines"),
        ("nebula", "Nebula"),
        ("constellations", "Constellations"),
        ("waves", "Waves"),
        ("ripples", "Ripples"),
        ("honeycomb", "Honeycomb"),
        ("graph", "Graph paper"),
        ("diagonals", "Fine diagonals"),
        ("dots", "Dot grid"),
    };

    public static readonly IReadOnlyList<(string Key, string Name)> Tints = new[]
    {
        (None, "None"),
        ("faint", "Faint"),
        ("light", "Light"),
        ("strong", "Strong"),
    };

    public static readonly IReadOnlyList<(string Key, string Name)> Lines = new[]
    {
        ("faint", "Faint"),
        ("light", "Light"),
        ("strong", "Strong"),
    };

    /// <summary>
    /// Only a key in the list is returned, so null or an unknown key always yields null here.
    /// </summary>
    private static string? Known(IReadOnlyList<(string Key, string Name)> list, string? stored)
        => list.Any(o => o.Key == stored) ? stored! : null;

    /// <summary>
    /// For a key not in the list, FirstOrDefault gives a default tuple whose Name is null, so the
    /// key itself is shown.
    /// </summary>
    private static string Name(IReadOnlyList<(string Key, string Name)> list, string key)
        => (list.FirstOrDefault(o => o.Key == key)).Name ?? key;
}
