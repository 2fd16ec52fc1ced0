/*
 * Plain shapes for the people in a plan assessment. A helper has a required name and role, with an
 * optional relationship and note. A participant has a name and a relationship.
 */
namespace Raldalio.Application.DTOs.Plan;

public sealed class PlanAssessmentHelperDto
{
    public string Name { get; set; } = string.Empty;
    public string? Relationship { get; set; }
    public string Role { get; set; } = string.Empty;
    public string? Note { get; set; }
}

public sealed class PlanAssessmentParticipantDto
{
    public string Name { get; set; } = string.Empty;
    public string Relationship { get; set; } = string.Empty;
}
