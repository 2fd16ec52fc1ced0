using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core.Entities.Tenant.Forms;

/// <summary>
/// A leave request of one leave type, over a date range or a set of dates.
/// </summary>
public class LeaveRequestForm : Form
{
    /// <summary>
    /// Required, and keyed to the leave type.
    /// </summary>
    public int AppointmentTypeId { get; set; } // REQUIRED: Which leave type
    
    public DateTime StartDate { get; set; }
    
    public DateTime EndDate { get; set; }
    
    /// <summary>
    /// JSON array of specific dates if not contiguous
    /// e.g. "[\"2025-10-21\", \"2025-11-10\"]"
    /// </summary>
    public string? SpecificDatesJson { get; set; }
    
    /// <summary>
    /// With IsPartialDay, the two times give the hours; otherwise they stay null.
    /// </summary>
    public bool IsPartialDay { get; set; }
    public TimeSpan? PartialDayStartTime { get; set; }
    public TimeSpan? PartialDayEndTime { get; set; }
    
    /// <summary>
    /// Decimal so half days can be counted, for example 0.5.
    /// </summary>
    public decimal TotalDays { get; set; } // Calculated days
    
    public string? StaffNote { get; set; }
    
    /// <summary>
    /// For bereavement leave - relationship to the deceased
    /// </summary>
    public string? RelationshipToDeceased { get; set; }
    
    /// <summary>
    /// Coverage arrangements (if applicable)
    /// </summary>
    public string? CoverageArrangements { get; set; }
    
    /// <summary>
    /// Staff member who will cover (if arranged)
    /// </summary>
    public int? CoveringStaffId { get; set; }
    public User? CoveringStaff { get; set; }
    
    // Manager review
    public int? ReviewedByManagerId { get; set; }
    public User? ReviewedByManager { get; set; }
    public DateTime? ReviewedAt { get; set; }
    
    public string? ManagerNote { get; set; }
}
