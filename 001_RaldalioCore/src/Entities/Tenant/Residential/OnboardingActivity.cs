/*
 * Holds one row of the activities and relationships table on an onboarding record, linked by
 * OnboardingRecordId, with every text column optional.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

// One activity or relationship on the onboarding form.
public class OnboardingActivity
{
    public int Id { get; set; }

    public int OnboardingRecordId { get; set; }
    public virtual OnboardingRecord? Record { get; set; }

    public string? ActivityRelationship { get; set; }
    public string? Frequency { get; set; }
    public string? LocationContact { get; set; }
    public string? Transport { get; set; }
    public string? SupportRequired { get; set; }

    /// <summary>
    /// Preference is a non-nullable enum, so a row that never sets it takes the enum's default
    /// value.
    /// </summary>
    public OnboardingActivityPreference Preference { get; set; }
}
