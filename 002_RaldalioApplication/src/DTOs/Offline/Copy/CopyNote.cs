namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// A note about the person in an offline copy: the members of a person note that
/// the copy carries, by the same names.
/// </summary>
public sealed record CopyNote
{
    public int Id { get; init; }
    public string Title { get; init; } = string.Empty;
    public string Body { get; init; } = string.Empty;
    public DateTime Date { get; init; }
    public int AuthorId { get; init; }
    public string AuthorName { get; init; } = string.Empty;
    public int CategoryId { get; init; }
    public string CategoryName { get; init; } = string.Empty;
    public int TierId { get; init; }
    public string TierName { get; init; } = string.Empty;
    public bool IsWidest { get; init; }
    public string? EditedBy { get; init; }
}
