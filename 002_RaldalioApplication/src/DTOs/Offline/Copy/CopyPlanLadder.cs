namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// One rung of the progression ladder: a countable measure and its steps.
/// </summary>
public sealed record CopyPlanLadder
{
    /// <summary>Display order of the ladder.</summary>
    public required int Order { get; init; }

    /// <summary>What the ladder measures, e.g. <c>Step length</c>.</summary>
    public required string Title { get; init; }

    /// <summary>
    /// The steps of the ladder, easiest to hardest, each named by its aim.
    /// </summary>
    public IReadOnlyList<string> Rungs { get; init; } = [];

    /// <summary>
    /// Zero-based index of the rung the client is working at, or -1 when none is
    /// recorded - in which case the caller must not mark any rung as the current one.
    /// </summary>
    public int Stage { get; init; } = -1;

    /// <summary>The target value for the measure, or 0 when none is set.</summary>
    public required int Target { get; init; }

    /// <summary>
    /// The current value rendered for display together with the target, or an empty
    /// string when neither is set.
    /// </summary>
    public required string Rate { get; init; }
}
