namespace Raldalio.Client.Words;

/// <summary>
/// One of the agency's words: the word to say, what it means, the words it
/// replaces, the patterns to avoid and a note on where it does not apply.
/// </summary>
public sealed record Term(
    string Key,
    string Preferred,
    string Because,
    string? Instead,
    IReadOnlyList<string> Avoid,
    string? Note = null)
{
    /// <summary>The word shown (<see cref="Preferred"/>).</summary>
    public string Word => Preferred;

    /// <summary>What the word means (<see cref="Because"/>).</summary>
    public string Means => Because;

    /// <summary>The words it replaces (<see cref="Instead"/>).</summary>
    public string? Was => Instead;
}
