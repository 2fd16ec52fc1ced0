/*
 * Groups assessment markers under one assessment objective, with an optional link to a live marker
 * group, a title, and a consistency target shared by the group's markers.
 */
namespace Raldalio.Core.Entities.Tenant.Plan;

public class PlanAssessmentObjectiveMarkerGroup
{
    public int Id { get; set; }
    public int AssessmentObjectiveId { get; set; }
    public int? LiveMarkerGroupId { get; set; }
    public bool IsNew { get; set; }
    public int SortOrder { get; set; }

    // Which consistency count the group's markers measure.
    public int ConsistencyTarget { get; set; }

    public DateTime DateCreated { get; set; }

    public string? GroupTitle { get; set; }

    public virtual ICollection<PlanAssessmentObjectiveMarker> Markers { get; set; }
        = new List<PlanAssessmentObjectiveMarker>();
}
