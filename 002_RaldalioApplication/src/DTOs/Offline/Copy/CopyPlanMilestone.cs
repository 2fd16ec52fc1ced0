namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// One task and its sub-tasks.
/// </summary>
public sealed record CopyPlanMilestone
{
    /// <summary>The task's description text.</summary>
    public required string Description { get; init; }

    /// <summary>True when the task has been completed.</summary>
    public required bool IsCompleted { get; init; }

    /// <summary>Display order within the task's group.</summary>
    public required int Order { get; init; }

    /// <summary>
    /// The sub-task group the task belongs to, or null when it is not grouped.
    /// </summary>
    public int? GroupId { get; init; }

    /// <summary>Display order of the group the task belongs to.</summary>
    public required int GroupOrder { get; init; }

    /// <summary>Title of the group the task belongs to, when it is grouped.</summary>
    public string? GroupTitle { get; init; }
}
