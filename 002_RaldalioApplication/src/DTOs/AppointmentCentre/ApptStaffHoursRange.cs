namespace Raldalio.Application.DTOs.AppointmentCentre;

public enum ApptStaffHoursRange : byte
{
    /// <summary>
    /// Fortnight is 1, so an unset value of 0 is neither of these ranges.
    /// </summary>
    Fortnight = 1,
    Week = 2,
    /// <summary>The one day asked about.</summary>
    Day = 3,
    /// <summary>The pay fortnight ending with the date.</summary>
    Ending = Fortnight,
    LastWeek = Week,
    RosterFortnight = Fortnight,
    Period = Fortnight,
}
