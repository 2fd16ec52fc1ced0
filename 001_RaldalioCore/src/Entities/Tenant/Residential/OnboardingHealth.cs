/*
 * Holds the health and medication section of an onboarding record; it has no Id of its own and is
 * reached only through OnboardingRecordId.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

// Health and medications.
public class OnboardingHealth
{
    public int OnboardingRecordId { get; set; }
    public virtual OnboardingRecord? Record { get; set; }

    public string? GpPracticeDetails { get; set; }
    public string? PharmacyArrangements { get; set; }

    public string? KnownDiagnoses { get; set; }
    /// <summary>
    /// The source, source date and status describe where KnownDiagnoses came from, and each of the
    /// three is optional on its own.
    /// </summary>
    public string? DiagnosesSource { get; set; }
    public DateTime? DiagnosesSourceDate { get; set; }
    public OnboardingHealthInfoStatus? DiagnosesStatus { get; set; }

    public string? PainIllnessSigns { get; set; }
    public string? EmergencyThresholds { get; set; }
    public string? MedicationSupportLevel { get; set; }
    public string? MedicationStorage { get; set; }
    public string? MedicationObservations { get; set; }
    public string? MedicationQueryContact { get; set; }
}
