namespace Raldalio.Application.DTOs.Training;

/// <summary>Which kind of training a person has met — four kinds.</summary>
public enum TrainingType
{
    /// <summary>
    /// Exactly four kinds; adding one changes what the summary says.
    /// </summary>
    Sector,
    Online,
    Workshop,
    FirstAid,
    Qualification = Sector,
    Certificate = Sector,
    None = Sector,
    Digital = Online,
    V40P41 = FirstAid,
    TrainingCourse = Workshop,
    ExamRequirement = 4,
    AolaTol = Online,
    Course = Workshop,
    Both = 6,
    /// <summary>The profile card's names for its three certificate groups.</summary>
    SectorSpecific = Sector,
    NonViolentIntervention = Workshop,
    SecondaryAids = FirstAid,
}
