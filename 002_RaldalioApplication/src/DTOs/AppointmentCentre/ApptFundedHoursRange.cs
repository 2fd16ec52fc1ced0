namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Which stretch funded hours are reported over: the period, or the week.
/// </summary>
public enum ApptFundedHoursRange : byte
{
    /// <summary>
    /// There is no zero member; an unset value is neither of these.
    /// </summary>
    Period = 1,
    Week = 2,
    /// <summary>The one day asked about.</summary>
    Day = 3,
    /// <summary>The funding period starting before the date.</summary>
    Starting = Period,
    LastWeek = Week,
}
