/*
 * Days are bit flags, Monday one up to Sunday sixty-four, combined by OR; Weekdays is 31, Weekend
 * is 96 and Daily is 127.
 */
namespace Raldalio.Core.Enums;

[System.Flags]
public enum MyPlanDaysOfWeek
{
    None = 0,
    Monday = 1 << 0,
    Tuesday = 1 << 1,
    Wednesday = 1 << 2,
    Thursday = 1 << 3,
    Friday = 1 << 4,
    Saturday = 1 << 5,
    Sunday = 1 << 6,
    Weekdays = Monday | Tuesday | Wednesday | Thursday | Friday,
    Weekend = Saturday | Sunday,
    Daily = Weekdays | Weekend,
    AllDays = Daily,
}
