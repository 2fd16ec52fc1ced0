namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// One routine the client keeps in a week.
/// </summary>
public sealed record CopyPlanRoutine
{
    /// <summary>Routine identifier.</summary>
    public required int Id { get; init; }

    /// <summary>The recovery-plan goal the routine counters, when linked to one.</summary>
    public int? ObjectiveId { get; init; }

    /// <summary>Area of the client's life, when linked.</summary>
    public int? LifeDomainId { get; init; }

    /// <summary>Routine name.</summary>
    public required string Name { get; init; }

    /// <summary>Priority, as it reads on its own; empty when none is set.</summary>
    public string PriorityDisplay { get; init; } = string.Empty;

    /// <summary>Scheduled time, as it prints; empty when none is set.</summary>
    public string TimeDisplay { get; init; } = string.Empty;

    /// <summary>The days it falls on, joined for display; empty when none are set.</summary>
    public string DaysDisplay { get; init; } = string.Empty;

    /// <summary>How it is done.</summary>
    public string Frequency { get; init; } = string.Empty;

    /// <summary>True when it may be skipped this day.</summary>
    public required bool CanDefer { get; init; }

    /// <summary>Instructions for carrying it out.</summary>
    public string Instructions { get; init; } = string.Empty;

    /// <summary>Safeguards to keep in mind while carrying it out.</summary>
    public string Safeguards { get; init; } = string.Empty;
}
