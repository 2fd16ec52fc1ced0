namespace Raldalio.Core.Entities.Tenant.Agreements;

/// <summary>
/// Snapshot of a participant's active needs at the moment a document is created.
/// Stored per-document so that later edits to the source SupportNeed rows do not
/// alter what was printed or passed around.
/// </summary>
public class SaNeedSnapshot
{
    /// <summary>
    /// SupportNeedId keeps the link to the source row; the other fields are copies taken at that
    /// time.
    /// </summary>
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public int SupportNeedId { get; set; }
    public string? Description { get; set; }
    public int? LifeDomainId { get; set; }
    public string? LifeDomainName { get; set; }
    public string? Category { get; set; }
    public bool IsActive { get; set; }
    public DateTime DateCreated { get; set; }
}
