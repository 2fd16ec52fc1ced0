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

    /// <summary>Everyone the reader manages.</summary>
    WholeManaged = 4,

    // The names the roster's readers go by.
    TheseOnly = People,
    Clients = People,
}
