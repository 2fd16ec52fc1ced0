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
    FirstAid
}
