/*
 * Projects annual leave forward from the day it was last counted. Accrual grows by four weeks a
 * year, and at each anniversary in between, up to four accrued weeks move into earned.
 */
using Raldalio.Core.Payroll;

namespace Raldalio.Core.Roster;

/// <summary>Entitlement projections.</summary>
public static partial class LeaveRequestRules
{
    public static (double Earned, double Accrual, double Gained) Project(double earned, double accrual, DateTime countedTo,
        DateTime on, DateTime? employmentStart, AnnualYear? year = null)
    {
        if (on.Date <= countedTo.Date) return (earned, accrual, 0);
        var weeks = (on.Date - countedTo.Date).TotalDays / 7;
        // For example, 14 days is 2 weeks, so 4/52 × 2 rounds to 0.154 weeks gained.
        var gained = Math.Round(4.0 / 52 * weeks, 3);
        var accrued = accrual + gained;
        var earnedWeeks = earned;
        if (employmentStart is { } start)
        {
            var anniversaries = year?.DueIn(countedTo.Date.AddDays(1), on.Date)
                ?? LeaveAdjustmentRules.GetAnnualEntitlementAnniversaries(start, countedTo.Date.AddDays(1), on.Date);
            foreach (var mark in anniversaries)
            {
                // An anniversary less than a year after the start moves nothing.
                if ((mark - start.Date).TotalDays < 365) continue;
                var kept = Math.Min(accrued, 4.0);
                accrued -= kept;
                earnedWeeks += kept;
            }
        }
        return (Math.Round(earnedWeeks, 3), Math.Round(accrued, 3), gained);
    }
}
