namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Begins at 1, so a default of 0 names no scope.
/// </summary>
public enum ApptEditScope : byte
{
    /// <summary>Just this visit.</summary>
    ThisVisit = 1,

    /// <summary>This one and the ones after it in its series.</summary>
    FromDate = 2,

    /// <summary>Every one through the leave.</summary>
    ThroughLeave = 3,
    ThisOccurrence = ThisVisit,
    ThisAndAfter = FromDate,
    AllEvents = 4,
    This = ThisVisit,
    ThisShift = ThisVisit,
    From = FromDate,
    Through = ThroughLeave,
    Series = AllEvents,
}
