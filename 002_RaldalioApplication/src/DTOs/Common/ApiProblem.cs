namespace Raldalio.Application.DTOs.Common;

/// <summary>
/// The problem an error answer names beside its message: what kind of problem it is, its title,
/// and for a replay, whether a retry can still land and when its window was retired.
/// </summary>
public sealed record ApiProblem
{
    /// <summary>The problem's kind, as a URI.</summary>
    public string? Type { get; init; }

    /// <summary>A short sentence saying what went wrong.</summary>
    public string? Title { get; init; }

    /// <summary>What a retry of the same request would meet.</summary>
    public Replay.ReplayRetryOutcome? RetryOutcome { get; init; }

    /// <summary>When the replay window the request fell in was retired.</summary>
    public DateTimeOffset? RetiredAt { get; init; }
}
