using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

// One health check the person needs — dietitian, dentist, eye care,
// foot, hearing or other. HealthProfessionalId, when present, links to
// the health professional the check is with.
public class OnboardingHealthCheckItem
{
    /// <summary>
    /// Key of the check item.
    /// </summary>
    public int Id { get; set; }

    public int OnboardingRecordId { get; set; }
    public virtual OnboardingRecord? Record { get; set; }

    public HealthProfessionalCategory CheckType { get; set; }
    /// <summary>
    /// The name to show when the check type is other.
    /// </summary>
    public string? OtherTypeName { get; set; }

    /// <summary>
    /// Required; a check always names who it is with.
    /// </summary>
    public string Name { get; set; } = null!;
    public string? Phone { get; set; }
    public string? Location { get; set; }

    public HealthProfessionalFrequency? Frequency { get; set; }

    public DateTime? LastCompleted { get; set; }
    public DateTime? NextDue { get; set; }

    public string? StaffSupportRequired { get; set; }

    /// <summary>
    /// Marks the check for use in My Plan.
    /// </summary>
    public bool UseInMyPlan { get; set; }

    public int? HealthProfessionalId { get; set; }
}
