/*
 * Titles and orders a set of milestones on an assessment objective, optionally tied to a live
 * milestone group.
 */
namespace Raldalio.Core.Entities.Tenant.Plan;

public class PlanAssessmentObjectiveMilestoneGroup
{
    public int Id { get; set; }
    public int AssessmentObjectiveId { get; set; }
    public int? LiveMilestoneGroupId { get; set; }
    public bool IsNew { get; set; }
    public int SortOrder { get; set; }

    public string? GroupTitle { get; set; }

    public DateTime DateCreated { get; set; }
}
