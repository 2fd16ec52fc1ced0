namespace Raldalio.Application.DTOs.Plan;

/// <summary>
/// Names the one shape every milestone is held in — a place, and, where the client
/// profile can group them, the group it sits in and the place that group sits in — so
/// sorting a goal's or a support need's milestones is the same thing everywhere it is done.
/// </summary>
public interface IPathMilestone
{
    /// <summary>
    /// Sort by GroupOrder, then Order; GroupId null means the milestone sits in no group.
    /// </summary>
    int Order { get; }
    int? GroupId { get; }
    int GroupOrder { get; }
    string GroupTitle { get; }
}
