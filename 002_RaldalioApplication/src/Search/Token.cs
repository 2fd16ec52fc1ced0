namespace Raldalio.Application.Search;

/// <summary>
/// One word of the query, carrying its POSITION. A token that owns its own position cannot be
/// stolen from.
/// </summary>
public sealed class Token
{
    /// <summary>
    /// The token's position in the query, so a rule binding it marks this word and not another with
    /// the same value.
    /// </summary>
    public int Index { get; init; }

    public string Value { get; init; } = "";

    /// <summary>Set once a rule binds this word; the free-text fallback drops the rest.</summary>
    public bool Consumed { get; set; }

    /// <summary>
    /// Bracketing consumed words shows in a trace which words a rule took and which reach the
    /// free-text fallback.
    /// </summary>
    public override string ToString() => Consumed ? $"[{Value}]" : Value;
}
