using Raldalio.Core.Payroll;

namespace Raldalio.Application.DTOs.Payroll;

/// <summary>
/// The leave balances for a range of staff, one row per leave type.
/// </summary>
public class LeaveBalancesDto
{
    /// <summary>
    /// Picks which staff are shown by their employment date.
    /// </summary>
    public DateTime EmployedOn { get; set; }

    public DateTime Today { get; set; }
    public List<LeaveBalanceStaffDto> Staff { get; set; } = [];
}

public class LeaveBalanceStaffDto
{
    /// <summary>The application person's Id — Payroll keys by this.</summary>
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;

    public DateTime? EmploymentStartDate { get; set; }

    public bool IsSalary { get; set; }

    public double AverageHours { get; set; }

    /// <summary>
    /// One card per leave type for this person.
    /// </summary>
    public List<LeaveBalanceCardDto> Cards { get; set; } = [];
}

public class LeaveBalanceCardDto
{
    public LeaveBalanceType Type { get; set; }
    /// <summary>
    /// Null where no balance record exists yet for this type.
    /// </summary>
    public int? BalanceId { get; set; }
    public double Available { get; set; }
    public double Entitled { get; set; }
    public double Accrued { get; set; }
    public double Total { get; set; }
    public double Taken { get; set; }
    public double Future { get; set; }
    public DateTime? LeaveYearStart { get; set; }

    /// <summary>Where 'Taken' starts counting against this leave year.</summary>
    public DateTime? TakenCountsFrom { get; set; }
    public double TakenThisLeaveYear { get; set; }
    /// <summary>
    /// The date the balance has been brought up to, so later work still adds to it.
    /// </summary>
    public DateTime Watermark { get; set; }
    public DateTime? RolloverDate { get; set; }

    public double Earned { get; set; }

    public double Accrual { get; set; }
}

/// <summary>One putting in the ledger — 'how this got here'.</summary>
public class LeaveLedgerRowDto
{
    public int Id { get; set; }
    public DateTime DateAdjusted { get; set; }

    /// <summary>When it was put.</summary>
    public DateTime LastUpdated { get; set; }

    /// <summary>
    /// Null where the adjustment did not move the balance forward to a date.
    /// </summary>
    public DateTime? UpdatedTo { get; set; }
    /// <summary>
    /// Each closing balance should equal its opening plus its adjustment, for example 10 plus 2.5
    /// gives 12.5.
    /// </summary>
    public double AccruedOpeningBalance { get; set; }
    public double EarnedOpeningBalance { get; set; }
    public double AccruedAdjustment { get; set; }
    public double EarnedAdjustment { get; set; }
    public double AccruedClosingBalance { get; set; }
    public double EarnedClosingBalance { get; set; }
    public string? Description { get; set; }

    /// <summary>Entered by hand.</summary>
    public bool ByHand { get; set; }
}

public class LeaveBalanceAdjustRequest
{
    public double AccruedAdjustment { get; set; }
    public double EarnedAdjustment { get; set; }
    public string? Description { get; set; }

    /// <summary>
    /// When true, the adjustment also moves the balance's watermark forward.
    /// </summary>
    public bool MoveWatermark { get; set; }
}

public sealed class LeaveRecalculatedDto
{
    public DateTime Today { get; set; }

    /// <summary>
    /// Null where nothing has been settled yet.
    /// </summary>
    public DateTime? SettledTo { get; set; }

    public string? AlternativeNote { get; set; }

    public List<LeaveRecalcStaffDto> Staff { get; set; } = [];

    public List<LeaveRecalcRowDto> Rows { get; set; } = [];
}

public sealed class LeaveRecalcStaffDto
{
    /// <summary>The application person's Id — Payroll keys by it.</summary>
    public int UserId { get; set; }

    public string Name { get; set; } = "";

    public DateTime? EmploymentStartDate { get; set; }
    public bool IsSalary { get; set; }

    public List<LeaveRecalcBalanceDto> Balances { get; set; } = [];
}

public sealed class LeaveRecalcBalanceDto
{
    public LeaveBalanceType Type { get; set; }
    public DateTime? OpenedOn { get; set; }
    public double Opening { get; set; }

    /// <summary>What the register holds at this moment — 'Now'.</summary>
    public double Now { get; set; }
}

public sealed class LeaveRecalcRowDto
{
    public int UserId { get; set; }
    public LeaveBalanceType Type { get; set; }

    /// <summary>
    /// Matches rows between a recalculation and its apply, so a row no longer present is counted in
    /// Gone.
    /// </summary>
    public string Key { get; set; } = "";

    public string Name { get; set; } = "";

    public string Description { get; set; } = "";

    /// <summary>
    /// AccruedChange and EntitledChange are what applying adds to the Now figure.
    /// </summary>
    public double Now { get; set; }
    public double AccruedChange { get; set; }

    public double EntitledChange { get; set; }

    public RecalcState State { get; set; }

    public List<string> Why { get; set; } = [];

    public DateTime? Holiday { get; set; }
}

public sealed class LeaveRecalcApplyResultDto
{
    public int Applied { get; set; }

    /// <summary>
    /// Rows that were offered but had gone by the time they were applied.
    /// </summary>
    public int Gone { get; set; }

    public List<LeaveRecalcRowDto> AppliedRows { get; set; } = [];

    /// <summary>
    /// A fresh reading after applying, so the screen does not need to read again.
    /// </summary>
    public LeaveRecalculatedDto After { get; set; } = new();
}

/// <summary>
/// The fortnight against the one before it — Payroll's check before paying.
/// </summary>
public sealed class PayComparisonDto
{
    /// <summary>When what was being paid was read.</summary>
    public DateTime ReadAt { get; set; }

    /// <summary>
    /// People in both fortnights, which may be fewer than Rows, since Rows also holds people in
    /// only one.
    /// </summary>
    public int StaffCompared { get; set; }

    /// <summary>The fortnight being paid and the one before it, as the screen lays them out.</summary>
    public PayFortnightDto This { get; set; } = new();
    public PayFortnightDto Last { get; set; } = new();

    public List<PayFortnightDto> Fortnights { get; set; } = [];

    public PayComparisonSideDto ThisSide { get; set; } = new();
    public PayComparisonSideDto LastSide { get; set; } = new();

    /// <summary>Everyone who appears in either fortnight.</summary>
    public List<PayComparisonRowDto> Rows { get; set; } = [];
}

public sealed class PayComparisonSideDto
{
    public int StaffWithHours { get; set; }

    /// <summary>Shifts checked OUT and not yet decided either way.</summary>
    public int Waiting { get; set; }

    /// <summary>On the roster, maybe not worked yet.</summary>
    public int NotYetDone { get; set; }

    public PayFiguresDto Total { get; set; } = new();
}

public sealed class PayFiguresDto
{
    public double Hours { get; set; }
    public int Lines { get; set; }
    public double Km { get; set; }
    /// <summary>
    /// Held as decimal to keep money exact, while hours and km are doubles.
    /// </summary>
    public decimal Reimbursements { get; set; }
    public double LeaveHours { get; set; }
    public double HolidayHours { get; set; }
    public int CashOuts { get; set; }

    public double UnpaidHours { get; set; }

    /// <summary>
    /// Copies each figure across unchanged, so any new field on PayFigures must be added here too.
    /// </summary>
    public static PayFiguresDto From(PayFigures f) => new()
    {
        Hours = f.Hours,
        Lines = f.Lines,
        Km = f.Km,
        Reimbursements = f.Reimbursements,
        LeaveHours = f.LeaveHours,
        HolidayHours = f.HolidayHours,
        CashOuts = f.CashOuts,
        UnpaidHours = f.UnpaidHours
    };
}

public sealed class PayComparisonRowDto
{
    public int StaffId { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = "";

    public PayFiguresDto This { get; set; } = new();
    public PayFiguresDto Last { get; set; } = new();

    /// <summary>
    /// This fortnight's hours minus last's, for example 76 less 80 gives -4.
    /// </summary>
    public double HoursDifference { get; set; }

    /// <summary>Null where last fortnight was nil.</summary>
    public double? HoursPercent { get; set; }

    /// <summary>
    /// How much the change stands out, backed up by Reasons.
    /// </summary>
    public int Flag { get; set; }
    public List<PayChangeReason> Reasons { get; set; } = [];

    /// <summary>For calling out a leaver or someone only in one fortnight.</summary>
    public DateTime? StartDate { get; set; }
    public DateTime? TerminationDate { get; set; }
}

/// <summary>Everything that goes to one person's pay, in both fortnights at once.</summary>
public sealed class PayComparisonPersonDto
{
    public int StaffId { get; set; }
    public string Name { get; set; } = "";

    public PayFortnightDto This { get; set; } = new();
    public PayFortnightDto Last { get; set; } = new();

    public List<PayComparisonLineDto> Lines { get; set; } = [];
    public List<PayComparisonCashOutDto> CashOuts { get; set; } = [];
}

public sealed class PayComparisonLineDto
{
    /// <summary>TRUE for the fortnight being paid — left false in the one before it.</summary>
    public bool ThisFortnight { get; set; }

    public string Kind { get; set; } = "";
    public DateTime Date { get; set; }

    /// <summary>Null for mileage or anything else not worked on a day.</summary>
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }

    public string? PayCode { get; set; }

    public double Total { get; set; }
    public double BankHours { get; set; }

    public bool Leave { get; set; }

    public bool HolidayWorked { get; set; }

    public string? What { get; set; }
    public string? Client { get; set; }

    /// <summary>
    /// Ties a line back to the holiday visit it came from, where it has one.
    /// </summary>
    public string? VisitKey { get; set; }
}

public sealed class PayComparisonCashOutDto
{
    public bool ThisFortnight { get; set; }
    public DateTime Date { get; set; }
    public string Description { get; set; } = "";
    public LeaveBalanceType Type { get; set; }
    /// <summary>
    /// A cash-out shows up as an adjustment to the balance of its leave type.
    /// </summary>
    public double AccruedAdjustment { get; set; }
    public double EarnedAdjustment { get; set; }
}
