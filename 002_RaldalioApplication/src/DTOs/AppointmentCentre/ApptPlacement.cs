namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>How settled a person stands with a rostered event.</summary>
public enum ApptPlacement : byte
{
    /// <summary>Put down for it. Nothing to answer.</summary>
    Assigned = 1,

    /// <summary>Asked for: an answer owed, or declined.</summary>
    Offered = 2,
    Walk = 3,
    Offer = Offered,
    General = Assigned,
}
