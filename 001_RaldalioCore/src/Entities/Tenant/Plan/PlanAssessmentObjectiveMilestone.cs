/*
 * A milestone on an assessment objective that may sit in an assessment milestone group and may map
 * to a live milestone through LiveMilestoneId.
 */
namespace Raldalio.Core.Entities.Tenant.Plan;

public class PlanAssessmentObjectiveMilestone
{
    public int Id { get; set; }
    public int AssessmentObjectiveId { get; set; }
    public int? LiveMilestoneId { get; set; }
    public int? AssessmentMilestoneGroupId { get; set; }
    public bool IsNew { get; set; }
    public int SortOrder { get; set; }
    public string? Description { get; set; }
    public bool IsCompleted { get; set; }
    public DateTime DateCreated { get; set; }
}
