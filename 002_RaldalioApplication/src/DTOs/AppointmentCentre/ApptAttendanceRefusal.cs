namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>What a quick attendance action has to say is wrong before it runs.</summary>
public enum ApptAttendanceRefusal : byte
{
    /// <summary>There is nothing wrong.</summary>
    None = 0,

    /// <summary>No key to read the event by.</summary>
    NoKey = 1,

    /// <summary>The event is not there any more.</summary>
    NotFound = 2,

    /// <summary>The event belongs to somebody else.</summary>
    NotYours = 3,

    /// <summary>The event's own sheet refuses it.</summary>
    BadEvent = 4,

    /// <summary>The place is busy.</summary>
    Busy = 5,

    /// <summary>
    /// The event's start has not come round yet.
    /// </summary>
    TooEarly = 6,
}
