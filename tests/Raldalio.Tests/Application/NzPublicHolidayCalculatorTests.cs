/*
 * Checks the holiday calculator for a year. Each regional anniversary has its own type and date, a
 * weekend holiday pair moves to the next two weekdays, and the full list is the national holidays
 * followed by the anniversaries.
 */
using Raldalio.Application.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Application;

public class NzPublicHolidayCalculatorTests
{
    [Theory]
    [InlineData("Canterbury (South) Anniversary Day", PublicHolidayType.CanterburySouthAnniversary, 2025, 9, 22)]
    [InlineData("Canterbury Anniversary Day", PublicHolidayType.CanterburyAnniversary, 2025, 11, 14)]
    [InlineData("Auckland Anniversary Day", PublicHolidayType.AucklandAnniversary, 2025, 1, 27)]
    public void Each_anniversary_carries_its_own_type_and_day(string name, PublicHolidayType type, int year, int month, int day)
    {
        // Row names end with the year, and Assert.Single also fails if the name appears twice.
        var row = Assert.Single(NzPublicHolidayCalculator.GetRegionalAnniversaries(year), h => h.Name == $"{name} {year}");

        Assert.Equal(type, row.Type);
        Assert.Equal(new DateTime(year, month, day), row.Date);
        // None of these three anniversaries is marked as moved to a Monday.
        Assert.False(row.IsMondayized);
    }

    [Theory]
    // 2021: Christmas falls on a Saturday, Boxing Day on a Sunday: Monday 27th and Tuesday 28th.
    [InlineData(2021, "Christmas Day", 12, 27)]
    [InlineData(2021, "Boxing Day", 12, 28)]
    // 2022: New Year's Day on a Saturday, the day after on a Sunday: Monday 3rd and Tuesday 4th.
    [InlineData(2022, "New Year's Day", 1, 3)]
    [InlineData(2022, "Day After New Year's Day", 1, 4)]
    public void A_weekend_pair_is_observed_on_two_weekdays(int year, string name, int month, int day)
    {
        var row = Assert.Single(NzPublicHolidayCalculator.GetNationalHolidays(year), h => h.Name == $"{name} {year}");

        Assert.Equal(new DateTime(year, month, day), row.Date);
    }

    [Fact]
    public void All_holidays_are_the_national_ones_then_the_anniversaries()
    {
        var all = NzPublicHolidayCalculator.GetAllHolidays(2025);
        var national = NzPublicHolidayCalculator.GetNationalHolidays(2025);

        // For 2025 the full list holds exactly 12 rows beyond the national ones, and the prefix
        // check on the last line shows those 12 come after the national rows.
        Assert.Equal(national.Count + 12, all.Count);
        // King's Birthday 2025 falls on Monday 2 June.
        Assert.Contains(all, h => h.Type == PublicHolidayType.KingsBirthday && h.Date == new DateTime(2025, 6, 2));
        Assert.Equal(national, all.Take(national.Count));
    }
}
