/*
 * Holds one About-me section's text for an assessment, linked through AssessmentId instead of a
 * person's UserId.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Plan;

public class PlanAssessmentAboutMeSection
{
    public int Id { get; set; }
    public int AssessmentId { get; set; }
    public MyPlanAboutMeSectionType SectionType { get; set; }
    public string? Content { get; set; }
    public DateTime DateCreated { get; set; }
}
