namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Annual-review summary, the new-cycle priority questions and the
/// year-in-review narrative.
/// </summary>
public sealed record CopyPlanSummary
{
    /// <summary>
    /// All fields are optional free text; any may be null when that question went unanswered.
    /// </summary>
    public string? Overall { get; init; }
    public string? Priorities { get; init; }
    public string? Changes { get; init; }
    public string? Success { get; init; }
    public string? NewPriorities { get; init; }
    public string? YearSummary { get; init; }
}
