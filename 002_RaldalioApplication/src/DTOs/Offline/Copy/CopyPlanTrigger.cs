/*
 * Immutable record of two display labels and two optional text fields, all set only at
 * initialization.
 */
namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>Trigger source for the copy-plan header.</summary>
public sealed record CopyPlanTrigger
{
    /// <summary>
    /// Both display labels default to an empty string instead of null.
    /// </summary>
    public string TypeDisplay { get; init; } = string.Empty;
    public string? Detail { get; init; }
    public string PriorityDisplay { get; init; } = string.Empty;
    public string? GoalStatement { get; init; }
}
