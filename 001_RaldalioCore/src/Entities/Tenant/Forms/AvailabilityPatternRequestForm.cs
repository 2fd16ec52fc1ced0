/*
 * Holds a staff request about an availability pattern as a subtype of Form: the request type, an
 * optional existing pattern, the proposed time window and recurrence settings, the staff note, the
 * manager's review and the pattern that results. Every pattern and recurrence field is nullable,
 * so a request that carries no pattern details can leave them all unset.
 */
using Raldalio.Core.Entities.Tenant.Scheduling;
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Forms;

public class AvailabilityPatternRequestForm : Form
{
    public AvailabilityRequestType RequestType { get; set; }
    public int? ExistingPatternId { get; set; }
    public virtual AvailabilityPattern? ExistingPattern { get; set; }

    // Pattern details (for New or Change requests)
    public AvailabilityPatternType? PatternType { get; set; }
    public AvailabilityPriority? Priority { get; set; }
    public TimeSpan? StartTimeOfDay { get; set; }
    public TimeSpan? EndTimeOfDay { get; set; }
    
    // Recurrence rule
    public RecurrenceType? RecurrenceType { get; set; }
    public int? Interval { get; set; }
    /// <summary>
    /// The days are kept as one string rather than a list, so any code that reads them has to split
    /// on commas and parse each part itself.
    /// </summary>
    public string? DaysOfWeek { get; set; } // "1,2,3,4,5" for Mon-Fri
    public int? DayOfMonth { get; set; }
    public WeekOfMonth? WeekOfMonth { get; set; }
    public DayOfWeek? DayOfWeekMonthly { get; set; }
    public int? MonthOfYear { get; set; }
    
    public DateTime? PatternStartDate { get; set; }
    public DateTime? PatternEndDate { get; set; }
    
    public string? PatternName { get; set; }
    
    // Staff notes
    public string? StaffNote { get; set; }
    public bool HasAlternativeAvailability { get; set; }
    
    // Manager review
    public int? ReviewedByManagerId { get; set; }
    public virtual User? ReviewedByManager { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ManagerNote { get; set; }
    
    // Resulting pattern ID (if approved)
    public int? ResultingPatternId { get; set; }
    public virtual AvailabilityPattern? ResultingPattern { get; set; }
}
