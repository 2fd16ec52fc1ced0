namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>What the roster comes from.</summary>
public enum ApptRosterScope : byte
{
    /// <summary>Just this person's own.</summary>
    Mine = 1,

    /// <summary>One of their teams.</summary>
    Team = 2,

    /// <summary>Around chosen people.</summary>
    People = 3,
}
