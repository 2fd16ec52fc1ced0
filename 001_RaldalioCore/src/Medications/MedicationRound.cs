/*
 * The daily medication rounds in time-of-day order, so sorting by value sorts the day.
 */
namespace Raldalio.Core.Medications;

public enum MedicationRound : byte
{
    EarlyMorning = 1,
    Breakfast = 2,
    Lunch = 3,
    Afternoon = 4,
    Dinner = 5,
    Bedtime = 6,
}
