/*
 * A meeting of a given type and date, with an optional chair, its status, optional ConfirmsId and
 * ApprovedAtId ids, the date it was approved, general business text, and creation and modification
 * stamps.
 */
using Raldalio.Core.Governance;

namespace Raldalio.Core.Entities.Tenant.Governance;

public class GovMeeting
{
    public int Id { get; set; }
    public GovMeetingType Type { get; set; }
    public DateTime Date { get; set; }
    public int? ChairId { get; set; }
    public GovMeetingStatus Status { get; set; }
    public int? ConfirmsId { get; set; }
    public int? ApprovedAtId { get; set; }
    public DateTime? ApprovedOn { get; set; }
    public string? GeneralBusiness { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}
