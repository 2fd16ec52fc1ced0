namespace Raldalio.Core.Entities.Tenant.Plan;

/// <summary>The rating an assessment gave one life domain, and why it changed.</summary>
public class PlanAssessmentDomainRating
{
    public int Id { get; set; }
    public int PlanAssessmentId { get; set; }
    public int LifeDomainId { get; set; }
    public int NewRating { get; set; }
    public string? ChangeReason { get; set; }
    public string? YearInReview { get; set; }
    public string? TargetDescription { get; set; }
    public virtual PlanAssessment? PlanAssessment { get; set; }
}
