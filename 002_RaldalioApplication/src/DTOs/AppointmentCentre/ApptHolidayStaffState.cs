namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Where one person stands over a day the organisation is closed.
/// </summary>
public enum ApptHolidayStaffState : byte
{
    /// <summary>
    /// Zero is left unused, so a default value is not Free.
    /// </summary>
    Free = 1,
    OnLeave = 2,
    Unavailable = 3,
    Rostered = 4,
}
