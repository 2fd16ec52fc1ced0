namespace Raldalio.Application.DTOs.Inductions;

/// <summary>Response to a move (person-change) request — <c>ok</c> + an optional explanation + the new InductionId when the move was refused at a <c>ManualOnly</c> step.</summary>
public sealed class InductionMoveResultDto
{
    /// <summary>True when the move was applied; false when refused (<see cref="Message"/> explains).</summary>
    public bool Ok { get; set; }
    /// <summary>Human-readable reason when <see cref="Ok"/> is false; null on success.</summary>
    public string? Message { get; set; }
    /// <summary>When the move was refused at a ManualOnly step, the fresh automatic induction Id carried the person past that step; null otherwise.</summary>
    public int? InductionId { get; set; }
}
