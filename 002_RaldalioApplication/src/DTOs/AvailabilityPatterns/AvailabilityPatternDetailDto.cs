/*
 * Gives the full read-out of one user's availability pattern. It carries the pattern's daily time
 * window, its recurrence settings, the dates it is active, its status and audit times, and its
 * exceptions. Each enum value travels with a display string set beside it, so a client shows text
 * without mapping the enums itself.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.AvailabilityPatterns;

public class AvailabilityPatternDetailDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public AvailabilityPatternType PatternType { get; set; }
    public string PatternTypeDisplay { get; set; } = string.Empty;
    public AvailabilityPriority Priority { get; set; }
    public string PriorityDisplay { get; set; } = string.Empty;
    public string? Reason { get; set; }
    public string? Notes { get; set; }

    // Time
    public TimeSpan StartTimeOfDay { get; set; }
    public TimeSpan EndTimeOfDay { get; set; }
    /// <summary>
    /// Built on read from the two times with the custom format "hh\:mm", where the colon is
    /// escaped; 09:30 and 17:00 give "09:30 - 17:00". Any days part of a TimeSpan is not shown.
    /// </summary>
    public string TimeRange => $"{StartTimeOfDay:hh\\:mm} - {EndTimeOfDay:hh\\:mm}";

    // Recurrence
    public RecurrenceType RecurrenceType { get; set; }
    public int Interval { get; set; }
    public string? DaysOfWeek { get; set; }
    public int? DayOfMonth { get; set; }
    public WeekOfMonth? WeekOfMonth { get; set; }
    public DayOfWeek? DayOfWeekMonthly { get; set; }
    public int? MonthOfYear { get; set; }
    /// <summary>
    /// Filled by whoever builds the DTO, not worked out from the recurrence fields above.
    /// </summary>
    public string RecurrenceDescription { get; set; } = string.Empty;

    // Active Period
    public DateTime PatternStartDate { get; set; }
    public DateTime? PatternEndDate { get; set; }
    public string DateRangeDisplay { get; set; } = string.Empty;

    // Status
    public bool IsActive { get; set; }
    public string? PatternName { get; set; }

    // Audit
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }

    // Exceptions
    public List<AvailabilityPatternExceptionDto> Exceptions { get; set; } = new();
}
