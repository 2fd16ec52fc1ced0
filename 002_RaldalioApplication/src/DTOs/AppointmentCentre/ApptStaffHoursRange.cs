namespace Raldalio.Application.DTOs.AppointmentCentre;

public enum ApptStaffHoursRange : byte
{
    /// <summary>
    /// Fortnight is 1, so an unset value of 0 is neither of these ranges.
    /// </summary>
    Fortnight = 1,
    Week = 2,
}
