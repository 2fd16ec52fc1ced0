using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster;

// One entry in the history of changes to a shift, visit or series.
public class ApptChange
{
    /// <summary>
    /// A long key, since change history grows with every edit.
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// ShiftId, VisitId and SeriesId are each nullable; which are set depends on what the change
    /// touched.
    /// </summary>
    public int? ShiftId { get; set; }
    public int? VisitId { get; set; }
    public int? SeriesId { get; set; }

    public ChangeArea Area { get; set; }
    /// <summary>
    /// Defaults to an empty string so the column is never null.
    /// </summary>
    public string Action { get; set; } = "";

    public string? Changes { get; set; }
    public string? Summary { get; set; }
    public string? Reason { get; set; }

    public int? ByUserId { get; set; }
    public DateTime At { get; set; }

    /// <summary>
    /// Changes saved in one operation can share an OperationId.
    /// </summary>
    public string? OperationId { get; set; }
    public int? LegacyAuditId { get; set; }
}
