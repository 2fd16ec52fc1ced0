namespace Raldalio.Core.Enums;

/// <summary>Which Health entry pathway a selection was made from — decides the further entry prompt's options.</summary>
public enum HealthEntryCard
{
    /// <summary>
    /// Values start at 1; zero means no pathway.
    /// </summary>
    Condition = 1,
    MentalHealth = 2,
    Diagnoses = Condition,
    Mental = MentalHealth
}

/// <summary>
/// Values start at 1; zero is not a valid category.
/// </summary>
public enum HealthProfessionalCategory
{
    Doctor = 1,
    Dentist = 2,
    Optometrist = 3,
    Podiatrist = 4,
    Physiotherapist = 5,
    Psychologist = 6,
    Psychiatrist = 7,
    Dietitian = 8,
    BloodTests = 9,
    Pharmacist = 10,
    Counsellor = 11,
    Other = 12
}

/// <summary>
/// Values start at 1; zero means no frequency was set.
/// </summary>
public enum HealthProfessionalFrequency
{
    Weekly = 1,
    Fortnightly = 2,
    Monthly = 3,
    Quarterly = 4,
    SixMonthly = 5,
    Annually = 6,
    AsNeeded = 7
}

/// <summary>
/// Values start at 1; zero means no source was recorded.
/// </summary>
public enum HealthRecordSource
{
    NascNeedsAssessment = 1,
    ClinicalLetter = 2,
    ClientOrFamily = 3,
    StaffObservation = 4
}

/// <summary>Which outcome-scale shape a Health record's condition expects.</summary>
public enum HealthSeverityScale
{
    /// <summary>
    /// None is zero, so a condition with no scale set expects no outcome scale.
    /// </summary>
    None = 0,
    Generic = 1,
    Intellectual = 2,
    Vision = 3,
    Hearing = 4,
    Gmfcs = 5,
    Iddsi = 6
}
