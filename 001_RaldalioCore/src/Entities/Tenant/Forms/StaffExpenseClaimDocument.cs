/*
 * Joins one StaffExpenseClaim to one DocumentId, and records when the link was made and who made
 * it, by Guid.
 */
namespace Raldalio.Core.Entities.Tenant.Forms;

public class StaffExpenseClaimDocument
{
    public int Id { get; set; }
    
    public int StaffExpenseClaimId { get; set; }
    public virtual StaffExpenseClaim StaffExpenseClaim { get; set; } = null!;
    
    public int DocumentId { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
}
