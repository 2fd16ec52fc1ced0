using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

// One event on a comment sheet.
public class DssCommentSheetItem
{
    /// <summary>
    /// Key of the item.
    /// </summary>
    public int Id { get; set; }

    public int SheetId { get; set; }
    public virtual DssCommentSheet? Sheet { get; set; }

    public DssEventType EventType { get; set; }
    public int? ClientId { get; set; }          // null = whole-site event
    public virtual User? Client { get; set; }

    /// <summary>
    /// EndDate is null for an event on a single day.
    /// </summary>
    public DateTime EventDate { get; set; }
    public DateTime? EndDate { get; set; }

    public string Description { get; set; } = string.Empty;

    /// <summary>
    /// Processed and ProcessedDate record when the event has been acted on.
    /// </summary>
    public bool Processed { get; set; }
    public DateTime? ProcessedDate { get; set; }
    /// <summary>
    /// Set for rows entered by hand rather than generated.
    /// </summary>
    public bool ManualEntry { get; set; }

    // Edited marks a row whose description was changed after it was
    // generated; RecordText remembers the original. LeftOff marks a
    // generated row moved off the sheet — kept for reference rather
    // than deleted.
    public bool Edited { get; set; }
    public string? RecordText { get; set; }
    public bool LeftOff { get; set; }
}
