using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Forms;

/// <summary>
/// Sensitive profile changes that require manager approval
/// </summary>
public class ProfileChangeRequest : Form
{
    /// <summary>
    /// Carries the before and after of a sensitive change so a manager can compare them.
    /// </summary>
    public ProfileChangeCategory ChangeCategory { get; set; }
    /// <summary>
    /// Both JSON values start empty, not null.
    /// </summary>
    public string CurrentValuesJson { get; set; } = string.Empty;
    public string RequestedValuesJson { get; set; } = string.Empty;
    public string? Justification { get; set; } // Why the change is needed
    
    // Manager review
    public int? ReviewedByManagerId { get; set; }
    public User? ReviewedByManager { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ReviewNotes { get; set; }
    
    // Status tracking
    public DateTime? AppliedAt { get; set; } // When changes were actually applied
}
