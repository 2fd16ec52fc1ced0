using System.Text.Json.Serialization;

namespace Raldalio.Core.Governance;

/// <summary>
/// One block of a Policy: a paragraph, a heading, a clause or a bullet. <see cref="Text"/> is the
/// words; emphasis rides beside them (<see cref="PolicySpan"/>) and never as markup.
/// </summary>
/// <param name="Id">The block's own identity within its version.</param>
/// <param name="Kind">What the block is -- and so how it is rendered.</param>
/// <param name="Text">The block's words -- plain text.</param>
public sealed record PolicyBlock(string Id, PolicyBlockKind Kind, string Text)
{
    /// <summary>The block's identity, under its short wire name.</summary>
    [JsonPropertyName("i")] public string Id { get; init; } = Id;

    /// <summary>The block's kind, under its short wire name.</summary>
    [JsonPropertyName("k")] public PolicyBlockKind Kind { get; init; } = Kind;

    /// <summary>The block's visible words, under their short wire name.</summary>
    [JsonPropertyName("t")] public string Text { get; init; } = Text;
}

/// <summary>A stretch of one block's text that its author pressed emphasis on, kept beside the words
/// instead of inside them.</summary>
/// <param name="Text">The exact characters of the run.</param>
/// <param name="Bold">Pressed bold.</param>
/// <param name="Italic">Pressed italic.</param>
public sealed record PolicySpan(string Text, bool Bold, bool Italic);
