/*
 * A numbered action holding what to do, an optional owner, a due date and a status, an optional
 * meeting and item number, and creation and modification stamps keyed by int.
 */
using Raldalio.Core.Governance;

namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovAction
{
    public int Id { get; set; }
    public int Number { get; set; }
    public string What { get; set; } = "";
    public int? OwnerId { get; set; }
    public DateTime Due { get; set; }
    public GovActionStatus Status { get; set; }
    public DateTime? ClosedOn { get; set; }
    public int? MeetingId { get; set; }
    public int? ItemNumber { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}
