using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>
/// One shift as the calendar reports it. CoveredHours are taken off the shift's length before it is
/// counted.
/// </summary>
public readonly record struct RosterAppointment(
    DateTime Start,
    DateTime End,
    AppointmentAttributes Attributes,
    decimal Mileage,
    bool StaffIsServiceLeader,
    decimal CoveredHours = 0m);

public readonly record struct RosterTotals(
    decimal TotalHours,
    decimal SupportHours,
    decimal SleepoverHours,
    decimal CoordinationHours,
    decimal ServiceLeaderReviewHours,
    decimal PublicHolidayHours,
    decimal PublicHolidayWorkedHours,
    decimal PublicHolidaySleepoverHours,
    decimal Mileage);

/// <summary>
/// Folds the calendar's records into the inputs that are priced. Each shift is marked Claimable,
/// Payable, both or neither; only Claimable or Payable shifts count towards the hours, and only
/// Claimable shifts are split into support, sleepover and coordination portions.
/// </summary>
public static class SupportRoster
{
    /// <summary>Schedule hours in, claimable portions out.</summary>
    public static RosterTotals Fold(IEnumerable<RosterAppointment> appointments, IReadOnlySet<DateTime> publicHolidays)
    {
        decimal total = 0, support = 0, sleepover = 0, coordination = 0, review = 0;
        decimal holiday = 0, holidayWorked = 0, holidaySleepover = 0, mileage = 0;
        foreach (var (start, end, attributes, kilometres, leaderReviews, covered) in appointments)
        {
            // Covered hours are taken off first and the result floored at zero, so a shift fully
            // covered (or with End before Start) adds nothing rather than subtracting.
            decimal hours = Math.Max(0, (decimal)(end - start).TotalHours - covered);
            bool claimable = attributes.HasFlag(AppointmentAttributes.Claimable);
            bool payable = attributes.HasFlag(AppointmentAttributes.Payable);
            if (claimable || payable)
            {
                total += hours;

                // Checking the last second rather than End itself keeps a shift ending exactly at
                // midnight from counting the next day as a holiday; an overnight shift touching a
                // holiday on either side counts in full.
                if (publicHolidays.Contains(start.Date) || publicHolidays.Contains(end.AddSeconds(-1).Date))
                {
                    // Payable-only shifts still add to the holiday total but never to the worked
                    // or sleepover holiday splits.
                    holiday += hours;
                    if (claimable && !attributes.HasFlag(AppointmentAttributes.Coordination))
                    {
                        if (attributes.HasFlag(AppointmentAttributes.Sleepover)) holidaySleepover += hours;
                        else holidayWorked += hours;
                    }
                }
                if (claimable)
                {
                    // Coordination wins over Sleepover when both flags are set, so a shift lands
                    // in only one claimable portion.
                    if (attributes.HasFlag(AppointmentAttributes.Coordination))
                    {
                        coordination += hours;
                        // Review hours are a subset of coordination hours, counted only when the
                        // staff member is the service leader.
                        if (attributes.HasFlag(AppointmentAttributes.Review) && leaderReviews) review += hours;
                    }
                    else if (attributes.HasFlag(AppointmentAttributes.Sleepover)) sleepover += hours;
                    else support += hours;
                }
            }
            // Mileage is summed for every shift, including ones neither Claimable nor Payable.
            mileage += kilometres;
        }
        return new(total, support, sleepover, coordination, review, holiday, holidayWorked, holidaySleepover, mileage);
    }

    /// <summary>
    /// Holiday and review hours are carved out of their parent portions so nothing is priced twice;
    /// e.g. 40 support with 8 holiday-worked gives 32 ordinary support. The floor only matters if
    /// totals were built elsewhere.
    /// </summary>
    public static SupportWork ToWork(RosterTotals totals, int weeks) => new(
        Math.Max(0, totals.SupportHours - totals.PublicHolidayWorkedHours),
        Math.Max(0, totals.CoordinationHours - totals.ServiceLeaderReviewHours),
        totals.ServiceLeaderReviewHours,
        totals.PublicHolidayWorkedHours,
        Math.Max(0, totals.SleepoverHours - totals.PublicHolidaySleepoverHours),
        totals.PublicHolidaySleepoverHours,
        totals.Mileage,
        weeks);

    /// <summary>Whole weeks, rounded up, across a span of roster dates; never negative.</summary>
    public static int Weeks(DateTime earliest, DateTime latest) =>
        Math.Max(0, (int)Math.Ceiling((latest - earliest).TotalDays / 7));
}
