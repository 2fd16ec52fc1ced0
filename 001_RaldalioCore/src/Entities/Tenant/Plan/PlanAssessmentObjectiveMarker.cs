/*
 * A marker line in an assessment marker group, optionally tied to a live marker through the
 * nullable LiveMarkerId, with an IsNew flag.
 */
namespace Raldalio.Core.Entities.Tenant.Plan;

public class PlanAssessmentObjectiveMarker
{
    public int Id { get; set; }
    public int AssessmentMarkerGroupId { get; set; }
    public int? LiveMarkerId { get; set; }
    public bool IsNew { get; set; }
    public int SortOrder { get; set; }
    public string? Description { get; set; }
    public DateTime DateCreated { get; set; }
}
