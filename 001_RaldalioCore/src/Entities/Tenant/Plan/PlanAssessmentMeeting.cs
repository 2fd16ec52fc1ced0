/*
 * Records one typed meeting, with its date and notes, on an assessment; SortOrder orders it among
 * that assessment's meetings.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Plan;

public class PlanAssessmentMeeting
{
    public int Id { get; set; }
    public int AssessmentId { get; set; }
    public MyPlanAssessmentMeetingType MeetingType { get; set; }
    public DateTime MeetingDate { get; set; }
    public string? Notes { get; set; }
    public int SortOrder { get; set; }
}
