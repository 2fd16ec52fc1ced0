namespace Raldalio.Core.Entities.Tenant.Plan;

/// <summary>An objective an assessment looked at.</summary>
public class PlanAssessmentObjective
{
    public int Id { get; set; }
    public int PlanAssessmentId { get; set; }
    public int ObjectiveId { get; set; }
    public virtual PlanAssessment? PlanAssessment { get; set; }
}
