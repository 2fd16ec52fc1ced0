/*
 * Turns a pay period's staff, shifts, pay codes and expenses into payroll export lines.
 * WithParentalLeave walks each staff member still employed at the period start, one day at a time.
 * For each day it turns paid shifts into shift lines and adds one travel line. After the days it
 * adds a cell-phone line and a mileage line, both dated at the period end. Every expense then
 * becomes a reimbursement line. Public-holiday bank hours are tracked per person and capped per
 * holiday, starting from hours banked in earlier runs. BankOnLastLine then merges bank hours onto
 * one line, and Fold is the same output without parental-leave lines.
 */
namespace Raldalio.Core.Payroll;

public static class PaySauceReport
{
    public const string ZeroRated = "Zero-rated timesheet";
    public const string Cell = "CELL";
    public const string MileageAllowance = "Mileage";
    public const string Reimbursement = "Reimbursement";
    public const string ParentalLeave = "PL";
    public const double PublicHolidaySleepoverRate = 23.95;
    public const double BankHoursCapPerDay = 8;
    public const float PhoneTwoUnitsOverHours = 40f;

    /// <summary>
    /// Staff with a termination on the start day itself stay in. Only a set, non-MinValue date
    /// strictly before the start drops them.
    /// </summary>
    public static bool InPopulation(PayStaff s, DateTime start) => !Terminated(s, start);

    private static bool Terminated(PayStaff s, DateTime start) =>
        s.TerminationDate is { } d && d != DateTime.MinValue && d < start;

    /// <summary>
    /// A non-empty AlsoKnownAs replaces the whole name; otherwise first and last name are joined by
    /// one space.
    /// </summary>
    public static string DisplayName(PayStaff s) =>
        string.IsNullOrEmpty(s.AlsoKnownAs) ? s.FirstName + " " + s.LastName : s.AlsoKnownAs;

    /// <summary>
    /// The shift must overlap the period, ending on or after start and starting before end. It must
    /// also have status 2 and recurrence 0 or 3. Flag 128 marks it as one that produces a pay line
    /// in the legacy path below, while flag 32 with positive raw mileage is enough to carry
    /// kilometres only.
    /// </summary>
    public static bool Loaded(int status, int recurrence, long flags,
        float rawMileage, DateTime shiftStart, DateTime shiftEnd, DateTime start, DateTime end) =>
        shiftEnd >= start && shiftStart < end
        && status == 2
        && recurrence is 0 or 3
        && (LegacyShiftFlags.Has(flags, 128L) || (LegacyShiftFlags.Has(flags, 32L) && rawMileage > 0));

    /// <summary>
    /// Parental-leave lines are removed only when Factor equals ParentalLeave exactly.
    /// </summary>
    public static IReadOnlyList<PayLine> Fold(
        DateTime start, DateTime end,
        IReadOnlyList<PayStaff> staff,
        IReadOnlyList<PayShift> shifts,
        IReadOnlySet<DateTime> holidays,
        IReadOnlyList<PayCode> codes,
        IReadOnlyList<PayExpense> expenses,
        IReadOnlyDictionary<(int UserId, DateTime Holiday), double>? bankedBefore = null,
        IReadOnlyDictionary<DateTime, DateTime>? mondayised = null) =>
        WithParentalLeave(start, end, staff, shifts, holidays, codes,
            expenses, bankedBefore, mondayised)
            .Where(l => l.Factor != ParentalLeave)
            .ToList();

    public static IReadOnlyList<PayLine> WithParentalLeave(
        DateTime start, DateTime end,
        IReadOnlyList<PayStaff> staff,
        IReadOnlyList<PayShift> shifts,
        IReadOnlySet<DateTime> holidays,
        IReadOnlyList<PayCode> codes,
        IReadOnlyList<PayExpense> expenses,
        IReadOnlyDictionary<(int UserId, DateTime Holiday), double>? bankedBefore = null,
        IReadOnlyDictionary<DateTime, DateTime>? mondayised = null)
    {
        var lines = new List<PayLine>();

        // Shifts are grouped once by StaffId, so each staff member looks up only their own list;
        // staff with no shifts get an empty list.
        var byUser = shifts.GroupBy(s => s.StaffId).ToDictionary(g => g.Key, g => g.ToList());
        // The first code carrying each flag is used. If no code has the flag, that cell, mileage
        // or travel line is never produced.
        var cellCode = codes.FirstOrDefault(c => c.CellPhoneAllowance);
        var mileageCode = codes.FirstOrDefault(c => c.Mileage);
        var travelCode = codes.FirstOrDefault(c => c.Travel);

        foreach (var user in staff)
        {
            if (!InPopulation(user, start)) continue;

            var totalHours = 0f;
            var totalMileage = 0f;
            var name = DisplayName(user);

            var userShifts = byUser.TryGetValue(user.Id, out var s) ? s : [];
            // Banked returns hours already banked this run for a holiday, else the earlier-run
            // figure from bankedBefore, else 0. Because bankedOn stores that total plus the new
            // hours, bankedBefore is counted once.
            var bankedOn = new Dictionary<DateTime, double>();
            double Banked(DateTime holiday) => bankedOn.TryGetValue(holiday, out var v) ? v
                : bankedBefore?.GetValueOrDefault((user.Id, holiday)) ?? 0;

            // The end day is inclusive.
            for (var day = start; day <= end; day = day.AddDays(1))
            {
                // Travel minutes reset each day, so each day gets at most one travel line.
                var travelled = 0;

                void AddShift(PayShift shift, PayCode code, bool fromServiceType, double duration,
                    bool bank, bool holidaySleepover, float km)
                {
                    var line = new PayLine
                    {
                        Date        = day,
                        Irdno       = user.Code,
                        Name        = name,
                        PayrollCode = code.Name,
                        Factor      = user.IsSalary && !string.IsNullOrEmpty(code.SalaryName) ? code.SalaryName : code.Name,
                        Kind        = PayLineKind.Shift,
                        StaffId     = user.Id,
                        ShiftId     = shift.Id <= 0 ? null : shift.Id,
                        VisitKey    = shift.Native?.Key,
                        PayCodeId   = code.Id,
                        CodeFromServiceType = fromServiceType,
                    };

                    // Salaried staff get a line only for Leave codes, marked zero-rated. Their
                    // other shifts add no line but still count toward hours and kilometres below.
                    if (user.IsSalary)
                    {
                        if (code.Type == Raldalio.Core.Enums.PayrollCodeType.Leave)
                            lines.Add(line with { Total = duration, Allowance = ZeroRated });
                    }
                    else
                    {
                        var bankHours = 0.0;
                        var rate = 0.0;
                        var holiday = AlternativeDays.HolidayOf(shift.Start, shift.End, holidays, mondayised);
                        if (bank && holiday is { } holidayDate)
                        {
                            // Example with the cap of 8: if 5 hours are already banked for the
                            // holiday, a 6-hour shift adds min(6, 3) = 3, making 8. Any later
                            // shift on that holiday adds 0.
                            var added = Math.Max(0, Math.Min(duration, BankHoursCapPerDay - Banked(holidayDate)));
                            bankHours += added;
                            bankedOn[holidayDate] = Banked(holidayDate) + added;
                        }
                        // The sleepover amount is a flat 23.95 in RatePhw, not scaled by duration.
                        if (holidaySleepover)
                            rate += PublicHolidaySleepoverRate;
                        lines.Add(line with { Total = duration, BankHours = bankHours, RatePhw = rate });
                        // Only hourly staff accumulate travel minutes.
                        travelled += shift.TravelMinutes;
                    }

                    // Only HoursWorked codes feed the phone-allowance threshold, but kilometres
                    // count for every shift that reaches here.
                    if (code.Type == Raldalio.Core.Enums.PayrollCodeType.HoursWorked)
                        totalHours += (float)duration;
                    totalMileage += km;
                }

                // A shift belongs to the day it starts on, even when it runs past midnight.
                foreach (var shift in userShifts.Where(s => s.Start.Date == day.Date))
                {
                    // Native visits take hours, payment and flags from Native. Unpaid, zero-hour,
                    // uncoded or NotPaid visits still contribute their approved kilometres.
                    if (shift.Native is { } native)
                    {
                        var pc = shift.TypeCode;
                        if (!native.Paid || native.Hours <= 0 || pc is null || pc.Type == Raldalio.Core.Enums.PayrollCodeType.NotPaid)
                        {
                            totalMileage += shift.ApprovedKm;
                            continue;
                        }
                        AddShift(shift, pc, native.CodeFromServiceType, native.Hours,
                            native.Bank, native.HolidaySleepover, shift.ApprovedKm);
                        continue;
                    }

                    // In the legacy path, flag 128 is needed for a pay line; without it, flag 32
                    // alone still adds kilometres.
                    var flags = shift.Flags;
                    if (!LegacyShiftFlags.Has(flags, 128L))
                    {
                        if (LegacyShiftFlags.Has(flags, 32L))
                            totalMileage += shift.ApprovedKm;
                        continue;
                    }

                    // The service-type code is used only when flag 64 is set and neither 262144
                    // nor 512 is.
                    var fromServiceType = LegacyShiftFlags.Has(flags, 64L) && !LegacyShiftFlags.Has(flags, 262144L) && !LegacyShiftFlags.Has(flags, 512L);
                    var pc2 = fromServiceType ? shift.ServiceTypeCode : shift.TypeCode;
                    // Shifts failing these checks are skipped without adding kilometres.
                    if (shift.Status != 2 || pc2 is null ||
                        pc2.Type == Raldalio.Core.Enums.PayrollCodeType.NotPaid)
                        continue;
                    // Duration is the shift span minus covered hours, floored at 0. For example,
                    // 09:00–17:00 with 3 covered hours gives 5 hours. With 8 covered hours it
                    // gives 0, and only mileage under flag 32 survives.
                    var duration = Math.Max(0, (shift.End - shift.Start).TotalHours - shift.CoveredHours);
                    if (duration <= 0 && shift.CoveredHours > 0)
                    {
                        if (LegacyShiftFlags.Has(flags, 32L))
                            totalMileage += shift.ApprovedKm;
                        continue;
                    }
                    // Banking needs flags 512 and 64 with 4 clear, the sleepover rate needs 512
                    // and 262144, and kilometres need flag 32.
                    AddShift(shift, pc2, fromServiceType, duration,
                        LegacyShiftFlags.Has(flags, 512L) && LegacyShiftFlags.Has(flags, 64L) && !LegacyShiftFlags.Has(flags, 4L),
                        LegacyShiftFlags.Has(flags, 512L) && LegacyShiftFlags.Has(flags, 262144L),
                        LegacyShiftFlags.Has(flags, 32L) ? shift.ApprovedKm : 0);
                }

                // The day's summed travel minutes are converted by TravelPayRules.QuarterHoursUp
                // into the line's total.
                if (travelled > 0 && travelCode is not null)
                    lines.Add(new PayLine
                    {
                        Date     = day,
                        Irdno    = user.Code,
                        Name     = name,
                        PayrollCode = travelCode.Name,
                        Factor   = travelCode.Name,
                        Total    = Raldalio.Core.Roster.TravelPayRules.QuarterHoursUp(travelled),
                        Kind     = PayLineKind.Travel,
                        StaffId    = user.Id,
                        PayCodeId  = travelCode.Id,
                    });
            }

            if (cellCode is not null && user.OnPhonePlan)
            {
                // Strictly more than 40 hours earns 2 units. So 40.5 hours gives 2, exactly 40
                // gives 1, and 0 gives no line.
                var allowance = totalHours > PhoneTwoUnitsOverHours ? 2.0 : totalHours > 0 ? 1.0 : 0.0;
                if (allowance > 0)
                    lines.Add(new PayLine
                    {
                        Date = end, Irdno = user.Code, Name = name,
                        PayrollCode = cellCode.Name, Factor = string.Empty,
                        Allowance = Cell, Total = allowance, Kind = PayLineKind.Cell,
                        StaffId = user.Id, PayCodeId = cellCode.Id,
                    });
            }

            // Salaried staff never get a mileage line, even though their kilometres are summed.
            // The total is rounded to one decimal.
            if (totalMileage > 0 && mileageCode is not null && !user.IsSalary)
                lines.Add(new PayLine
                {
                    Date = end, Irdno = user.Code, Name = name,
                    PayrollCode = mileageCode.Name, Factor = string.Empty,
                    Allowance = MileageAllowance,
                    Total = Math.Round(totalMileage, 1),
                    Kind = PayLineKind.Mileage,
                    StaffId = user.Id, PayCodeId = mileageCode.Id,
                });
        }

        // Every expense is emitted, regardless of staff population. Expenses with no claimant get
        // null Irdno and Name.
        foreach (var e in expenses)
            lines.Add(new PayLine
            {
                Date             = end,
                Irdno            = e.ClaimantId is null ? null : e.Code,
                Name             = e.ClaimantId is null ? null : e.FirstName + " " + e.LastName,
                StaffId          = e.ClaimantId,
                Factor           = Reimbursement,
                Total            = e.Source == PayExpenseSource.OtherMileage ? (float) e.Amount : (double) e.Amount,
                Kind             = PayLineKind.Reimbursement,
                ExpenseSource    = e.Source,
                ExpenseId        = e.Id,
            });

        return BankOnLastLine(lines);
    }

    /// <summary>
    /// Lines with positive BankHours are grouped by Irdno, date and Factor. For any group of two or
    /// more, the sum rounded to 2 decimals goes on the line with the highest index and the others
    /// are set to 0. For example, 3 and 2.5 become 0 and 5.5. The list is changed in place and also
    /// returned.
    /// </summary>
    public static List<PayLine> BankOnLastLine(List<PayLine> lines)
    {
        foreach (var stack in lines
                     .Select((l, i) => (Line: l, Index: i))
                     .Where(x => x.Line.BankHours > 0)
                     .GroupBy(x => (x.Line.Irdno, x.Line.Date.Date, x.Line.Factor))
                     .Where(g => g.Count() > 1))
        {
            var total = stack.Sum(x => x.Line.BankHours);
            var last = stack.Max(x => x.Index);
            foreach (var (line, index) in stack)
                lines[index] = line with { BankHours = index == last ? Math.Round(total, 2) : 0 };
        }
        return lines;
    }
}
