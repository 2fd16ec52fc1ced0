namespace Raldalio.Core.Entities.Tenant.Plan;

/// <summary>Milestone on a plan objective.</summary>
public class PlanObjectiveMilestone
{
    public int Id { get; set; }
    public int ObjectiveId { get; set; }
    public int? GroupId { get; set; }
    public int SortOrder { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Copied here next to GroupId, so the title can be read without loading a group.
    /// </summary>
    public string? GroupTitle { get; set; }
    public bool IsCompleted { get; set; }
    /// <summary>
    /// Set with CompletedById when IsCompleted becomes true, and null otherwise.
    /// </summary>
    public DateTime? DateCompleted { get; set; }
    public int? CompletedById { get; set; }
    public DateTime DateCreated { get; set; }

    /// <summary>
    /// The pending assessment this milestone's placeholder was replaced by.
    /// null = live milestone.
    /// </summary>
    public int? PendingAssessmentId { get; set; }
}
