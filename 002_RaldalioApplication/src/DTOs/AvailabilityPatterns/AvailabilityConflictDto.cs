/*
 * Describes one user's availability pattern as it clashes with a time being checked, with a
 * ready-made message for display.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.AvailabilityPatterns;

public class AvailabilityConflictDto
{
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public int PatternId { get; set; }
    public AvailabilityPatternType PatternType { get; set; }
    public AvailabilityPriority Priority { get; set; }
    public string? Reason { get; set; }
    /// <summary>
    /// Times of day only, with no date; the pattern's window runs from StartTimeOfDay to
    /// EndTimeOfDay.
    /// </summary>
    public TimeSpan StartTimeOfDay { get; set; }
    public TimeSpan EndTimeOfDay { get; set; }
    public bool IsHardBlock { get; set; }
    public string ConflictMessage { get; set; } = string.Empty;
}
