using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Forms;

/// <summary>
/// Client feedback form for staff performance and service suggestions
/// </summary>
public class FeedbackForm : Form
{
    /// <summary>
    /// Required text, empty by default rather than null.
    /// </summary>
    public string FeedbackText { get; set; } = string.Empty; // The actual feedback
    public FeedbackCategory Category { get; set; }
    /// <summary>
    /// Null when the feedback is not about one staff member.
    /// </summary>
    public int? RelatedStaffId { get; set; } // If feedback is about specific staff member
    public User? RelatedStaff { get; set; }
    
    // Client ratings (if applicable)
    public int? Rating { get; set; } // 1-5 star rating
    public string? AdditionalComments { get; set; }
    
    // Manager response
    public int? ReviewedByManagerId { get; set; }
    public User? ReviewedByManager { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ManagerResponse { get; set; }
    public bool RequiresFollowUp { get; set; }
}
