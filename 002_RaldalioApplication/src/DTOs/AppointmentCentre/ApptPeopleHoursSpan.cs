namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Which stretch of time the roster's staff hours are counted over.
/// </summary>
public enum ApptPeopleHoursSpan : byte
{
    /// <summary>The default span.</summary>
    Default = 0,
    /// <summary>
    /// Default is 0, so an unset field falls to it and not to Day.
    /// </summary>
    Day = 1,
    Week = 2,
    ClaimPeriod = 3,
    PayPeriod = 4,
    Custom = 5,
    FortnightFromDate = 6,
    Month4 = ClaimPeriod,
    None = Default,
    Shift = Day,
    Period = ClaimPeriod,
    TwoWeeks = FortnightFromDate,
}
