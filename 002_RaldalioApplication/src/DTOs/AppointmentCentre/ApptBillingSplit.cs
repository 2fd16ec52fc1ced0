namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// There is no zero member, so a default value of this type names neither split.
/// </summary>
public enum ApptBillingSplit : byte
{
    /// <summary>Divided evenly between the people it is for.</summary>
    Even = 1,

    /// <summary>Divided by hand.</summary>
    ByHand = 2,
    Shared = Even,
    PerClient = ByHand,
    HandWritten = ByHand,
}
