namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>Which side of a visit its travel time sits on.</summary>
public enum ApptTravelSide : byte
{
    /// <summary>From the place of the visit before it.</summary>
    FromPrevious = 1,

    /// <summary>Out to the next visit's.</summary>
    ToNext = 2,

    /// <summary>For the first one of the day.</summary>
    FirstOfDay = 3,
    Before = FromPrevious,
    After = ToNext,
    Next = ToNext,
    Start = FirstOfDay,
}
