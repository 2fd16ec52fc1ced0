/*
 * Records one health professional linked to a user: the category, name and contact details, how
 * often they are seen, the last completed and next due dates, and whether support staff are
 * needed, with a note. CreatedBy and ModifiedBy are Guids, while UserId is an int.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

public class HealthProfessional
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public virtual User User { get; set; } = null!;
    public HealthProfessionalCategory Category { get; set; }
    public string? OtherCategoryName { get; set; }
    public string? Name { get; set; }
    public string? Phone { get; set; }
    public string? Location { get; set; }
    public HealthProfessionalFrequency? Frequency { get; set; }
    public DateTime? LastCompleted { get; set; }
    public DateTime? NextDue { get; set; }
    public bool SupportStaffRequired { get; set; }
    public string? SupportStaffNote { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public Guid? ModifiedBy { get; set; }
}
