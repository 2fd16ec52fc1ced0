/*
 * Holds one external person tied to an onboarding record through OnboardingRecordId, with a Role
 * and optional contact and consent details.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

// One named external person on the onboarding form.
public class OnboardingKeyPerson
{
    public int Id { get; set; }

    public int OnboardingRecordId { get; set; }
    public virtual OnboardingRecord? Record { get; set; }

    public OnboardingKeyPersonRole Role { get; set; }

    /// <summary>
    /// Name defaults to an empty string rather than null.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string? ContactDetails { get; set; }
    public string? AuthorityConsent { get; set; }
    public string? WhenStaffContact { get; set; }
}
