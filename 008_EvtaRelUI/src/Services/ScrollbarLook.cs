namespace EvtaRel.UI.Services;

/// How the scrollbars look, and the readings that say so.
///
/// Three details, and a choice of each, in **Settings**: how wide a bar is, whether it
/// stays put or shows only as the pointer passes, and what colour it is.
public static class ScrollbarLook
{
    public const string SizeReading = "look.scrollsize";
    public const string ShowReading = "look.scrollshow";
    public const string ColourReading = "look.scrollcolour";

    public const string Standard = "standard";
    public const string OnHover = "hover";
    public const string Always = "always";

    public const string Quiet = "quiet";
    public const string Strong = "strong";
    public const string Accent = "accent";

    public static string Size(string? stored) => Known(Sizes, stored) ?? Standard;
    public static string Colour(string? stored) => Known(Colours, stored) ?? Quiet;
    /// <summary>
    /// Only the exact string "always" counts; "hover", null or anything else means shown on hover.
    /// </summary>
    public static bool AlwaysShown(string? stored) => stored == Always;

    public static string SizeName(string key) => Name(Sizes, key);

    public static string Summary(string size, bool always)
        => always ? $"{SizeName(Size(size))}, always shown" : SizeName(Size(size));

    /// What the three parts come to under a worn theme; a part left at its default is blank.
    /// Under High contrast or Offline the accent colour gives way to the strong one.
    public static (string Size, string Show, string Colour) Wear(
        string wornTheme, string size, bool always, string colour)
    {
        var standard = Size(size);
        var muted = Colour(colour);
        // The highcontrast/offline check sits inside the Accent test, so other colours pass
        // through unchanged under those themes.
        if (muted == Accent && wornTheme is "highcontrast" or "offline")
            muted = Strong;
        // Blank means default, so a stored "standard" or "quiet" comes back as "" just as an
        // unknown one does.
        return (
            standard == Standard ? "" : standard,
            always ? Always : "",
            muted == Quiet ? "" : muted);
    }

    /// <summary>
    /// An unknown or null reading yields the default tuple, whose Key is null, so callers fall back
    /// with ??.
    /// </summary>
    private static string? Known(IReadOnlyList<(string Key, string Name, string Desc)> list, string? stored)
        => list.FirstOrDefault(o => o.Key == stored).Key;

    /// <summary>
    /// An unknown key is returned as its own name rather than blank.
    /// </summary>
    private static string Name(IReadOnlyList<(string Key, string Name, string Desc)> list, string key)
        => list.FirstOrDefault(o => o.Key == key).Name ?? key;

    public static readonly IReadOnlyList<(string Key, string Name, string Desc)> Sizes =
    [
        (Standard, "Standard", "Thin, as it has always been"),
        ("large", "Large", "Wider, and easier to grab"),
        ("xlarge", "Extra large", "The widest, and the easiest to grab"),
    ];

    public static readonly IReadOnlyList<(string Key, string Name, string Desc)> Colours =
    [
        (Quiet, "Quiet", "Soft, as it has always been"),
        (Strong, "Strong", "The colour of the words, so it stands out"),
        (Accent, "Your accent", "The colour you chose under Appearance"),
    ];
}
