/*
 * Turns a pay period's roster appointments and stored leave balances into ledger lines for three
 * balance kinds: Annual Leave (AL4W), alternative holidays (ALTHOL) and sick leave (SICK).
 * Calculate drives the work. For each balance of each user it clips the period with
 * EffectiveWindow, runs the matching entitlement handler, and then runs
 * HandleSpentLeaveAdjustment. The entitlement handler and the spent-leave step share one
 * MutableLeaveBalance, so each line opens where the previous one closed. The Fix methods edit
 * leave appointments in place when a balance cannot pay for them, turning all or part of them
 * unpaid. The remaining helpers do week and anniversary date arithmetic, list public holidays, and
 * apply a processed line to stored balance state.
 */
using System.Globalization;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;

namespace Raldalio.Core.Payroll;

public static class LeaveAdjustmentRules
{
    /// <summary>
    /// The unpaid appointment type that FixTargetFor pairs with Annual Leave and
    /// alternative-holiday balances.
    /// </summary>
    public const int UnpaidLeaveTypeId = 6;
    /// <summary>
    /// The unpaid appointment type that FixTargetFor pairs with sick balances.
    /// </summary>
    public const int UnpaidSickLeaveTypeId = 42;
    /// <summary>
    /// GetBackfillAsOfDate never returns a date more than this many months before its fallback
    /// date.
    /// </summary>
    public const int MaxBackfillMonths = 24;
    /// <summary>
    /// The balance kinds every user is expected to hold; MissingBalanceTypes reports the ones
    /// absent, in this order.
    /// </summary>
    public static readonly IReadOnlyList<LeaveBalanceType> AllLeaveBalanceTypes =
        [LeaveBalanceType.AL4W, LeaveBalanceType.ALTHOL, LeaveBalanceType.SICK];
    /// <summary>
    /// A recorded employment start earlier than this is ignored by GetBackfillAsOfDate, which falls
    /// back to the existing as-of date or the fallback date.
    /// </summary>
    public static readonly DateTime EarliestPlausibleEmploymentStart = new(1990, 1, 1);

    /// <summary>
    /// Holiday type codes compared with PublicHolidayDefinition.Type. Fixed-date and Matariki
    /// definitions carry their own date, and codes from FirstRegional to LastRegional inclusive are
    /// dropped from holiday lists.
    /// </summary>
    private const int HolidayFixedDate = 1;
    private const int HolidayNewYearsDay = 2;
    private const int HolidayDayAfterNewYearsDay = 3;
    private const int HolidayWaitangiDay = 4;
    private const int HolidayGoodFriday = 5;
    private const int HolidayEasterMonday = 6;
    private const int HolidayAnzacDay = 7;
    private const int HolidayQueensBirthday = 8;
    private const int HolidayMatariki = 9;
    private const int HolidayLabourDay = 10;
    private const int HolidayBoxingDay = 11;
    private const int HolidayChristmasDay = 12;
    private const int HolidayFirstRegional = 13;
    private const int HolidayLastRegional = 24;

    /// <summary>
    /// CalculateSpentLeave leaves out Pattern appointments when it counts a day's payable hours for
    /// sick leave.
    /// </summary>
    public enum RecurrenceType
    {
        Normal = 0,
        Pattern = 1,
        Occurence = 2,
        ChangedOccurence = 3,
        DeletedOccurence = 4,
    }

    /// <summary>
    /// HandleAlternativeEntitlements counts a worked public holiday only when the appointment is
    /// Locked.
    /// </summary>
    public enum AppointmentStatus
    {
        NotAccepted = 0,
        Accepted = 1,
        Locked = 2,
        Deleted = 3,
    }

    /// <summary>
    /// Each value is a single bit. An appointment's TypeFlags can combine several, so the code
    /// tests membership with HasFlag rather than equality.
    /// </summary>
    [Flags]
    public enum SubAppointmentType : long
    {
        None = 0L,
        Leave = 16L,
        Claimable = 64L,
        Payable = 128L,
        AnnualLeave = 524288L,
        SickLeave = 1048576L,
        AlternativeLeave = 2097152L,
        UnpaidLeave = 536870912L
    }
    
    // The period runs from the start of the first day to the last second of the last day.
    public static (DateTime From, DateTime To) PeriodFromPickerDates(DateTime firstDay, DateTime lastDay)
        => (firstDay.Date, lastDay.Date.AddDays(1).AddSeconds(-1));

    // Annual Leave is kept in weeks; the other balances in days.
    public static LeaveBalanceUnits DefaultLeaveUnits(LeaveBalanceType type) =>
        type == LeaveBalanceType.AL4W ? LeaveBalanceUnits.Weeks : LeaveBalanceUnits.Days;

    // Annual Leave always runs from its own timestamp; other balances only once backfilled.
    public static bool BalanceCoversGap(LeaveBalanceType type, bool backfilled) =>
        type == LeaveBalanceType.AL4W || backfilled;

    /// <summary>
    /// Chooses the date a backfill starts from. The start is the later of the plausible employment
    /// start and the existing as-of date, clamped to no earlier than 24 months before the fallback
    /// date. Example: start 2015-03-10, no existing date, fallback 2024-07-01. The target is
    /// 2015-03-10, the floor is 2022-07-01, so the result is 2022-07-01.
    /// </summary>
    public static DateTime GetBackfillAsOfDate(DateTime? employmentStart, DateTime? existingAsOf, DateTime fallback)
    {
        // A missing start, or one before 1990, is replaced by the existing as-of date if present,
        // else by the fallback day.
        DateTime earliestPlausibleStart = employmentStart?.Date is { } recorded && recorded >= EarliestPlausibleEmploymentStart
            ? recorded
            : existingAsOf ?? fallback.Date;

        DateTime target = earliestPlausibleStart;
        // A later existing as-of date wins, so a backfill never restarts before data already on
        // the balance.
        if (existingAsOf is { } existing && existing > target)
            target = existing;

        // The floor is taken from the fallback's date, so its time of day plays no part.
        DateTime floor = fallback.Date.AddMonths(-MaxBackfillMonths);
        return target < floor ? floor : target;
    }

    /// <summary>
    /// A balance type counts as held if any balance carries it, so duplicate balances of one type
    /// change nothing.
    /// </summary>
    public static List<LeaveBalanceType> MissingBalanceTypes(IEnumerable<LeaveCalcBalance> balances)
    {
        // The balances are read into a list once, because the predicate below walks them again for
        // each type.
        List<LeaveCalcBalance> held = balances.ToList();
        return AllLeaveBalanceTypes.Where(type => held.All(b => b.Type != type)).ToList();
    }

    /// <summary>
    /// Uses the latest LastUpdated date among the user's balances as the existing as-of date, or
    /// null when the user has none. The period start is the fallback.
    /// </summary>
    public static DateTime BackfillAsOfFor(LeaveCalcUser user, DateTime periodStart)
    {
        DateTime? existing = user.LeaveBalances.Count > 0
            ? user.LeaveBalances.Max(b => b.LastUpdated).Date
            : null;
        return GetBackfillAsOfDate(user.EmploymentStartDate, existing, periodStart);
    }

    /// <summary>
    /// Returns the earliest moment any EffectiveWindow can start for these users. Only gap-covering
    /// balances can reach before the period, and only when their timestamp is earlier. With no
    /// users or balances the result is periodStart itself.
    /// </summary>
    public static DateTime EarliestStart(
        IEnumerable<LeaveCalcUser> users,
        IReadOnlySet<int> backfilledBalanceIds,
        DateTime periodStart)
    {
        var earliest = periodStart;
        foreach (var user in users)
            foreach (var balance in user.LeaveBalances)
                if (BalanceCoversGap(balance.Type, backfilledBalanceIds.Contains(balance.Id))
                    && balance.LastUpdated < earliest)
                    earliest = balance.LastUpdated;
        return earliest;
    }

    /// <summary>
    /// Returns null when the balance was already updated to or past the period end, or when the
    /// window would be empty. Example: an AL4W balance updated 2024-05-20, with a period of
    /// 2024-06-01 to Thursday 2024-06-27 23:59:59. The window runs from 2024-05-20 to Sunday
    /// 2024-06-23 23:59:59. An unbackfilled SICK balance with the same timestamp would start at
    /// 2024-06-01.
    /// </summary>
    public static (DateTime Start, DateTime End)? EffectiveWindow(
        LeaveCalcBalance balance,
        bool backfilled,
        DateTime periodStart,
        DateTime periodEnd)
    {
        if (balance.LastUpdated >= periodEnd)
            return null;

        // A balance that covers the gap starts at its timestamp when that is earlier; any other starts no earlier than the period.
        var start = BalanceCoversGap(balance.Type, backfilled)
            ? (balance.LastUpdated < periodStart ? balance.LastUpdated : periodStart)
            : (balance.LastUpdated > periodStart ? balance.LastUpdated : periodStart);

        // Annual Leave accrues a week at a time, so its window ends with the last complete week.
        var end = balance.Type == LeaveBalanceType.AL4W
            ? EndOfLastCompleteWeek(periodEnd)
            : periodEnd;

        // For AL4W, snapping the end back to a week boundary can put it at or before the start,
        // for example a period lying inside one week; that case yields no window.
        return end <= start ? null : (start, end);
    }

    /// <summary>
    /// Lines come out grouped by user and then by balance, in input order: each balance's
    /// entitlement lines, then its spent line. Every balance gets its own MutableLeaveBalance
    /// seeded from the stored Accrual and Earned, so results never carry over between balances.
    /// Balance ids must be unique within a user, because ToDictionary throws on a duplicate key.
    /// </summary>
    public static List<LeaveAdjustmentLine> Calculate(
        IReadOnlyList<LeaveCalcUser> users,
        IReadOnlySet<int> backfilledBalanceIds,
        IReadOnlyList<LeaveCalcAppointment> appointments,
        IReadOnlyList<PublicHolidayDate> publicHolidays,
        DateTime periodStart,
        DateTime periodEnd,
        Func<DateTime> now,
        IReadOnlySet<int>? useAccrued = null,
        AnnualLeaveHold? hold = null,
        AlternativeDayRead? alternative = null,
        DateTime? settledTo = null)
    {
        // Appointments with no StaffId are grouped under -1; users are matched to groups by their
        // Id.
        var appointmentsByUserId = appointments
            .GroupBy(a => a.StaffId)
            .ToDictionary(g => g.Key ?? -1, g => g.ToList());

        var lines = new List<LeaveAdjustmentLine>();

        foreach (var user in users)
        {
            var fullName = $"{user.FirstName} {user.LastName}";
            // A user with no appointments gets an empty list, so the handlers still run and
            // produce entitlement lines.
            var userAppointments = appointmentsByUserId.TryGetValue(user.Id, out var apps) ? apps : [];
            var balances = user.LeaveBalances
                .ToDictionary(lb => lb.Id, lb => new MutableLeaveBalance
                {
                    Accrual = lb.Accrual,
                    Earned = lb.Earned
                });

            foreach (var lb in user.LeaveBalances)
            {
                // Whether the balance was backfilled is looked up by its id and decides whether
                // its window may reach back before the period.
                var window = EffectiveWindow(lb, backfilledBalanceIds.Contains(lb.Id), periodStart, periodEnd);
                if (window is not { } spans)
                    continue;
                var (effectiveStart, effectiveEnd) = spans;

                var mb = balances[lb.Id];
                // Only appointments wholly inside the window are kept. This list feeds only the
                // appointment-based alternative-holiday path. The spent step gets all of the
                // user's appointments and filters them itself.
                var balanceAppointments = userAppointments
                    .Where(a => a.Start >= effectiveStart && a.End <= effectiveEnd)
                    .ToList();

                var typeSpecificLines = new List<LeaveAdjustmentLine>();

                // Balance types not listed here get no entitlement line. CalculateSpentLeave
                // returns zero for them too, so they produce no lines at all.
                switch (lb.Type)
                {
                    case LeaveBalanceType.SICK:
                        typeSpecificLines.AddRange(HandleSickEntitlements(
                            user.Id, fullName, lb.Id, lb.Type,
                            user.EmploymentStartDate, mb, effectiveStart, effectiveEnd, now, lb.History, settledTo));
                        break;

                    case LeaveBalanceType.AL4W:
                        typeSpecificLines.AddRange(HandleAnnualEntitlements(
                            user.Id, fullName, lb.Id, lb.Type,
                            user.EmploymentStartDate, mb, effectiveStart, effectiveEnd, now, lb.History, user.UnpaidLeave));
                        break;

                    case LeaveBalanceType.ALTHOL:
                        // With an AlternativeDayRead, holidays come from its earned list for the
                        // user and its credited dates for the balance, with empty defaults.
                        // Without one, worked holidays are found in the window's appointments.
                        typeSpecificLines.AddRange(alternative is not null
                            ? HandleAlternativeDays(
                                user.Id, fullName, lb.Id, lb.Type, mb,
                                alternative.Earned.GetValueOrDefault(user.Id) ?? [],
                                alternative.Credited.GetValueOrDefault(lb.Id) ?? new HashSet<DateTime>(),
                                effectiveStart, effectiveEnd, now)
                            : HandleAlternativeEntitlements(
                                user.Id, fullName, lb.Id, lb.Type, mb, balanceAppointments, publicHolidays, effectiveStart, effectiveEnd, now));
                        break;
                }

                // The spent line is built after the entitlement lines, so its opening balance
                // already includes anything they credited to mb.
                typeSpecificLines.AddRange(HandleSpentLeaveAdjustment(
                    user.Id, fullName, lb.Id, lb.Type, mb, user.EmploymentStartDate,
                    userAppointments, user.IsSalary, user.FourWeekAverage, user.AvailableHours,
                    effectiveStart, effectiveEnd, now,
                    useAccrued: useAccrued?.Contains(lb.Id) ?? false, hold: hold,
                    year: lb.Type == LeaveBalanceType.AL4W
                        ? LeaveStatutoryRules.AnnualYearOf(
                            user.EmploymentStartDate, user.UnpaidLeave, LeaveStatutoryRules.HistoryFrom(lb.History))
                        : null));

                lines.AddRange(typeSpecificLines);
            }
        }

        return lines;
    }

    /// <summary>
    /// With no employment start there are no lines. Otherwise it may first add one catch-up line
    /// for owed anniversaries, then one line per six-monthly anniversary in the window that the
    /// ledger does not yet name. Each line adds to mb.Earned, so later lines see the raised
    /// balance.
    /// </summary>
    public static List<LeaveAdjustmentLine> HandleSickEntitlements(
        int userId,
        string fullName,
        int balanceId,
        LeaveBalanceType balanceType,
        DateTime? employmentStartDate,
        MutableLeaveBalance mb,
        DateTime start,
        DateTime end,
        Func<DateTime> now,
        IReadOnlyList<LeaveLedgerEntry>? history = null,
        DateTime? settledTo = null)
    {
        var lines = new List<LeaveAdjustmentLine>();

        if (employmentStartDate is not { } employmentStart)
            return lines;

        history ??= [];

        // The catch-up is credited before the in-window anniversaries, so their 20-day cap is
        // measured against the caught-up balance. A zero or negative catch-up adds nothing.
        if (LeaveStatutoryRules.SickOwed(employmentStart, history, start, settledTo) is var (catchUp, anniversaries) && catchUp > 0)
        {
            lines.Add(new LeaveAdjustmentLine
            {
                FullName = fullName,
                UserId = userId,
                LeaveBalanceId = balanceId,
                Type = balanceType,
                DateAdjusted = now(),
                UpdatedTo = end,
                LastUpdated = start,
                EarnedAdjustment = catchUp,
                EarnedOpeningBalance = Math.Round(mb.Earned, 3),
                EarnedClosingBalance = Math.Round(mb.Earned + catchUp, 3),
                AccruedOpeningBalance = Math.Round(mb.Accrual, 3),
                AccruedClosingBalance = Math.Round(mb.Accrual, 3),
                Description = LeaveStatutoryRules.SickCatchUpDescription(anniversaries.ToList()),
                Entitlement = true,
                ManualAdjustment = false
            });
            mb.Earned += catchUp;
        }

        // The first anniversary falls six months after the start, and each later one a year after
        // that.
        var entitlementDates = GetSickEntitlementAnniversaries(employmentStart, start, end);

        foreach (var date in entitlementDates)
        {
            // An anniversary the ledger already names has been credited.
            if (LeaveStatutoryRules.Names(history, date))
                continue;

            // The balance is capped at 20 days; an existing balance simply reduces what is added.
            var sickLeaveAmount = Math.Min(10, 20 - mb.Earned);
            sickLeaveAmount = Math.Round(sickLeaveAmount, 3);

            if (sickLeaveAmount <= 0d)
                continue;

            lines.Add(new LeaveAdjustmentLine
            {
                FullName = fullName,
                UserId = userId,
                LeaveBalanceId = balanceId,
                Type = balanceType,
                DateAdjusted = now(),
                UpdatedTo = end,
                LastUpdated = start,
                EarnedAdjustment = sickLeaveAmount,
                EarnedOpeningBalance = Math.Round(mb.Earned, 3),
                EarnedClosingBalance = Math.Round(mb.Earned + sickLeaveAmount, 3),
                AccruedOpeningBalance = Math.Round(mb.Accrual, 3),
                AccruedClosingBalance = Math.Round(mb.Accrual, 3),
                Description = string.Create(CultureInfo.InvariantCulture, $"Sick Leave Entitlement ({date:yyyy-MM-dd})"),
                Entitlement = true,
                ManualAdjustment = false
            });
            mb.Earned += sickLeaveAmount;
        }

        return lines;
    }

    /// <summary>
    /// Runs in two steps. First it accrues a fraction of a week for each week in the window, less
    /// weeks lost to long unpaid breaks. Then, at each qualifying anniversary, it moves up to 4
    /// weeks from accrued to earned. The units are weeks, as DefaultLeaveUnits gives for AL4W. Both
    /// steps change mb, and the rollovers see the accrual just added.
    /// </summary>
    public static List<LeaveAdjustmentLine> HandleAnnualEntitlements(
        int userId,
        string fullName,
        int balanceId,
        LeaveBalanceType balanceType,
        DateTime? employmentStartDate,
        MutableLeaveBalance mb,
        DateTime start,
        DateTime end,
        Func<DateTime> now,
        IReadOnlyList<LeaveLedgerEntry>? history = null,
        IReadOnlyList<LeaveSpan>? unpaidLeave = null)
    {
        var lines = new List<LeaveAdjustmentLine>();

        history ??= [];

        // The service start comes from the ledger when it names one, else the employment start,
        // else the window start.
        var firstPeriod = LeaveStatutoryRules.HistoryFrom(history) ?? employmentStartDate ?? start;

        var breaks = LeaveStatutoryRules.UnpaidBreaks(unpaidLeave ?? []);
        var weeks = GetAccrualWeeks(start, end);

        // Lost weeks are counted only when the employment start is known and the window has weeks.
        // The count is capped at the window's weeks, so weeks never goes negative.
        var weeksNotAccrued = employmentStartDate != null && weeks > 0
            ? Math.Min(weeks, LeaveStatutoryRules.NotAccruedWeeks(breaks, firstPeriod, start, end))
            : 0;

        weeks -= weeksNotAccrued;

        // Example: 6.5 accrual weeks give 0.5 weeks accrued, and 13 weeks give 1.
        var accruedWeeksAsHours = Math.Round(0.07692307692307693 * weeks, 3);

        // Annual Leave accrues a thirteenth of a week for each week: four weeks a year.
        if (accruedWeeksAsHours > 0)
        {
            lines.Add(new LeaveAdjustmentLine
            {
                FullName = fullName,
                UserId = userId,
                LeaveBalanceId = balanceId,
                Type = balanceType,
                DateAdjusted = now(),
                UpdatedTo = end,
                LastUpdated = start,
                AccruedOpeningBalance = Math.Round(mb.Accrual, 3),
                EarnedOpeningBalance = Math.Round(mb.Earned, 3),
                AccruedAdjustment = accruedWeeksAsHours,
                EarnedAdjustment = 0,
                EarnedClosingBalance = Math.Round(mb.Earned, 3),
                AccruedClosingBalance = Math.Round(mb.Accrual + accruedWeeksAsHours, 3),
                Description = weeksNotAccrued > 0.0005
                    ? string.Create(CultureInfo.InvariantCulture, $"Accrual for {weeks:0.###} weeks ({weeksNotAccrued:0.###} weeks of unpaid leave longer than a week not counted)")
                    : string.Create(CultureInfo.InvariantCulture, $"Accrual for {weeks:0.###} weeks"),
                Entitlement = true,
                ManualAdjustment = false
            });
            mb.Accrual += accruedWeeksAsHours;
        }

        if (employmentStartDate is { } employmentStart)
        {
            // MovedAnniversaries is used only when some break is LeftOut, and it pairs each
            // anniversary with a comparison date. Otherwise each plain anniversary is paired with
            // itself. The Description below uses that pairing to tell moved anniversaries from
            // plain ones.
            var checks = breaks.Any(b => b.LeftOut)
                ? LeaveStatutoryRules.MovedAnniversaries(breaks, employmentStart, firstPeriod, start, end)
                : GetAnnualEntitlementAnniversaries(employmentStart, start, end)
                    .Select(a => (Anniversary: a, Comparison: a))
                    .ToList();

            foreach (var (anniversary, comparison) in checks)
            {
                // GetAnnualEntitlementAnniversaries can return the start's own-year date, or one
                // before the start. Requiring 365 days skips those and the rest of the first year.
                // Example: start 2024-02-10 and a window from 2024-01-01 give 2024-02-10, which is
                // 0 days in and is skipped.
                if ((anniversary - employmentStart.Date).TotalDays < 365)
                    continue;

                if (LeaveStatutoryRules.Names(history, anniversary))
                    continue;
                // An anniversary before the window start is skipped when the ledger already shows
                // a rollover after it.
                if (anniversary < start && LeaveStatutoryRules.RolledOverAfter(history, anniversary))
                    continue;

                // Example: an accrual of 4.6 moves 4 and leaves 0.6; an accrual of 2.3 moves all
                // of it; zero or less moves nothing.
                var accrualRolledOver = Math.Min(mb.Accrual, 4);
                accrualRolledOver = Math.Round(accrualRolledOver, 3);

                if (accrualRolledOver <= 0)
                    continue;

                lines.Add(new LeaveAdjustmentLine
                {
                    FullName = fullName,
                    UserId = userId,
                    LeaveBalanceId = balanceId,
                    Type = balanceType,
                    DateAdjusted = now(),
                    UpdatedTo = end,
                    LastUpdated = start,
                    AccruedOpeningBalance = Math.Round(mb.Accrual, 3),
                    EarnedOpeningBalance = Math.Round(mb.Earned, 3),
                    EarnedAdjustment = accrualRolledOver,
                    AccruedAdjustment = -accrualRolledOver,
                    EarnedClosingBalance = Math.Round(mb.Earned + accrualRolledOver, 3),
                    AccruedClosingBalance = Math.Round(mb.Accrual - accrualRolledOver, 3),
                    Description = comparison == anniversary
                        ? string.Create(CultureInfo.InvariantCulture, $"Annual Leave Rollover ({anniversary:yyyy-MM-dd})")
                        : string.Create(CultureInfo.InvariantCulture, $"Annual Leave Rollover ({anniversary:yyyy-MM-dd}, moved to {comparison:yyyy-MM-dd} for unpaid leave)"),
                    Entitlement = true,
                    ManualAdjustment = false
                });
                mb.Accrual -= accrualRolledOver;
                mb.Earned += accrualRolledOver;
            }
        }
        

        return lines;
    }

    /// <summary>
    /// Credits one unit for each public holiday on which the user had at least one claimable,
    /// Locked appointment lying wholly within that calendar day. Several appointments on one
    /// holiday still count once. The holidays are not filtered by start and end here; the caller
    /// passes only appointments inside the window, so holidays outside it find no match. The result
    /// is a single line.
    /// </summary>
    public static List<LeaveAdjustmentLine> HandleAlternativeEntitlements(
        int userId,
        string fullName,
        int balanceId,
        LeaveBalanceType balanceType,
        MutableLeaveBalance mb,
        IReadOnlyList<LeaveCalcAppointment> userAppointments,
        IReadOnlyList<PublicHolidayDate> publicHolidays,
        DateTime start,
        DateTime end,
        Func<DateTime> now)
    {
        var lines = new List<LeaveAdjustmentLine>();
        double alternativeLeaveHours = 0;     

        // Iterate through all public holidays
        foreach (var ph in publicHolidays)
        {
            DateTime phStart = ph.Date.Date;
            // The day runs from midnight to 23:59:59, so an appointment crossing midnight matches
            // neither day.
            DateTime phEnd = phStart.AddDays(1).AddSeconds(-1);
        
            // This user worked through it: a claimable, locked appointment.
            var hasWorkedDay = userAppointments.Any(a =>
                a.Start >= phStart &&
                a.End <= phEnd &&
                a.TypeFlags.HasFlag(SubAppointmentType.Claimable) &&
                a.Status == AppointmentStatus.Locked);

            if (hasWorkedDay)
            {
                alternativeLeaveHours += 1;
            }
        }
    
        alternativeLeaveHours = Math.Round(alternativeLeaveHours, 3);

        if (alternativeLeaveHours > 0)
        {
            lines.Add(new LeaveAdjustmentLine
            {
                FullName = fullName,
                UserId = userId,
                LeaveBalanceId = balanceId,
                Type = balanceType,
                DateAdjusted = now(),
                UpdatedTo = end,
                LastUpdated = start,
                EarnedAdjustment = alternativeLeaveHours,
                EarnedOpeningBalance = Math.Round(mb.Earned, 3),
                EarnedClosingBalance = Math.Round(mb.Earned + alternativeLeaveHours, 3),
                AccruedOpeningBalance = Math.Round(mb.Accrual, 3),
                AccruedClosingBalance = Math.Round(mb.Accrual, 3),
                Description = "Alternate Leave Earned (Worked Public Holidays)",
                Entitlement = true,
                ManualAdjustment = false
            });
            mb.Earned += alternativeLeaveHours;
        }
    
        return lines;
    }

    // One day for each earned holiday before the end that has not been credited yet.
    public static List<LeaveAdjustmentLine> HandleAlternativeDays(
        int userId,
        string fullName,
        int balanceId,
        LeaveBalanceType balanceType,
        MutableLeaveBalance mb,
        IReadOnlyList<EarnedHoliday> earned,
        IReadOnlySet<DateTime> credited,
        DateTime start,
        DateTime end,
        Func<DateTime> now)
    {
        var lines = new List<LeaveAdjustmentLine>();

        // There is no lower bound: an uncredited holiday from before the window start is still
        // credited. Credited dates are compared by calendar date, and lines follow holiday order,
        // each adding one to mb.Earned.
        foreach (var holiday in earned.Where(h => h.Holiday < end && !credited.Contains(h.Holiday.Date))
                     .OrderBy(h => h.Holiday))
        {
            lines.Add(new LeaveAdjustmentLine
            {
                FullName = fullName,
                UserId = userId,
                LeaveBalanceId = balanceId,
                Type = balanceType,
                DateAdjusted = now(),
                UpdatedTo = end,
                LastUpdated = start,
                EarnedAdjustment = 1,
                EarnedOpeningBalance = Math.Round(mb.Earned, 3),
                EarnedClosingBalance = Math.Round(mb.Earned + 1, 3),
                AccruedOpeningBalance = Math.Round(mb.Accrual, 3),
                AccruedClosingBalance = Math.Round(mb.Accrual, 3),
                Description = AlternativeDays.Description(holiday),
                Entitlement = true,
                ManualAdjustment = false
            });
            mb.Earned += 1;
        }

        return lines;
    }

    /// <summary>
    /// Produces at most one line deducting the leave spent in the window. Earned is drawn on first.
    /// For AL4W, accrued covers the rest: all of it when useAccrued is set, only the part above
    /// KeepBackWeeks otherwise, and none while a held anniversary falls in the period. Any
    /// shortfall still comes off earned, which can go negative, and sets NotEnoughLeave. Unlike the
    /// entitlement handlers, this method leaves mb unchanged.
    /// </summary>
    public static List<LeaveAdjustmentLine> HandleSpentLeaveAdjustment(
        int userId,
        string fullName,
        int balanceId,
        LeaveBalanceType balanceType,
        MutableLeaveBalance mb,
        DateTime? employmentStartDate,
        IReadOnlyList<LeaveCalcAppointment> userAppointments,
        bool isSalary,
        float fourWeekAvg,
        float availableHours,
        DateTime start,
        DateTime end,
        Func<DateTime> now,
        bool useAccrued = false,
        AnnualLeaveHold? hold = null,
        AnnualYear? year = null)
    {
        var lines = new List<LeaveAdjustmentLine>();

        // With no hold given, AnnualLeaveHold.Default supplies the anniversary hold and the
        // keep-back.
        hold ??= AnnualLeaveHold.Default;

        var totalHoursSpent = CalculateSpentLeave(
            userId, balanceType, start, end, userAppointments, isSalary, fourWeekAvg, availableHours);

        totalHoursSpent = Math.Round(totalHoursSpent, 3);

        // Nothing spent, or a negative total, produces no line.
        if (totalHoursSpent <= 0)
        {
            return lines;
        }

        // Opening balances are rounded to three places, and all the arithmetic below works from
        // these rounded figures.
        var earned = Math.Round(mb.Earned, 3);
        var accrued = Math.Round(mb.Accrual, 3);

        // Earned first. Annual Leave draws on all of accrued when allowed to, otherwise only on what is above the keep-back.
        var deductedEarned = Math.Min(earned, totalHoursSpent);
        var deductedAccrued = 0d;
        if (balanceType == LeaveBalanceType.AL4W && useAccrued)
        {
            deductedAccrued = Math.Min(Math.Max(0, accrued), totalHoursSpent - deductedEarned);
        }
        else if (balanceType == LeaveBalanceType.AL4W)
        {
            // While a held anniversary falls in the period, accrued leave is not drawn on.
            var awaitingRollover = hold.AnniversaryHold
                && IsRolloverPeriod(employmentStartDate, start, end, balanceType, year);

            if (!awaitingRollover)
            {
                deductedAccrued = Math.Min(Math.Max(0, accrued - hold.KeepBackWeeks), totalHoursSpent - deductedEarned);
            }
        }

        // Example: AL4W with 3 spent, earned 1, accrued 5, a keep-back of 2 and no hold. Earned
        // gives 1 and accrued gives min(3, 2) = 2, so earned closes at 0 and accrued at 3. For
        // SICK with 2 spent and earned 0.5, earned closes at -1.5 with NotEnoughLeave set.
        var earnedAdjustment = totalHoursSpent - deductedAccrued;
        var accruedAdjustment = deductedAccrued;
        var notEnoughLeave = totalHoursSpent - (deductedEarned + deductedAccrued);
        var earnedClosing = earned - earnedAdjustment;
        var accruedClosing = accrued - accruedAdjustment;

        lines.Add(new LeaveAdjustmentLine
        {
            FullName = fullName,
            UserId = userId,
            LeaveBalanceId = balanceId,
            Type = balanceType,
            DateAdjusted = now(),
            UpdatedTo = end,
            LastUpdated = start,
            EarnedOpeningBalance = earned,
            AccruedOpeningBalance = accrued,
            EarnedAdjustment = -earnedAdjustment,
            AccruedAdjustment = -accruedAdjustment,
            EarnedClosingBalance = earnedClosing,
            AccruedClosingBalance = accruedClosing,
            Description = $"Spent {balanceType} Leave",
            NotEnoughLeave = notEnoughLeave > 0,
            UseAccrued = useAccrued && balanceType == LeaveBalanceType.AL4W,
            Entitlement = false,
            ManualAdjustment = false
        });

        return lines;
    }

    /// <summary>
    /// Totals leave taken by this user inside the window, in the balance's own unit, rounded to two
    /// places. Sick leave is counted as fractions of a day and alternative leave as whole days.
    /// Annual Leave goes through AnnualLeaveWeek.Spent. Any other type gives 0.
    /// </summary>
    public static double CalculateSpentLeave(
        int userId,
        LeaveBalanceType balanceType,
        DateTime start,
        DateTime end,
        IReadOnlyList<LeaveCalcAppointment> appointments,
        bool isSalary,
        float fourWeekAverage,
        float availableHours)
    {
        var userAppointments = appointments
            .Where(a => a.StaffId == userId && a.Start >= start && a.End <= end)
            .ToList();

        double totalHoursSpent = 0;
        if (balanceType == LeaveBalanceType.SICK)
        {
            // Days are built from the dates of start and end, so each day runs from midnight.
            var days = GetDaysFromDateRange(start.Date, end.Date);
            foreach (var (dayStart, dayEnd) in days)
            {
                var appointmentsOnDate = userAppointments
                    .Where(p => p.TypeFlags.HasFlag(SubAppointmentType.Payable)
                             && p.Start >= dayStart && p.End <= dayEnd
                             && p.RecurrenceType != RecurrenceType.Pattern)
                    .ToList();

                var sickAppointmentsOnDate = userAppointments
                    .Where(p => p.TypeFlags.HasFlag(SubAppointmentType.SickLeave)
                             && p.Start >= dayStart && p.End <= dayEnd
                             && !p.TypeFlags.HasFlag(SubAppointmentType.UnpaidLeave))
                    .ToList();

                // Salaried staff count 8 hours a day. Others count the day's payable, non-pattern
                // appointments. Example: 4 sick hours against 8 rostered hours adds 0.5. A day
                // with no payable hours adds nothing, however much sick leave it has.
                var possibleHoursWorked =
                    isSalary ? 8 : appointmentsOnDate.Sum(p => p.Duration.TotalHours);

                var hoursSick = sickAppointmentsOnDate.Sum(p => p.Duration.TotalHours);
                
                if (hoursSick > 0 && possibleHoursWorked > 0)
                {
                    totalHoursSpent += hoursSick / possibleHoursWorked;
                }
            }
        }
        else if (balanceType == LeaveBalanceType.AL4W)
        {
            // The user's appointments here are not clipped to the window, so a week that straddles
            // the window edge still sees all of its paid hours. Only the annual-leave appointments
            // passed as spent are limited to the window.
            var mine = appointments.Where(a => a.StaffId == userId).ToList();

            var paid = mine.Where(p =>
                p.TypeFlags.HasFlag(SubAppointmentType.Payable) &&
                !p.TypeFlags.HasFlag(SubAppointmentType.UnpaidLeave)).ToList();

            totalHoursSpent = AnnualLeaveWeek.Spent(
                userAppointments
                    .Where(p => p.TypeFlags.HasFlag(SubAppointmentType.AnnualLeave))
                    .Select(p => (p.Start, p.Duration.TotalHours)),
                monday => paid.Where(p => p.Start >= monday && p.Start < monday.AddDays(7)).Sum(p => p.Duration.TotalHours),
                monday => mine.Any(p => p.TypeFlags.HasFlag(SubAppointmentType.AnnualLeave) && p.Start >= monday && p.Start < monday.AddDays(7)),
                isSalary);
        }
        else if (balanceType == LeaveBalanceType.ALTHOL)
        {
            // Unlike the sick branch, this passes start with its time of day, so the first day
            // begins at that time. Each day with any alternative leave counts as one, whatever its
            // length.
            var days = GetDaysFromDateRange(start, end);
            foreach (var (dayStart, dayEnd) in days)
            {
                var alternativeLeaveOnDate = userAppointments
                    .Where(p =>
                        p.TypeFlags.HasFlag(SubAppointmentType.AlternativeLeave) &&
                        p.Start >= dayStart &&
                        p.End <= dayEnd)
                    .Sum(p => p.Duration.TotalHours);

                if (alternativeLeaveOnDate > 0)
                {
                    totalHoursSpent += 1;
                }
            }
        }

        return Math.Round(totalHoursSpent, 2);
    }

    /// <summary>
    /// Example: for a Sunday, (0 - 1 + 7) % 7 = 6, so the date moves back six days. A Monday stays
    /// put. The time of day is dropped.
    /// </summary>
    public static DateTime PreviousOrSameMonday(DateTime date)
    {
        int daysFromMonday = ((int)date.Date.DayOfWeek - (int)DayOfWeek.Monday + 7) % 7;
        return date.Date.AddDays(-daysFromMonday);
    }

    /// <summary>
    /// Example: for a Sunday, (1 - 0 + 7) % 7 = 1, so the date moves forward one day; a Tuesday
    /// moves forward six. A Monday stays put.
    /// </summary>
    public static DateTime NextOrSameMonday(DateTime date)
    {
        int daysToMonday = ((int)DayOfWeek.Monday - (int)date.Date.DayOfWeek + 7) % 7;
        return date.Date.AddDays(daysToMonday);
    }

    /// <summary>
    /// Adding a second first lets an end of Sunday 23:59:59 count as completing its week. Example:
    /// Thursday 2024-06-27 23:59:59 becomes Sunday 2024-06-23 23:59:59.
    /// </summary>
    public static DateTime EndOfLastCompleteWeek(DateTime end) =>
        PreviousOrSameMonday(end.AddSeconds(1)).AddSeconds(-1);

    /// <summary>
    /// Counts weeks from start to the last complete week. The days up to the first Monday count as
    /// a fraction of a week, and whole weeks follow. Example: Wednesday 2024-06-05 to Thursday
    /// 2024-06-27 23:59:59 gives 5/7 plus (June 24 - June 10) / 7 = 2, about 2.714. If no week is
    /// complete after the start's date, the result is 0.
    /// </summary>
    public static double GetAccrualWeeks(DateTime start, DateTime end)
    {
        var completeWeekEnd = PreviousOrSameMonday(end.AddSeconds(1));
        if (completeWeekEnd <= start.Date)
            return 0;

        var firstFullMonday = NextOrSameMonday(start);

        var partialWeeks = (firstFullMonday - start.Date).TotalDays / 7d;

        var completeWeeks = Math.Max(0d, (completeWeekEnd - firstFullMonday).TotalDays / 7d);

        return partialWeeks + completeWeeks;
    }

    /// <summary>
    /// DateTime.AddMonths already clamps the day, so the clamp below gives the same day, but the
    /// time of day is dropped. Example: August 31 plus six months lands on the last day of
    /// February.
    /// </summary>
    public static DateTime SafeAddMonths(DateTime date, int months)
    {
        var targetMonth = date.AddMonths(months);

        // clamp the day to the last day of the target month
        var day = Math.Min(
            DateTime.DaysInMonth(targetMonth.Year, targetMonth.Month),
            date.Day);

        return new DateTime(targetMonth.Year, targetMonth.Month, day);
    }

    /// <summary>
    /// Keeps the start's month and day in the target year. A February 29 start becomes February 28
    /// in a non-leap year.
    /// </summary>
    public static DateTime GetAdjustedAnniversaryDate(DateTime startDate, int targetYear)
    {
        var day = Math.Min(
            DateTime.DaysInMonth(targetYear, startDate.Month),
            startDate.Day);

        return new DateTime(targetYear, startDate.Month, day);
    }

    /// <summary>
    /// Walks from six months after the start, a year at a time, keeping dates within the range
    /// inclusive. A date clamped by SafeAddMonths stays clamped: an August 31 start gives February
    /// 28 every year, even in leap years.
    /// </summary>
    public static List<DateTime> GetSickEntitlementAnniversaries(
        DateTime startDate,
        DateTime rangeStart,
        DateTime rangeEnd)
    {
        var dates = new List<DateTime>();

        for (var anniversary = SafeAddMonths(startDate, 6);
             anniversary <= rangeEnd;
             anniversary = anniversary.AddYears(1))
        {
            if (anniversary >= rangeStart)
                dates.Add(anniversary);
        }

        return dates;
    }

    /// <summary>
    /// Starts from the anniversary in rangeStart's year, or the next year's if that is earlier than
    /// rangeStart, and lists yearly dates up to rangeEnd. The list can include the start's own-year
    /// date or one before employment began, so callers filter by days of service.
    /// </summary>
    public static List<DateTime> GetAnnualEntitlementAnniversaries(
        DateTime startDate,
        DateTime rangeStart,
        DateTime rangeEnd)
    {
        var dates = new List<DateTime>();
    
        // find first anniversary >= rangeStart
        var first = GetAdjustedAnniversaryDate(startDate, rangeStart.Year);
    
        if (first < rangeStart)
            first = GetAdjustedAnniversaryDate(startDate, rangeStart.Year + 1);
    
        for (var d = first; d <= rangeEnd; d = d.AddYears(1))
            dates.Add(d);
    
        return dates;
    }

    /// <summary>
    /// Reports whether an anniversary that triggers a rollover falls in the period. It is always
    /// false without a start date, or when the period ends less than 365 days after the start.
    /// Types other than AL4W and SICK never qualify.
    /// </summary>
    public static bool IsRolloverPeriod(
        DateTime? employmentStartDate,
        DateTime start,
        DateTime end,
        LeaveBalanceType leaveType,
        AnnualYear? year = null)
    {
        if (employmentStartDate == null)
            return false;
    
        var startDate = employmentStartDate.Value.Date;
    
        if ((end - startDate).TotalDays < 365)
            return false;

        switch (leaveType)
        {
            // The year actually used when one is given: with unpaid leave it is not a clean anniversary.
            case LeaveBalanceType.AL4W when year is not null:
                // With unpaid leave the entitlement year may not line up with the calendar
                // anniversary, so the year object decides which dates fall due.
                return year.DueIn(start, end).Any();
            
            case LeaveBalanceType.AL4W:
                var annualEntitlementDates = GetAnnualEntitlementAnniversaries(startDate, start, end);
                // The 365-day test drops the start's own-year date, as HandleAnnualEntitlements
                // does.
                return annualEntitlementDates.Any(a => (a - startDate).TotalDays >= 365);

            case LeaveBalanceType.SICK:
                var sickEntitlementDates = GetSickEntitlementAnniversaries(startDate, start, end);
                // For sick leave, any six-monthly anniversary in the period counts, including the
                // very first one at six months.
                return sickEntitlementDates.Any();

            default:
                return false;
        }
    }

    /// <summary>
    /// Each day after the first starts at the same time of day as start, and every day ends at
    /// 23:59:59. The count comes from whole days of difference. Example: 2024-06-01 00:00 to
    /// 2024-06-03 23:59:59 gives three days. A start of 10:00 with an end at 09:00 the next day
    /// gives only one. An end before the start gives an empty list.
    /// </summary>
    public static List<(DateTime Start, DateTime End)> GetDaysFromDateRange(DateTime start, DateTime end)
    {
        if (end < start)
        {
            return [];
        }

        var days = new List<(DateTime Start, DateTime End)>();
        var dayCount = (end - start).Days;

        for (int i = 0; i <= dayCount; i++)
        {
            DateTime day = start.AddDays(i);
            DateTime dayStart = day;
            DateTime dayEnd = day.Date.AddHours(23).AddMinutes(59).AddSeconds(59);

            days.Add((dayStart, dayEnd));
        }

        return days;
    }

    /// <summary>
    /// Splits the range into seven-day chunks counted from startDate, not from Mondays. The first
    /// chunk keeps startDate's time of day, later chunks start at midnight, and the last is cut at
    /// the end of endDate's day. Example: Wednesday June 5 10:00 to June 20 gives June 5–11, June
    /// 12–18 and June 19–20.
    /// </summary>
    public static List<(DateTime Start, DateTime End)> GetWeekRanges(DateTime startDate, DateTime endDate)
    {
        var weeks = new List<(DateTime Start, DateTime End)>();

        // endDate is stretched to 23:59:59 on its own day, so a range whose end falls on a day
        // includes all of that day.
        endDate = endDate.Date.AddDays(1).AddSeconds(-1);

        var currentStart = startDate;

        while (currentStart <= endDate)
        {
            var currentEnd = currentStart.AddDays(6).Date.AddDays(1).AddSeconds(-1);
            if (currentEnd > endDate)
                currentEnd = endDate.Date.AddDays(1).AddSeconds(-1);

            weeks.Add((currentStart, currentEnd));

            // The next chunk starts the second after the previous one ends, which is midnight of
            // the following day.
            currentStart = currentEnd.AddSeconds(1);
            if (currentStart > endDate) break;
        }

        return weeks;
    }

    /// <summary>
    /// Truncates to whole weeks. Any end whose seconds read 59 is pushed forward one second, so an
    /// inclusive end such as 23:59:59 counts its last day. Example: June 1 00:00 to June 14
    /// 23:59:59 is 14 days, which gives 2.
    /// </summary>
    public static int GetNumberOfWeeks(DateTime start, DateTime end)
    {
        if (end.Second == 59)
            end = end.AddSeconds(1);

        double totalDays = (end - start).TotalDays;

        return (int)(totalDays / 7);
    }

    /// <summary>
    /// Builds each year's holidays from startDate's year to endDate's year. It keeps those whose
    /// Date lies within the bounds inclusive, drops regional days and sorts by Date. The Monday
    /// date is carried along but plays no part in the filter.
    /// </summary>
    public static List<PublicHolidayDate> PublicHolidayDates(
        IReadOnlyList<PublicHolidayDefinition> definitions, DateTime startDate, DateTime endDate)
    {
        var holidayDates = new List<PublicHolidayDate>();

        for (int year = startDate.Year; year <= endDate.Year; year++)
        {
            var yearHolidays = HolidaysForYear(definitions, year);
            holidayDates.AddRange(yearHolidays.Where(h => h.Date >= startDate && h.Date <= endDate));
        }

        // Regional anniversary days (13-24) are left out.
        holidayDates = holidayDates.Where(h => !IsRegionalAnniversary(h.HolidayType)).ToList();
        return holidayDates.OrderBy(d => d.Date).ToList();
    }

    public static bool IsRegionalAnniversary(int holidayType) =>
        holidayType >= HolidayFirstRegional && holidayType <= HolidayLastRegional;

    /// <summary>
    /// Fixed-date and Matariki definitions use their stored date. A recurring one takes the stored
    /// month and day in the requested year, and a one-off counts only in its own year. Other types
    /// are computed for the year, and a type with no calculable date is skipped. MondayDate equals
    /// Date unless the definition is Mondayised.
    /// </summary>
    private static List<PublicHolidayDate> HolidaysForYear(
        IReadOnlyList<PublicHolidayDefinition> definitions, int year)
    {
        var holidays = new List<PublicHolidayDate>();

        foreach (var definition in definitions)
        {
            if (definition.Type is HolidayFixedDate or HolidayMatariki)
            {
                // A one-off date belongs only to its own year.
                if (!definition.IsRecurring && definition.Date.Year != year)
                    continue;

                var date = definition.IsRecurring
                    ? new DateTime(year, definition.Date.Month, definition.Date.Day)
                    : definition.Date;

                holidays.Add(new PublicHolidayDate
                {
                    Name = definition.Name,
                    Date = date,
                    MondayDate = definition.IsMondayized ? NzHolidayDates.Mondayise(date) : date,
                    HolidayType = definition.Type
                });
            }
            else if (CalculatePublicHolidayDate(definition.Type, year) is { } calculated)
            {
                holidays.Add(new PublicHolidayDate
                {
                    Name = definition.Name,
                    Date = calculated,
                    MondayDate = definition.IsMondayized ? NzHolidayDates.Mondayise(calculated) : calculated,
                    HolidayType = definition.Type
                });
            }
        }

        return holidays;
    }

    /// <summary>
    /// The stored integer type is cast straight to the enum that NzHolidayDates.CalendarDay
    /// expects.
    /// </summary>
    private static DateTime? CalculatePublicHolidayDate(int type, int year)
        => Time.NzHolidayDates.CalendarDay((Raldalio.Core.Enums.PublicHolidayType)type, year);

    // The one subtype and the unpaid code that pays each hours-based balance out as leave.
    public static (SubAppointmentType Flag, int UnpaidType)? FixTargetFor(LeaveBalanceType type) =>
        type switch
        {
            LeaveBalanceType.AL4W => (SubAppointmentType.AnnualLeave, UnpaidLeaveTypeId),
            LeaveBalanceType.SICK => (SubAppointmentType.SickLeave, UnpaidSickLeaveTypeId),
            LeaveBalanceType.ALTHOL => (SubAppointmentType.AlternativeLeave, UnpaidLeaveTypeId),
            _ => null
        };

    // The given number of whole weeks ending at the Monday on or before today.
    public static (DateTime From, DateTime To) AverageHoursWindow(DateTime today, int weeks)
    {
        // Example: Wednesday 2024-06-05 with 4 weeks finds Monday June 3 and returns May 6 to June
        // 3. The current, unfinished week is left out.
        today = today.Date;
        var daysFromMonday = ((int)today.DayOfWeek - (int)DayOfWeek.Monday + 7) % 7;
        var monday = today.AddDays(-daysFromMonday);
        return (monday.AddDays(-7 * weeks), monday);
    }

    // Salaried staff with human resources use their available hours (40 when unset); others average their payable hours.
    public static double AverageHours(
        bool hasHumanResources, bool isSalary, float availableHours,
        IEnumerable<double> payableHours, int weeks)
    {
        // Example: 520 payable hours over 13 weeks average 40. Zero or negative weeks give 0
        // instead of a division. Salaried staff with human resources skip the sum entirely.
        var average = hasHumanResources && isSalary
            ? availableHours == 0f ? 40d : availableHours
            : weeks > 0 ? payableHours.Sum() / weeks : 0d;
        return Math.Round(average, 2);
    }

    // The balance, turned into hours at the weekly average, covers the appointments in order; the rest becomes unpaid.
    public static void FixAnnualLeaveProportional(
        IReadOnlyList<FixAppointment> leaveAppointments,
        double balanceAccrual,
        double balanceEarned,
        double averageHoursPerWeek,
        int unpaidTypeId,
        List<int> updatedAppointmentIds,
        List<FixSplit> splits,
        bool useAccrued = false,
        double keepBackWeeks = 2d)
    {
        // Accrual counts only above the keep-back, unless accrued leave may be used in full.
        var heldBack = Math.Max(0, Math.Round(balanceAccrual - (useAccrued ? 0 : keepBackWeeks), 3));
        // Example, following on: appointments of 40, 30 and 20 hours. The first two are covered,
        // leaving 10 hours. The third is paid for 600 minutes and split, and its other 600 minutes
        // become unpaid.
        double remainingLeaveHours = (balanceEarned + heldBack) * averageHoursPerWeek;

        foreach (var leaveAppointment in leaveAppointments)
        {
            var appointmentHours = (leaveAppointment.End - leaveAppointment.Start).TotalHours;

            if (remainingLeaveHours >= appointmentHours)
            {
                // The balance covers the entire appointment.
                remainingLeaveHours -= appointmentHours;
            }
            else if (remainingLeaveHours >= 0.25)
            {
                // The appointment is partially covered: split it at the 15 minute
                // boundary, deduct the paid portion against leave, and give the
                // remainder the unpaid leave type for payroll.
                var minutesOfPaidLeave = Math.Floor(remainingLeaveHours / 0.25) * 0.25 * 60.0;
                var minutesUnPaidLeave =
                    (leaveAppointment.End - leaveAppointment.Start).TotalMinutes - minutesOfPaidLeave;

                // If the appointment is shorter than the balance rounds to, the unpaid side is
                // under 15 minutes and the whole appointment goes unpaid.
                if (minutesOfPaidLeave >= 15 && minutesUnPaidLeave >= 15)
                {
                    var splitPoint = leaveAppointment.Start.AddMinutes(minutesOfPaidLeave);

                    // The unpaid remainder becomes a split with the unpaid leave
                    // AppointmentType; the original ends at the split point.
                    splits.Add(SplitForPayroll(leaveAppointment, splitPoint, leaveAppointment.End, unpaidTypeId));

                    leaveAppointment.End = splitPoint;
                    updatedAppointmentIds.Add(leaveAppointment.Id);
                }
                else
                {
                    // One side of the split would be shorter than 15 minutes.
                    // Treat the whole appointment as unpaid leave rather than
                    // creating an unusable sliver.
                    leaveAppointment.AppointmentTypeId = unpaidTypeId;
                    updatedAppointmentIds.Add(leaveAppointment.Id);
                }

                // Once the partial appointment is handled, nothing remains, so every later
                // appointment falls into the unpaid branch.
                remainingLeaveHours = 0;
            }
            else
            {
                // No usable leave entitlement left: the appointment is unpaid.
                leaveAppointment.AppointmentTypeId = unpaidTypeId;
                updatedAppointmentIds.Add(leaveAppointment.Id);
            }
        }
    }

    // A dayless balance spends a whole day at a time, so the appointments that take it become unpaid in 15 minute steps.
    public static double FixProportionalDay(
        IReadOnlyList<FixAppointment> leaveAppointments,
        double remainingLeaveDays,
        int unpaidTypeId,
        List<int> updatedAppointmentIds,
        List<FixSplit> splits)
    {
        var totalMinutes = leaveAppointments.Sum(a => (a.End - a.Start).TotalMinutes);

        if (remainingLeaveDays >= 1)
        {
            // The whole day is covered by leave: nothing needs unpaid.
            return remainingLeaveDays - 1;
        }

        if (remainingLeaveDays > 0)
        {
            // Only part of a day is left: deduct the paid minutes (floored to a
            // 15 minute boundary) and mark the rest unpaid.
            var remainingMinutes = Math.Floor(totalMinutes * remainingLeaveDays / 15) * 15;

            foreach (var leaveAppointment in leaveAppointments)
            {
                var appointmentMinutes = (leaveAppointment.End - leaveAppointment.Start).TotalMinutes;

                if (remainingMinutes >= appointmentMinutes)
                {
                    remainingMinutes -= appointmentMinutes;
                }
                else if (remainingMinutes >= 15)
                {
                    // Partially covered: split at the 15 minute boundary.
                    var minutesOfPaidLeave = Math.Floor(remainingMinutes / 15) * 15;
                    // With remainingMinutes at least 15 and less than this appointment's length,
                    // the split leaves both parts with positive length, so SplitForPayroll does
                    // not throw.
                    var splitPoint = leaveAppointment.Start.AddMinutes(minutesOfPaidLeave);

                    // The split keeps the source's original occurrence times.
                    splits.Add(SplitForPayroll(leaveAppointment, splitPoint, leaveAppointment.End, unpaidTypeId));
                    leaveAppointment.End = splitPoint;
                    updatedAppointmentIds.Add(leaveAppointment.Id);

                    // Later appointments then fall to the unpaid branch.
                    remainingMinutes = 0;
                }
                else
                {
                    leaveAppointment.AppointmentTypeId = unpaidTypeId;
                    updatedAppointmentIds.Add(leaveAppointment.Id);
                }
            }

            return 0;
        }

        // Nothing left: the whole appointment is unpaid.
        foreach (var leaveAppointment in leaveAppointments)
        {
            leaveAppointment.AppointmentTypeId = unpaidTypeId;
            updatedAppointmentIds.Add(leaveAppointment.Id);
        }

        return remainingLeaveDays;
    }

    // The split records the source's id and its original start and end.
    public static FixSplit SplitForPayroll(FixAppointment source, DateTime newStart, DateTime newEnd, int newAppointmentTypeId)
    {
        if (newEnd <= newStart)
        {
            throw new ArgumentException(
                $"Invalid split interval: Start={newStart:o}, End={newEnd:o} (source Id={source.Id})",
                nameof(newEnd));
        }

        return new FixSplit
        {
            SourceId = source.Id,
            Start = newStart,
            End = newEnd,
            AppointmentTypeId = newAppointmentTypeId,
            OriginalOccurenceStart = source.Start,
            OriginalOccurenceEnd = source.End
        };
    }

    // `Balance.LastUpdated` is stored as a whole date, so a period ending on a
    // date means updated through that whole day.
    public static DateTime ProcessedUpdatedTo(DateTime updatedTo) =>
        updatedTo.Date.AddDays(1);

    /// <summary>
    /// Returns the accrued and earned values from before the change. The signed adjustments are
    /// then added, so a spent line's negative values lower the balance. Example: accrual 3 and
    /// earned 1 with adjustments of -2 and -1 end at 1 and 0, returning (3, 1). Non-manual lines
    /// always move LastUpdated to updatedTo.
    /// </summary>
    public static (double accruedOpening, double earnedOpening) ApplyProcessedAdjustment(
        ProcessBalanceState balance,
        double accruedAdjustment,
        double earnedAdjustment,
        DateTime updatedTo,
        bool manualAdjustment,
        bool updateLastUpdated)
    {
        var accruedOpening = balance.Accrual;
        var earnedOpening = balance.Earned;

        // Manual adjustments only touch the timestamp when the caller asks
        // for it.
        if (!manualAdjustment || updateLastUpdated)
        {
            balance.LastUpdated = updatedTo;
        }

        balance.Earned += earnedAdjustment;
        balance.Accrual += accruedAdjustment;

        return (accruedOpening, earnedOpening);
    }
}
