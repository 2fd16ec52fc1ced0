namespace EvtaRel.UI.Services;

/// <summary>
/// What a webview is told about itself, decided in one place.
/// </summary>
public static class DocumentLookRules
{
    /// <summary>The document theme the platform's own colour scheme wins with.</summary>
    public const string ForcedTheme = "highcontrast";

    /// <summary>The document theme a failing connectivity check wears. Never stored.</summary>
    public const string OfflineTheme = "offline";

    /// <summary>The value that turns "More colour" on.</summary>
    public const string MoreColour = "more";

    /// <summary>
    /// Which theme is worn, and with which accent: a forced platform colour
    /// scheme wins absolutely, then offline (except over High Contrast), and
    /// otherwise the user's own theme.
    ///
    /// The worn theme comes back lower-cased: it becomes a request's argument
    /// and an attribute value.
    /// </summary>
    public static (string Theme, string Accent) Wear(string ownTheme, string ownAccent, bool forced, bool offline) =>
        forced ? (ForcedTheme, string.Empty)
            : offline && ownTheme != "HighContrast" ? (OfflineTheme, string.Empty)
            : (ownTheme.ToLowerInvariant(), ownAccent);

    /// <summary>
    /// What More Colour reads as, given what is worn.  A forced or offline look
    /// never wears it.
    /// </summary>
    public static string Colour(string wornTheme, bool more) =>
        more && wornTheme != ForcedTheme && wornTheme != OfflineTheme ? MoreColour : string.Empty;
}
