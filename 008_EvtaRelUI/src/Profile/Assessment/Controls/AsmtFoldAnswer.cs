namespace EvtaRel.UI.Profile.Assessment.Controls;

/// <summary>
/// One line of an answer written into a folding item on the sheet: its text, an optional line under it, and
/// whether it takes the full width. Muted reads as a quiet line (what was left as it stood); AsSource as the
/// person's or a supporter's own words; Tilted leans the words as a quote does.
/// </summary>
public sealed record AsmtFoldAnswer(string Text, string Sub = null, bool Wide = false, bool IsHeading = false,
    bool Muted = false, bool AsSource = false, bool Tilted = false)
{
    /// <summary>A line that reads as a heading among its questions, not as one of them.</summary>
    public static AsmtFoldAnswer Heading(string text) => new(text, null, false, true);
}
