namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One entry on a safeguarding report's own log of what is being done, decided, and why.
/// </summary>
public class CommunityReportEvent
{
    /// <summary>
    /// Store key; events are added one per step and read back in OccurredUtc order.
    /// </summary>
    public int Id { get; set; }
    public int ReportId { get; set; }
    public DateTime OccurredUtc { get; set; }
    /// <summary>
    /// The team member who acted, or null for an entry nobody made.
    /// </summary>
    public int? ActorUserId { get; set; }
    public CommunityReportEventKind Kind { get; set; }
    public string Text { get; set; } = string.Empty;
}
