/*
 * Period lengths; values one to four equal week counts, and five is a calendar month.
 */
namespace Raldalio.Core.Enums;

public enum InvoicingPeriodLength
{
    OneWeek = 1,
    TwoWeeks = 2,
    ThreeWeeks = 3,
    FourWeeks = 4,
    CalendarMonth = 5
}
