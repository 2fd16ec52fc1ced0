namespace EvtaRel.UI.Profile.Assessment.Controls;

/// <summary>
/// One line of an answer written into a folding item on the sheet: its text, an optional line under it, and
/// whether it takes the full width.
/// </summary>
public sealed record AsmtFoldAnswer(string Text, string Sub = null, bool Wide = false, bool IsHeading = false)
{
    /// <summary>A line that reads as a heading among its questions, not as one of them.</summary>
    public static AsmtFoldAnswer Heading(string text) => new(text, null, false, true);
}
