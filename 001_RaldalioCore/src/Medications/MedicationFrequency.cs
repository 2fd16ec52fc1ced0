/*
 * How often a medication is given; AsNeeded and Other sit after the nine fixed schedules, at 10
 * and 11.
 */
namespace Raldalio.Core.Medications;

public enum MedicationFrequency : byte
{
    OnceDaily = 1,
    TwiceDaily = 2,
    ThreeTimesDaily = 3,
    FourTimesDaily = 4,
    EveryMorning = 5,
    EveryEvening = 6,
    Weekly = 7,
    Fortnightly = 8,
    Monthly = 9,
    AsNeeded = 10,
    Other = 11,
}
