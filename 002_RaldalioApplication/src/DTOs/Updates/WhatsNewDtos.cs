namespace Raldalio.Application.DTOs.Updates;

/// <summary>
/// One line of the WhatsNew list as a user sees it: the text, the guide link,
/// the narrow sheet, the version and branch it belongs to, and when it went live.
/// </summary>
public sealed record WhatsNewLineDto(
    long Id,
    string Part,
    string Version,
    string Branch,
    string Text,
    string Guide,
    string Narrow,
    DateTime LiveAt);

/// <summary>
/// What a user is shown and what they have dismissed.
/// </summary>
public sealed record WhatsNewDto(IReadOnlyList<WhatsNewLineDto> Lines, IReadOnlyList<long> Seen, DateTime? Since);

/// <summary>A user's dismissals on one sheet.</summary>
public sealed record WhatsNewSeenRequest(string Sheet, IReadOnlyList<long> Ids);

/// <summary>
/// One line of the publishing format: Key, Part, Version, Tag, Branch, Text,
/// Guide, Narrow and the time it goes live.
/// </summary>
public sealed record WhatsNewPostLine(
    string Key,
    string Part,
    string Version,
    string Tag,
    string Branch,
    string Text,
    string Guide,
    string Narrow,
    DateTime LiveAt);

/// <summary>
/// What one WhatsNew publishing arrived as: the lines in document order.
/// </summary>
public sealed record WhatsNewPostRequest(IReadOnlyList<WhatsNewPostLine> Lines);

/// <summary>
/// What a post did: how many lines were added, how many were kept, and what
/// was refused, one entry each.
/// </summary>
public sealed record WhatsNewPostResult(int Added, int Kept)
{
    /// <summary>
    /// Defaults to an empty array so a result built with only the two counts never has a null
    /// Refused list; callers can enumerate it without a check. Set it through the initializer when
    /// a post turns lines away, one entry per refused line.
    /// </summary>
    public IReadOnlyList<string> Refused { get; init; } = Array.Empty<string>();
}
