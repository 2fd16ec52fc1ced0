/*
 * Links an assessment to a role that needs it. It states whether the assessment is mandatory,
 * whether it must be retaken every given number of months, and how many days ahead to warn of
 * expiry, with a default of 30.
 */
using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Core.Entities.Tenant.Assessments;

public class AssessmentRoleRequirement
{
    public int Id { get; set; }
    public int AssessmentId { get; set; }
    public virtual Assessment Assessment { get; set; } = null!;
    public int RoleId { get; set; }
    public virtual Role Role { get; set; } = null!;
    public bool IsMandatory { get; set; }
    public bool RequiresRecertification { get; set; }
    public int? RecertificationIntervalMonths { get; set; }
    public int ExpiryWarningDays { get; set; } = 30;
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
}
