namespace EvtaRel.UI.Admin;

/// <summary>One label and value in a detail panel's list.</summary>
/// <remarks><paramref name="Mono"/> sets a value off when it is the value.
/// <paramref name="IsAnswer"/> marks a word instead: "Never" is the whole
/// of what happened, not a value to set off or copy.</remarks>
public sealed record AccessField(
    string Label,
    string Value,
    bool Mono = false,
    bool IsAnswer = false,
    bool Copyable = false,
    string? Tag = null,
    bool TagWarns = false)
{
    /// <summary>
    /// Whitespace counts as no tag, so a blank tag never draws an empty chip.
    /// </summary>
    public bool HasTag => !string.IsNullOrWhiteSpace(Tag);

    /// <summary>
    /// One field: a value that is set prints, one that is not reads "Unknown".
    /// An answer and something that has to be copied out of the panel are kept at
    /// that distance, because what is printed is what is offered for the clipboard
    /// and a word is not a sign-in name.
    /// </summary>
    public static AccessField Of(
        string label, string? value, bool mono = false, bool copyable = false,
        string? tag = null, bool tagWarns = false)
    {
        // Null, empty and whitespace all become "Unknown", which IsAnswerWord then treats as an
        // answer.
        var text = string.IsNullOrWhiteSpace(value) ? "Unknown" : value!;
        var word = IsAnswerWord(text);
        // An answer word is never mono and never copyable, even when the caller asks for both, so
        // "Never" cannot be offered as a sign-in name.
        return new(label, text, mono && !word, word, copyable && !word, tag, tagWarns);
    }

    /// <summary>
    /// Exact, case-sensitive matches only; "never" or "Not Set" would print as an ordinary value.
    /// </summary>
    private static bool IsAnswerWord(string value) =>
        value == "Never" || value == "None" || value == "Not set" || value == "Unknown";
}
