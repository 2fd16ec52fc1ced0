namespace Raldalio.Core.Funding;

using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

/// <summary>
/// A public holiday: its type, its date, and whether it comes back every year.
/// </summary>
public readonly record struct HolidayDefinition(
    PublicHolidayType Type, DateTime Date, bool IsRecurring);

/// <summary>
/// Which holiday dates fall within a claim's period. Regional anniversaries are not among
/// them.
/// </summary>
public static class ClaimHolidayCalendar
{
    /// <summary>
    /// The holiday dates within from..to, inclusive, for each year of the span — a span may
    /// begin in one year and end in the next.
    /// </summary>
    public static IReadOnlySet<DateTime> Between(
        IEnumerable<HolidayDefinition> definitions, DateTime from, DateTime to)
    {
        var holidays = new HashSet<DateTime>();
        // Materialised once, because it is walked again for every year of the span.
        var list = definitions.ToList();
        // Every year the span touches is tried: 20 Dec 2024 to 10 Jan 2025 picks up dates from
        // both 2024 and 2025.
        for (var year = from.Year; year <= to.Year; year++)
        {
            foreach (var definition in list)
            {
                // A definition with no day that year returns null and is skipped; dates are
                // compared without time of day.
                if (DateOf(definition, year) is { } day && day.Date >= from.Date && day.Date <= to.Date)
                {
                    // A set, so two definitions landing on one date count as a single holiday.
                    holidays.Add(day.Date);
                }
            }
        }

        // Empty when from is after to's year, or when nothing falls inside the span.
        return holidays;
    }

    /// <summary>
    /// The date a definition falls on in a year — its own for a one-off date,
    /// its recurrence for a fixed-date or Matariki holiday that recurs, NzHolidayDates
    /// for the rest. A regional anniversary has no day at all.
    /// </summary>
    public static DateTime? DateOf(HolidayDefinition definition, int year) =>
        IsRegionalAnniversary(definition.Type)
            ? null
            : definition.Type is PublicHolidayType.FixedDate or PublicHolidayType.Matariki
                ? definition.IsRecurring
                    ? new DateTime(year, definition.Date.Month, definition.Date.Day)
                    : (definition.Date.Year == year ? definition.Date.Date : null)
                : NzHolidayDates.CalendarDay(definition.Type, year);

    /// <summary>Whether a holiday is a regional anniversary.</summary>
    public static bool IsRegionalAnniversary(PublicHolidayType type) => type >= PublicHolidayType.AucklandAnniversary;
}
