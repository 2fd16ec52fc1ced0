namespace Raldalio.Core.Replay;

/// <summary>
/// What the server may reply to an add-a-note attempt with.
/// </summary>
/// <remarks>
/// The codes are decided in one place, so the app's handling and its messages read the same words.
/// </remarks>
public static class NoteAddCodes
{
    /// <summary>
    /// The app matches on these exact strings, so renaming one changes what it receives.
    /// </summary>
    public const string TitleRequired = "TITLE_REQUIRED";
    public const string TitleTooLong = "TITLE_TOO_LONG";
    public const string BodyRequired = "BODY_REQUIRED";

    /// <summary>The category named is not one that can be used.</summary>
    public const string CategoryInvalid = "CATEGORY_INVALID";
    /// <summary>
    /// Both of these are also in AfterKeyLookup, alongside codes written there as literals with no
    /// constant of their own.
    /// </summary>
    public const string TierGone = "TIER_GONE";
    public const string TierTooNarrow = "TIER_TOO_NARROW";

    /// <summary>
    /// Whether a code is one an add can be answered with once its request key has been looked up.
    /// </summary>
    public static bool AfterKeyLookup(string? code) => code is
        "KEY_REUSED_CHANGED" or "SENT_SINCE_DELETED" or TitleRequired or TitleTooLong
            or BodyRequired or CategoryInvalid or TierGone or TierTooNarrow or "REQUEST_KEY_IN_USE"
                or "ALREADY_SENT";
}
