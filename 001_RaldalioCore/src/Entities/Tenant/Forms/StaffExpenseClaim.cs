using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Forms;

/// <summary>
/// A staff claim for one expense, with receipts and a manager's approved figure.
/// </summary>
public class StaffExpenseClaim : Form
{
    public DateTime ExpenseDate { get; set; } // When expense occurred
    /// <summary>
    /// The amount claimed; ApprovedAmount may be less.
    /// </summary>
    public decimal Amount { get; set; } // Expense amount
    
    public string Description { get; set; } = string.Empty; // Details of expense
    
    public StaffExpenseCategory Category { get; set; } // Type of expense
    
    // Related to client interaction? (Optional)
    public int? AppointmentId { get; set; } // If expense tied to specific appointment
    
    // Manager review
    public int? ReviewedByManagerId { get; set; }
    public User? ReviewedByManager { get; set; }
    public DateTime? ReviewedAt { get; set; }
    
    public string? ManagerNote { get; set; }
    
    // If approved, actual amount approved (may differ from claimed)
    public decimal? ApprovedAmount { get; set; }

    // Navigation properties
    public ICollection<StaffExpenseClaimDocument> Documents { get; set; } = new List<StaffExpenseClaimDocument>(); // Uploaded receipts/checklists
}
