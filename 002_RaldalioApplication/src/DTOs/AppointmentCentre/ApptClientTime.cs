namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// A zero value is none of these choices, so a value left unset has to be caught.
/// </summary>
public enum ApptClientTime : byte
{
    /// <summary>Given to others.</summary>
    GiveToOthers = 1,

    /// <summary>She finishes that much earlier.</summary>
    EndEarlier = 2,

    /// <summary>Kept, and not charged.</summary>
    KeepNotCharged = 3,
    GoToOthers = GiveToOthers,
    MoveForward = EndEarlier,
    Ground = KeepNotCharged,
}
