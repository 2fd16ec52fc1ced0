/*
 * Purchase frequencies starting from Weekly at zero; Once equals OneOff, five.
 */
namespace Raldalio.Core.Enums;

public enum PurchaseFrequency
{
    Weekly = 0,
    Fortnightly = 1,
    Monthly = 2,
    Quarterly = 3,
    Annually = 4,
    OneOff = 5,
    WeeklyHours = 6,
    Once = OneOff,
}
