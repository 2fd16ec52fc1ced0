/*
 * Holds a site note with a category and a view level. The read shape adds edit and creation
 * tracking, and the save request defaults the view level.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class SiteNoteDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public SiteNoteCategory Category { get; set; }
    public SiteNoteViewLevel ViewLevel { get; set; }
    public Guid? EditedBy { get; set; }
    public DateTime? EditedAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
}

public class SaveSiteNoteRequest
{
    public int SiteId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Content { get; set; } = string.Empty;
    public SiteNoteCategory Category { get; set; }
    /// <summary>
    /// A request that omits ViewLevel carries AllStaff rather than whatever the enum's default
    /// value is.
    /// </summary>
    public SiteNoteViewLevel ViewLevel { get; set; } = SiteNoteViewLevel.AllStaff;
}
