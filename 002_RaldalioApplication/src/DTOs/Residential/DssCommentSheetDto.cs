using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class DssCommentSheetListDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }

    /// <summary>1-12.</summary>
    public int Month { get; set; }
    public int Year { get; set; }

    /// <summary>
    /// Status is the workflow state; GeneratedDate and SubmittedDate hold when those steps
    /// happened.
    /// </summary>
    public DssCommentSheetStatus Status { get; set; }

    /// <summary>Null until generated.</summary>
    public DateTime? GeneratedDate { get; set; }
    public DateTime? SubmittedDate { get; set; }

    /// <summary>
    /// Includes processed rows; UnprocessedCount is the part still outstanding.
    /// </summary>
    public int ItemCount { get; set; }

    /// <summary>Items not yet processed.</summary>
    public int UnprocessedCount { get; set; }
}

public class DssCommentSheetDetailDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public string? SiteName { get; set; }

    public int Month { get; set; }
    public int Year { get; set; }

    public DssCommentSheetStatus Status { get; set; }
    public DateTime? GeneratedDate { get; set; }
    public DateTime? SubmittedDate { get; set; }
    public string? Notes { get; set; }

    public List<DssCommentSheetItemDto> Items { get; set; } = new();
}

public class DssCommentSheetItemDto
{
    public int Id { get; set; }
    public int SheetId { get; set; }

    /// <summary>Filled on the region sheet, where there are several houses; null on a site sheet.</summary>
    public string? SiteName { get; set; }

    public DssEventType EventType { get; set; }

    /// <summary>
    /// Null on rows that name no client, such as some hand-keyed rows.
    /// </summary>
    public int? ClientId { get; set; }
    public string? ClientName { get; set; }
    public string? ClientNhi { get; set; }
    public DateTime? ClientDateOfBirth { get; set; }

    /// <summary>The event's date.</summary>
    public DateTime EventDate { get; set; }

    /// <summary>Through - null when the event is a single day.</summary>
    public DateTime? EndDate { get; set; }

    public bool Processed { get; set; }
    public DateTime? ProcessedDate { get; set; }

    /// <summary>Row wasn't generated - keyed in by hand.</summary>
    public bool ManualEntry { get; set; }

    /// <summary>This row's wording was changed by hand.</summary>
    public bool Edited { get; set; }

    /// <summary>The underlying record has changed since this row was written - flags a re-check.</summary>
    public bool RecordChanged { get; set; }

    /// <summary>
    /// What the record would say now, when it differs from what's on this row. Null otherwise.
    /// </summary>
    public string? RecordText { get; set; }

    /// <summary>The client has been left off the records.</summary>
    public bool LeftOff { get; set; }

    public string Description { get; set; } = string.Empty;
}

/// <summary>
/// Month is expected as 1-12, but there is no validation attribute enforcing it.
/// </summary>
public class GenerateDssCommentSheetRequest
{
    public int SiteId { get; set; }

    /// <summary>1-12.</summary>
    public int Month { get; set; }
    public int Year { get; set; }
}

public class UpdateDssCommentSheetRequest
{
    public DssCommentSheetStatus? Status { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// Every field is nullable, so a field left null is not applied and one request can change a single
/// field.
/// </summary>
public class UpdateDssCommentSheetItemRequest
{
    public string? Description { get; set; }
    public bool? Processed { get; set; }

    /// <summary>Record the client as left off the records for this site.</summary>
    public bool? LeftOff { get; set; }

    /// <summary>Put the record's current text onto this row.</summary>
    public bool? UseRecordText { get; set; }
}
