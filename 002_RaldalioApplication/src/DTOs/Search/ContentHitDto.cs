namespace Raldalio.Application.DTOs.Search;

/// <summary>
/// One match from a search of the content written about people:
/// the person it belongs to, a title and snippet, when it was
/// written (<c>When</c>) and where it is found (<c>Route</c>).
/// </summary>
public sealed record ContentHitDto(
    int Id,
    int PersonId,
    string PersonName,
    string Title,
    string Snippet,
    DateTime? When,
    string Route);
