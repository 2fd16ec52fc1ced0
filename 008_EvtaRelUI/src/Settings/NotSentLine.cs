namespace EvtaRel.UI.Settings;

/// <summary>
/// One sentence about the form, cut into the three pieces the screen lays out in a row: the first words, the
/// form's name on its own so it can be made to look like a link, and the rest.
/// </summary>
public readonly record struct NotSentLine(string Lead, string Reference, string Tail)
{
    /// <summary>The sentence read as one, exactly as it would be read aloud.</summary>
    public string Text => Lead + Reference + Tail;
}
