/*
 * Names the kinds of zone as an enum, where the last two names reuse earlier values.
 */
namespace Raldalio.Client.Appointments;

/// <summary>The zone kind values its users name.</summary>
public enum ZoneKind
{
    BankMonday,
    BankHoliday,
    Leave,
    LeaveAsked,
    Lunch,
    Reserved,
    ClientAway,
    Available,
    CouldCover,
    NotOffered,
    Unavailable,
    TrainingOrMeeting,
    Sickness,
    /// <summary>
    /// Each alias shares its target's value, so the two names compare equal.
    /// </summary>
    Holiday = BankHoliday,
    HolidayMondayised = BankMonday,
}
