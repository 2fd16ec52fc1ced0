namespace Raldalio.Core.Roster;

/// <summary>
/// What a worker's own shift note can say about what was entered for them.
/// </summary>
public static class ShiftNoteRules
{
    /// <summary>
    /// Whether a PC3 line worth showing sits above a worker's own note: the support plan
    /// says something, and it says something different. Compared across whitespace, so
    /// the same text with other spacing or line breaks is still the same note.
    /// </summary>
    public static bool Differs(string? pc3, string own)
        => !string.IsNullOrWhiteSpace(pc3) && !string.Equals(Squash(pc3), Squash(own), StringComparison.Ordinal);

    /// <summary>
    /// The text with every run of whitespace collapsed to one space, and empty for a
    /// blank text.
    /// </summary>
    private static string Squash(string text)
        => string.IsNullOrWhiteSpace(text)
            ? ""
            : string.Join(' ', text.Split(default(char[]?), StringSplitOptions.RemoveEmptyEntries));
}
