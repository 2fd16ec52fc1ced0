using Raldalio.Core.Enums;

namespace Raldalio.Core.Time;

/// <summary>
/// Where each New Zealand holiday falls in a year, worked out from its rule.
/// </summary>
public static class NzHolidayDates
{
    /// <summary>
    /// Matariki, year -> month, day.
    /// </summary>
    private static readonly Dictionary<int, (int Month, int Day)> MatarikiDays = new()
    {
        [2022] = (6, 24), [2023] = (7, 14), [2024] = (6, 28), [2025] = (6, 20),
        [2026] = (7, 10), [2027] = (6, 25), [2028] = (7, 14), [2029] = (7, 6),
        [2030] = (6, 21), [2031] = (7, 11), [2032] = (7, 2), [2033] = (6, 24),
        [2034] = (7, 7), [2035] = (6, 29), [2036] = (7, 18), [2037] = (7, 10),
        [2038] = (6, 25), [2039] = (7, 15), [2040] = (7, 6), [2041] = (6, 21),
        [2042] = (7, 11), [2043] = (7, 3), [2044] = (6, 24), [2045] = (7, 7),
        [2046] = (6, 29), [2047] = (7, 19), [2048] = (7, 3), [2049] = (6, 25),
        [2050] = (7, 15), [2051] = (6, 30), [2052] = (6, 21),
    };
    /// <summary>The year the Matariki table is written out to.</summary>
    public const int MatarikiGazettedTo = 2052;

    /// <summary>
    /// Where a holiday falls on its own rule, or null when its day is not fixed for the year.
    /// </summary>
    public static DateTime? CalendarDay(PublicHolidayType type, int year)
    {
        // Matariki and the anniversary days are not handled here and come back null; they have
        // their own methods below.
        switch (type)
        {
            case PublicHolidayType.NewYearsDay: return new DateTime(year, 1, 1);
            case PublicHolidayType.DayAfterNewYearsDay: return new DateTime(year, 1, 2);
            case PublicHolidayType.WaitangiDay: return new DateTime(year, 2, 6);
            // Good Friday is two days before Easter Sunday and Easter Monday one day after, so
            // both move with Easter each year.
            case PublicHolidayType.GoodFriday: return Easter(year).AddDays(-2);
            case PublicHolidayType.EasterMonday: return Easter(year).AddDays(1);
            case PublicHolidayType.AnzacDay: return new DateTime(year, 4, 25);
            // King's Birthday is the first Monday in June.
            case PublicHolidayType.KingsBirthday: return NthWeekday(year, 6, DayOfWeek.Monday, 1);
            case PublicHolidayType.LabourDay: return LabourDay(year);
            case PublicHolidayType.ChristmasDay: return new DateTime(year, 12, 25);
            case PublicHolidayType.BoxingDay: return new DateTime(year, 12, 26);
            default: return null;
        }
    }

    /// <summary>
    /// Matariki's day in a year, or null for a year the table does not hold.
    /// </summary>
    public static DateTime? Matariki(int year) =>
        MatarikiDays.TryGetValue(year, out var d) ? new DateTime(year, d.Month, d.Day) : null;

    /// <summary>
    /// Where an anniversary day falls in a year, or null for a type that is not an anniversary day.
    /// </summary>
    public static DateTime? Anniversary(PublicHolidayType type, int year)
    {
        switch (type)
        {
            // NearestMonday leaves a Monday as it is, so an anniversary that already falls on a
            // Monday stays put.
            case PublicHolidayType.AucklandAnniversary: return NearestMonday(new DateTime(year, 1, 29));
            case PublicHolidayType.WellingtonAnniversary: return NearestMonday(new DateTime(year, 1, 22));
            case PublicHolidayType.NelsonAnniversary: return NearestMonday(new DateTime(year, 2, 1));
            case PublicHolidayType.TaranakiAnniversary: return NthWeekday(year, 3, DayOfWeek.Monday, 2);
            case PublicHolidayType.OtagoAnniversary: return NearestMonday(new DateTime(year, 3, 23));
            // Southland's day is the Tuesday after Easter Sunday, so it follows Easter rather than
            // a calendar date.
            case PublicHolidayType.SouthlandAnniversary: return Easter(year).AddDays(2);
            // Hawke's Bay is the Friday before Labour Day, three days back from the fourth Monday
            // of October.
            case PublicHolidayType.HawkesBayAnniversary: return LabourDay(year).AddDays(-3);
            case PublicHolidayType.MarlboroughAnniversary: return NearestMonday(new DateTime(year, 11, 1));
            case PublicHolidayType.CanterburySouthAnniversary: return NthWeekday(year, 9, DayOfWeek.Monday, 4);
            // A Tuesday plus 10 days is always a Friday. In 2025 the first Tuesday is 4 November,
            // so the day is 14 November.
            case PublicHolidayType.CanterburyAnniversary:
                // The second Friday after the first Tuesday in November.
                return NthWeekday(year, 11, DayOfWeek.Tuesday, 1).AddDays(10);
            case PublicHolidayType.ChathamIslandsAnniversary: return NearestMonday(new DateTime(year, 11, 30));
            case PublicHolidayType.WestlandAnniversary: return NearestMonday(new DateTime(year, 12, 1));
            default: return null;
        }
    }

    /// <summary>Easter Sunday, by the Anonymous Gregorian algorithm.</summary>
    public static DateTime Easter(int year)
    {
        // Gregorian Easter from the year alone, with whole-number division throughout. For 2025 it
        // gives 20 April.
        var a = year % 19;
        var b = year / 100;
        var c = year % 100;
        var d = b / 4;
        var e = b % 4;
        var f = (b + 8) / 25;
        var g = (b - f + 1) / 3;
        var h = (19 * a + b - d - g + 15) % 30;
        var i = c / 4;
        var k = c % 4;
        var l = (32 + 2 * e + 2 * i - h - k) % 7;
        var m = (a + 11 * h + 22 * l) / 451;
        // Month comes out as 3 or 4, and the day is the remainder plus one.
        var month = (h + l - 7 * m + 114) / 31;
        var day = (h + l - 7 * m + 114) % 31 + 1;

        return new DateTime(year, month, day);
    }

    /// <summary>The nth occurrence of a weekday in a month.</summary>
    public static DateTime NthWeekday(int year, int month, DayOfWeek day, int n)
    {
        var first = new DateTime(year, month, 1);
        // Subtracting DayOfWeek values can go negative, so adding 7 before % keeps the offset in 0
        // to 6. For June 2026 the 1st is a Monday, so the offset is 0 and the first Monday is 1
        // June.
        var offset = (day - first.DayOfWeek + 7) % 7;

        // Nothing checks n against the month. A count past the last occurrence runs on into the
        // next month.
        return first.AddDays(offset + ((n - 1) * 7));
    }

    /// <summary>
    /// A Saturday or Sunday moved on to the following Monday; any other day as it is.
    /// </summary>
    public static DateTime Mondayise(DateTime date) => date.DayOfWeek switch
    {
        DayOfWeek.Sunday => date.AddDays(1),
        DayOfWeek.Saturday => date.AddDays(2),
        _ => date,
    };

    /// <summary>
    /// The Monday nearest a date: Tuesday to Thursday go back, Friday to Sunday go forward.
    /// </summary>
    public static DateTime NearestMonday(DateTime date) => date.DayOfWeek switch
    {
        DayOfWeek.Tuesday => date.AddDays(-1),
        DayOfWeek.Wednesday => date.AddDays(-2),
        DayOfWeek.Thursday => date.AddDays(-3),
        DayOfWeek.Friday => date.AddDays(3),
        DayOfWeek.Saturday => date.AddDays(2),
        DayOfWeek.Sunday => date.AddDays(1),
        _ => date,
    };

    /// <summary>
    /// Labour Day is the fourth Monday of October. Hawke's Bay is counted back from it, so both
    /// move together.
    /// </summary>
    private static DateTime LabourDay(int year) => NthWeekday(year, 10, DayOfWeek.Monday, 4);
}
