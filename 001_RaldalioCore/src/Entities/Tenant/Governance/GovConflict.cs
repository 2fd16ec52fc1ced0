/*
 * Ties an interest id to one item of a meeting, with text on how it was managed.
 */
namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovConflict
{
    public int Id { get; set; }
    public int MeetingId { get; set; }
    public int ItemNumber { get; set; }
    public int InterestId { get; set; }
    public string Managed { get; set; } = "";
}
