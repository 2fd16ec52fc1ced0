/*
 * Data-transfer shapes for staff availability work, split into three groups: requests to create,
 * change or delete a recurring availability pattern (with list and detail views of those
 * requests), the pattern itself once it exists, and one-day exceptions to a pattern. Request views
 * carry a FormState and manager review fields, while the pattern views carry no FormState at all.
 * Every type is a plain property bag, and only three read-only properties are computed here: two
 * time-range strings and one availability label. Enums such as RecurrenceType, WeekOfMonth and
 * AvailabilityPriority come from the Core enums namespace.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.AvailabilityPatterns;

// ============================================================================
// AVAILABILITY PATTERN REQUEST DTOs
// ============================================================================

public class AvailabilityPatternRequestListDto
{
    /// <summary>
    /// Summary row for a request. Each *Display string is a separate settable value next to its
    /// enum, and nothing here derives one from the other, so the code that fills this must keep
    /// both in step.
    /// </summary>
    public int Id { get; set; }
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public AvailabilityRequestType RequestType { get; set; }
    public string RequestTypeDisplay { get; set; } = string.Empty;
    public FormState FormState { get; set; }
    public string FormStateDisplay { get; set; } = string.Empty;
    public AvailabilityPatternType? PatternType { get; set; }
    public string? PatternTypeDisplay { get; set; }
    public string? RecurrenceSummary { get; set; }
    public string? ReviewedByManagerName { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public DateTime DateCreated { get; set; }
}

public class AvailabilityPatternRequestDetailDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public AvailabilityRequestType RequestType { get; set; }
    public string RequestTypeDisplay { get; set; } = string.Empty;
    public FormState FormState { get; set; }
    public string FormStateDisplay { get; set; } = string.Empty;
    public AvailabilityPatternType? PatternType { get; set; }
    public string? PatternTypeDisplay { get; set; }

    // New pattern fields
    public AvailabilityPriority? Priority { get; set; }
    public string? PriorityDisplay { get; set; }
    public TimeSpan? StartTimeOfDay { get; set; }
    public TimeSpan? EndTimeOfDay { get; set; }
    /// <summary>
    /// Computed on read. With both times set, for example 9:00 and 17:30, it gives "09:00 - 17:30".
    /// If either time is null it gives null. The hh part shows only the hour component, so a span
    /// of one day and two hours prints as "02:00".
    /// </summary>
    public string? TimeRange => StartTimeOfDay.HasValue && EndTimeOfDay.HasValue
        ? $"{StartTimeOfDay:hh\\:mm} - {EndTimeOfDay:hh\\:mm}"
        : null;
    public RecurrenceType? RecurrenceType { get; set; }
    public int? Interval { get; set; }
    /// <summary>
    /// Days of the week travel as one free-form string. Its format is not checked or parsed in this
    /// type.
    /// </summary>
    public string? DaysOfWeek { get; set; }
    public int? DayOfMonth { get; set; }
    public WeekOfMonth? WeekOfMonth { get; set; }
    public DayOfWeek? DayOfWeekMonthly { get; set; }
    public int? MonthOfYear { get; set; }
    public DateTime? PatternStartDate { get; set; }
    public DateTime? PatternEndDate { get; set; }
    public string? PatternName { get; set; }
    public string? RecurrenceDescription { get; set; }
    public string? StaffNote { get; set; }
    public bool HasAlternativeAvailability { get; set; }

    // Existing pattern ID
    public int? ExistingPatternId { get; set; }

    // Manager review fields
    public int? ReviewedByManagerId { get; set; }
    public string? ReviewedByManagerName { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ManagerNote { get; set; }

    // Result
    public int? ResultingPatternId { get; set; }

    // Dates
    public DateTime DateCreated { get; set; }
    public DateTime? DateClosed { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }
}

public class CreateAvailabilityPatternRequestDto
{
    public int UserId { get; set; }
    public AvailabilityPatternType PatternType { get; set; }
    /// <summary>
    /// Unless the caller sends them, a new request defaults to Preferred priority and an interval
    /// of 1.
    /// </summary>
    public AvailabilityPriority Priority { get; set; } = AvailabilityPriority.Preferred;
    public TimeSpan StartTimeOfDay { get; set; }
    public TimeSpan EndTimeOfDay { get; set; }

    // Recurrence
    public RecurrenceType RecurrenceType { get; set; }
    public int Interval { get; set; } = 1;
    public string? DaysOfWeek { get; set; }
    public int? DayOfMonth { get; set; }
    public WeekOfMonth? WeekOfMonth { get; set; }
    public DayOfWeek? DayOfWeekMonthly { get; set; }
    public int? MonthOfYear { get; set; }

    // Date range
    public DateTime PatternStartDate { get; set; }
    public DateTime? PatternEndDate { get; set; }

    // Staff context
    public string? PatternName { get; set; }
    public string? StaffNote { get; set; }
    public bool HasAlternativeAvailability { get; set; }
}

public class UpdateAvailabilityPatternRequestDto
{
    /// <summary>
    /// An update names its target through ExistingPatternId. Unlike the create type it sets no
    /// defaults, so an omitted Interval is 0 and an omitted Priority is the enum's zero value.
    /// </summary>
    public int ExistingPatternId { get; set; }
    public AvailabilityPatternType PatternType { get; set; }
    public AvailabilityPriority Priority { get; set; }
    public TimeSpan StartTimeOfDay { get; set; }
    public TimeSpan EndTimeOfDay { get; set; }
    public RecurrenceType RecurrenceType { get; set; }
    public int Interval { get; set; }
    public string? DaysOfWeek { get; set; }
    public int? DayOfMonth { get; set; }
    public WeekOfMonth? WeekOfMonth { get; set; }
    public DayOfWeek? DayOfWeekMonthly { get; set; }
    public int? MonthOfYear { get; set; }
    public DateTime PatternStartDate { get; set; }
    public DateTime? PatternEndDate { get; set; }
    public string? PatternName { get; set; }
    public string? StaffNote { get; set; }
    public bool HasAlternativeAvailability { get; set; }
}

public class DeleteAvailabilityPatternRequestDto
{
    /// <summary>
    /// A delete request carries only the target pattern and an optional note. It has no pattern
    /// fields to fill.
    /// </summary>
    public int ExistingPatternId { get; set; }
    public string? StaffNote { get; set; }
}

// ============================================================================
// AVAILABILITY PATTERN DTOs (No FormState)
// ============================================================================

public class AvailabilityPatternListDto
{
    /// <summary>
    /// Read model for a stored pattern, with no FormState. Here TimeRange and RecurrenceDescription
    /// are settable strings filled by whoever builds the object, not computed as in the request
    /// detail type.
    /// </summary>
    public int Id { get; set; }
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public AvailabilityPatternType PatternType { get; set; }
    public string PatternTypeDisplay { get; set; } = string.Empty;
    public AvailabilityPriority Priority { get; set; }
    public string PriorityDisplay { get; set; } = string.Empty;
    public string? Reason { get; set; }
    public TimeSpan StartTimeOfDay { get; set; }
    public TimeSpan EndTimeOfDay { get; set; }
    public string TimeRange { get; set; } = string.Empty;
    public RecurrenceType RecurrenceType { get; set; }
    public int? Interval { get; set; }
    public string? DaysOfWeek { get; set; }
    public int? DayOfMonth { get; set; }
    public WeekOfMonth? WeekOfMonth { get; set; }
    public DayOfWeek? DayOfWeekMonthly { get; set; }
    public int? MonthOfYear { get; set; }
    public string RecurrenceDescription { get; set; } = string.Empty;
    public DateTime PatternStartDate { get; set; }
    public DateTime? PatternEndDate { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
}

// ============================================================================
// AVAILABILITY PATTERN EXCEPTION DTOs
// ============================================================================

public class AvailabilityPatternExceptionDto
{
    public int Id { get; set; }
    public int PatternId { get; set; }
    public DateTime ExceptionDate { get; set; }
    public bool IsAvailable { get; set; }
    /// <summary>
    /// Derived from IsAvailable alone: true reads "Available", false reads "Unavailable".
    /// </summary>
    public string AvailabilityDisplay => IsAvailable ? "Available" : "Unavailable";
    public TimeSpan? StartTimeOfDay { get; set; }
    public TimeSpan? EndTimeOfDay { get; set; }
    /// <summary>
    /// Uses the same hh:mm formatting as the request detail range. It returns null unless both
    /// optional times are set.
    /// </summary>
    public string? TimeRangeDisplay => StartTimeOfDay.HasValue && EndTimeOfDay.HasValue
        ? $"{StartTimeOfDay:hh\\:mm} - {EndTimeOfDay:hh\\:mm}"
        : null;
    public string? Reason { get; set; }
    public string? Notes { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class CreateAvailabilityPatternExceptionDto
{
    /// <summary>
    /// PatternId ties the exception to one pattern. Nothing here checks that the times are set or
    /// unset to match IsAvailable, or that the start comes before the end.
    /// </summary>
    public int PatternId { get; set; }
    public DateTime ExceptionDate { get; set; }
    public bool IsAvailable { get; set; }
    public TimeSpan? StartTimeOfDay { get; set; }
    public TimeSpan? EndTimeOfDay { get; set; }
    public string? Reason { get; set; }
    public string? Notes { get; set; }
}
