using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.PublicHolidays;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace Raldalio.Application.Services;

/// <summary>
/// Calculates NZ public holidays computationally. Port of the Xano
/// helper exports at:
///   - xano/src/exports/helper_node_calculate_public_holidays.md
///   - xano/src/exports/helper_node_get_easter_calculate_dates.md
///   - xano/src/exports/helper_node_get_region_anniversary_dates.md
///
/// Calendar dates and the Mondayise step come from <see cref="NzHolidayDates"/>.
///
/// Three surface methods:
///   - <see cref="GetNationalHolidays(int)"/> — national holidays
///   - <see cref="GetRegionalAnniversaries(int)"/> — 12 region anniversary days
///   - <see cref="GetAllHolidays(int)"/> — both merged
/// </summary>
public static class NzPublicHolidayCalculator
{
    /// <summary>
    /// Returns the list of national public holidays for a given year.
    /// Holidays observed on an alternate day are Mondayise-adjusted.
    /// </summary>
    public static List<GeneratedHolidayDto> GetNationalHolidays(int year)
    {
        // The null-forgiving Value throws InvalidOperationException if CalendarDay has no date for
        // a type in that year.
        DateTime On(PublicHolidayType type) =>
            NzHolidayDates.CalendarDay(type, year)!.Value;

        var holidays = new List<GeneratedHolidayDto>();

        // This observed date is also the lower bound used for the day after New Year's Day below.
        var newYear = NzHolidayDates.Mondayise(On(PublicHolidayType.NewYearsDay));
        holidays.Add(new(
            Name: $"New Year's Day {year}",
            Date: newYear,
            Type: PublicHolidayType.NewYearsDay,
            IsMondayized: true,
            IsRecurring: true,
            RegionName: null));

        // Day after NY: if it collides with New Year's observed date, shift +1.
        var dayAfter = NzHolidayDates.Mondayise(On(PublicHolidayType.DayAfterNewYearsDay));
        // The day after must land strictly after New Year's observed date. If both resolved to the
        // same Monday 3rd, the day after becomes Tuesday 4th.
        if (dayAfter <= newYear) dayAfter = newYear.AddDays(1);
        holidays.Add(new(
            Name: $"Day After New Year's Day {year}",
            Date: dayAfter,
            Type: PublicHolidayType.DayAfterNewYearsDay,
            IsMondayized: true,
            IsRecurring: true,
            RegionName: null));

        holidays.Add(new(
            Name: $"Waitangi Day {year}",
            Date: NzHolidayDates.Mondayise(On(PublicHolidayType.WaitangiDay)),
            Type: PublicHolidayType.WaitangiDay,
            IsMondayized: true,
            IsRecurring: true,
            RegionName: null));

        // Easter-based days are taken as calculated and are never Mondayised.
        holidays.Add(new(
            Name: $"Good Friday {year}",
            Date: On(PublicHolidayType.GoodFriday),
            Type: PublicHolidayType.GoodFriday,
            IsMondayized: false,
            IsRecurring: true,
            RegionName: null));

        holidays.Add(new(
            Name: $"Easter Monday {year}",
            Date: On(PublicHolidayType.EasterMonday),
            Type: PublicHolidayType.EasterMonday,
            IsMondayized: false,
            IsRecurring: true,
            RegionName: null));

        holidays.Add(new(
            Name: $"Anzac Day {year}",
            Date: NzHolidayDates.Mondayise(On(PublicHolidayType.AnzacDay)),
            Type: PublicHolidayType.AnzacDay,
            IsMondayized: true,
            IsRecurring: true,
            RegionName: null));

        holidays.Add(new(
            Name: $"King's Birthday {year}",
            Date: On(PublicHolidayType.KingsBirthday),
            Type: PublicHolidayType.KingsBirthday,
            IsMondayized: false,
            IsRecurring: true,
            RegionName: null));

        // Matariki: only added for years where a date is known.
        var matariki = NzHolidayDates.Matariki(year);
        // With no known date, Matariki is left out, so the list length differs between years.
        if (matariki.HasValue)
        {
            holidays.Add(new(
                Name: $"Matariki {year}",
                Date: matariki.Value,
                Type: PublicHolidayType.Matariki,
                IsMondayized: false,
                IsRecurring: true,
                RegionName: null));
        }

        holidays.Add(new(
            Name: $"Labour Day {year}",
            Date: On(PublicHolidayType.LabourDay),
            Type: PublicHolidayType.LabourDay,
            IsMondayized: false,
            IsRecurring: true,
            RegionName: null));

        // This observed date is the lower bound used for Boxing Day below.
        var christmas = NzHolidayDates.Mondayise(On(PublicHolidayType.ChristmasDay));
        holidays.Add(new(
            Name: $"Christmas Day {year}",
            Date: christmas,
            Type: PublicHolidayType.ChristmasDay,
            IsMondayized: true,
            IsRecurring: true,
            RegionName: null));

        // Boxing Day: if it collides with Christmas's observed date, shift past it.
        var boxing = NzHolidayDates.Mondayise(On(PublicHolidayType.BoxingDay));
        // Same rule as the New Year pair: if Christmas is observed on Monday 27th and Boxing Day
        // also resolves to the 27th, Boxing Day becomes Tuesday 28th.
        if (boxing <= christmas) boxing = christmas.AddDays(1);

        holidays.Add(new(
            Name: $"Boxing Day {year}",
            Date: boxing,
            Type: PublicHolidayType.BoxingDay,
            IsMondayized: true,
            IsRecurring: true,
            RegionName: null));

        // Rows come back in calendar insertion order and are not sorted by date afterwards.
        return holidays;
    }

    /// <summary>
    /// Returns the list of regional anniversary days for a given year.
    /// IsMondayized = false on every row.
    /// </summary>
    public static List<GeneratedHolidayDto> GetRegionalAnniversaries(int year)
    {
        // One row per entry in Anniversaries, in table order. The null-forgiving Value throws if
        // any type has no date for the year.
        return Anniversaries.Select(band =>
        {
            var date = NzHolidayDates.Anniversary(band.Type, year)!.Value;
            return new GeneratedHolidayDto(
                Name: $"{band.Name} {year}",
                Date: date,
                Type: band.Type,
                IsMondayized: false,
                IsRecurring: true,
                RegionName: band.AreaName);
        }).ToList();
    }

    /// <summary>
    /// Region-anniversary days, values sourced from the Xano
    /// region_anniversary_days enum (helper_node_get_region_anniversary_dates.md).
    /// Each row: display name, holiday type, area name.
    /// </summary>
    private static readonly (string Name, PublicHolidayType Type, string AreaName)[] Anniversaries =
    {
        ("Auckland Anniversary Day",           PublicHolidayType.AucklandAnniversary,         "Auckland"),
        ("Wellington Anniversary Day",         PublicHolidayType.WellingtonAnniversary,       "Wellington"),
        ("Nelson Anniversary Day",             PublicHolidayType.NelsonAnniversary,           "Nelson"),
        ("Taranaki Anniversary Day",           PublicHolidayType.TaranakiAnniversary,         "Taranaki"),
        ("Otago Anniversary Day",              PublicHolidayType.OtagoAnniversary,            "Otago"),
        ("Southland Anniversary Day",          PublicHolidayType.SouthlandAnniversary,        "Southland"),
        ("Hawke's Bay Anniversary Day",        PublicHolidayType.HawkesBayAnniversary,        "Hawke's Bay"),
        ("Marlborough Anniversary Day",        PublicHolidayType.MarlboroughAnniversary,      "Marlborough"),
        ("Canterbury (South) Anniversary Day", PublicHolidayType.CanterburySouthAnniversary, "Canterbury"),
        ("Canterbury Anniversary Day",         PublicHolidayType.CanterburyAnniversary, "Canterbury"),
        ("Chatham Islands Anniversary Day",    PublicHolidayType.ChathamIslandsAnniversary,   "Chatham Islands"),
        ("Westland Anniversary Day",           PublicHolidayType.WestlandAnniversary,         "West Coast"),
    };

    /// <summary>
    /// Combined: national holidays plus all regional anniversaries for a
    /// given year. Consumers ordering-sensitively should resort.
    /// </summary>
    public static List<GeneratedHolidayDto> GetAllHolidays(int year)
    {
        // GetNationalHolidays returns a fresh list, so appending to it here affects no other
        // caller. National rows come first, then regional rows.
        var all = GetNationalHolidays(year);
        all.AddRange(GetRegionalAnniversaries(year));
        return all;
    }
}
