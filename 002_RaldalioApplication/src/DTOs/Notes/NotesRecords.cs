/*
 * Carries note tier options, each with a numeric Rank, and full person notes with their author,
 * category, tier and edit details.
 */
namespace Raldalio.Application.DTOs.Notes;

public sealed class NoteTierOptionDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Rank { get; set; }
}

public sealed class PersonNoteDto
{
    public int AuthorId { get; set; }
    public string AuthorName { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public bool CanChange { get; set; }
    public int CategoryId { get; set; }
    public string CategoryName { get; set; } = string.Empty;
    public DateTime Date { get; set; }
    /// <summary>
    /// Nullable text, while AuthorId and AuthorName always hold values.
    /// </summary>
    public string? EditedBy { get; set; }
    public int Id { get; set; }
    public bool IsWidest { get; set; }
    public int TierId { get; set; }
    public string TierName { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
}
