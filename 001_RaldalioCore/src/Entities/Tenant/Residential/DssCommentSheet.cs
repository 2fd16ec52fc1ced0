using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

// One comment sheet for a site and month. The staff record the
// period's significant events against the bed payments.
public class DssCommentSheet
{
    /// <summary>
    /// Key of the sheet; one sheet per site, month and year.
    /// </summary>
    public int Id { get; set; }

    public int SiteId { get; set; }
    /// <summary>
    /// Month and Year are separate ints rather than a date.
    /// </summary>
    public int Month { get; set; }
    public int Year { get; set; }

    public DssCommentSheetStatus Status { get; set; }

    /// <summary>
    /// GeneratedBy and GeneratedDate are null for a sheet not yet generated.
    /// </summary>
    public int? GeneratedBy { get; set; }
    public DateTime? GeneratedDate { get; set; }

    /// <summary>
    /// SubmittedBy and SubmittedDate are null until the sheet is submitted.
    /// </summary>
    public int? SubmittedBy { get; set; }
    public DateTime? SubmittedDate { get; set; }

    public string? Notes { get; set; }

    /// <summary>
    /// Starts as an empty list, so Items is never null on a new sheet.
    /// </summary>
    public virtual ICollection<DssCommentSheetItem> Items { get; set; } = new List<DssCommentSheetItem>();
}
