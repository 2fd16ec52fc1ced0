/*
 * Answers entitlement questions for a leave: whether its week falls in an anniversary fortnight,
 * how much annual leave is usable, and when sick leave next tops up.
 */
using Raldalio.Core.Payroll;

namespace Raldalio.Core.Roster;

/// <summary>Anniversary fortnights, usable annual leave, and the next sick leave top-up.</summary>
public static partial class LeaveRequestRules
{
    public static bool InAnniversaryFortnight(DateTime? employmentStart, DateTime start,
        AnnualYear? year = null)
    {
        // Checks the two weeks from the start's Monday, up to one second before the Monday after
        // next.
        var monday = MondayOf(start);
        return LeaveAdjustmentRules.IsRolloverPeriod(employmentStart, monday, monday.AddDays(14).AddSeconds(-1),
            LeaveBalanceType.AL4W, year);
    }
    public static double Usable(double earned, double accrual, AnnualLeaveHold hold, bool anniversaryFortnight) =>
        Math.Round(earned + (hold.AnniversaryHold && anniversaryFortnight ? 0 : Math.Max(accrual - hold.KeepBackWeeks, 0)), 2);
    public static DateTime? NextSickTopUp(DateTime? employmentStart, DateTime today)
    {
        if (employmentStart is not { } start) return null;
        // Looks from tomorrow to a year and a day on; null with no start date or no anniversary
        // found.
        return LeaveAdjustmentRules.GetSickEntitlementAnniversaries(start, today.Date.AddDays(1),
            today.Date.AddYears(1).AddDays(1)).Cast<DateTime?>().FirstOrDefault();
    }
}
