namespace Raldalio.Core.Entities.Tenant.Residential;

// Supporting the person's daily life, activities, wellbeing and living
// arrangements.
public class OnboardingLifeProfile
{
    /// <summary>
    /// The record's id is also this row's key, one profile per record.
    /// </summary>
    public int OnboardingRecordId { get; set; }
    public virtual OnboardingRecord? Record { get; set; }

    // About daily life
    public string? WeekdayRoutine { get; set; }
    public string? WeekendRoutine { get; set; }
    public string? FixedRoutines { get; set; }
    public string? ChangeSupport { get; set; }
    /// <summary>
    /// Each UseSection flag marks a section of the form for use in My Plan; A and B share the
    /// daily-life fields.
    /// </summary>
    public bool UseSectionAInMyPlan { get; set; }
    public bool UseSectionBInMyPlan { get; set; }

    // New activities and community access
    public string? NewActivitiesToExplore { get; set; }
    public string? CommunityAccessConsiderations { get; set; }
    public bool UseSectionCInMyPlan { get; set; }

    // Wellbeing, emotions and quiet times
    public string? WellbeingSupports { get; set; }
    public string? WellbeingTriggers { get; set; }
    public string? StaffShouldDo { get; set; }
    public string? StaffShouldAvoid { get; set; }
    public bool UseSectionDInMyPlan { get; set; }

    // Living, household and support arrangements
    public string? BedroomPrivacySensory { get; set; }
    public string? CompatibilityConsiderations { get; set; }
    public string? EquipmentChanges { get; set; }
    public string? NightSupport { get; set; }
    public bool UseSectionEInMyPlan { get; set; }
}
