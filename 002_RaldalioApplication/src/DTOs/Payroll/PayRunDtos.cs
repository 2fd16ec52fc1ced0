namespace Raldalio.Application.DTOs.Payroll;

using Raldalio.Core.Payroll;

/// <summary>
/// Check keys for the readiness rules. Callers and stored results match on these exact strings, so
/// renaming one breaks every match made under the old value.
/// </summary>
public static class PayRunChecks
{
    public const string NoPayCode = "no-pay-code";
    public const string LeaveOverADay = "leave-over-a-day";
    public const string LeaveNoPayCode = "leave-no-pay-code";
    public const string ApprovedLate = "approved-late";
    public const string HolidayOnOrdinaryDay = "holiday-on-ordinary-day";
    public const string RetiredCode = "retired-code";
    public const string DuplicateCode = "duplicate-code";
    public const string NightOneToOne = "night-one-to-one";
    public const string CancelledSleepover = "cancelled-sleepover";
    public const string WaitingFromEarlier = "waiting-from-earlier";

    /// <summary>
    /// A plain-words line for an item still waiting for approval. Only the calendar dates count, so
    /// an end at 23:00 read at 01:00 the next day is "yesterday", not "today".
    /// </summary>
    public static string WaitingWords(string kind, double hours, DateTime end, DateTime now)
    {
        // An end date after now would give a negative count; it is clamped to 0 so it reads
        // "today".
        var days = Math.Max(0, (now.Date - end.Date).Days);
        // From two days on the count is written out, e.g. "3 days ago"; N0 adds group separators,
        // such as "1,200 days ago".
        var ago = days == 0 ? "today" : days == 1 ? "yesterday" : $"{days:N0} days ago";
        // Hours keep at most two decimals with no trailing zeros, so 7.5 reads "7.5 h" and 8 reads
        // "8 h".
        return $"{kind} · {hours:0.##} h · ended {ago}, still not approved";
    }

    /// <summary>
    /// The pay code failures for one fortnight. CodeRefusal builds its refusal message from these.
    /// </summary>
    public static IReadOnlyList<string> CodeRules(PayRunPeriodDto p)
    {
        return CodeRules(p.ShiftsWithNoPayCode, p.LeaveWithNoPayCode, p.RetiredCodeLines);
    }

    /// <summary>
    /// The same three failures CodeRules(dto) reports, from the tallies alone, for callers that hold counts
    /// rather than the DTO.
    /// </summary>
    public static IReadOnlyList<string> CodeRules(int noCode, int leaveNoCode, int retired)
    {
        // An empty list means the codes are ready. Each rule is added only when its count is
        // positive, so zero or negative counts add nothing.
        var rules = new List<string>();
        if (noCode > 0)
        {
            // The words follow the count, e.g. 1 gives "1 shift has … for it" and 3 gives "3
            // shifts have … for them".
            rules.Add($"{Visits(noCode)} {Have(noCode)} no pay code, so nobody would be paid for {Them(noCode)}.");
        }
        if (leaveNoCode > 0)
        {
            rules.Add($"{Leave(leaveNoCode)} of a paid type {Have(leaveNoCode)} no pay code, so the file would leave {Them(leaveNoCode)} out.");
        }
        if (retired > 0)
        {
            rules.Add(Lines(retired) + " would be paid under a retired pay code.");
        }
        return rules;
    }

    /// <summary>
    /// The message a caller returns when the codes are not ready. Nobody can make the run anyway.
    /// </summary>
    public static string CodeRefusal(IReadOnlyList<string> rules)
    {
        // The rules are joined with single spaces after the opening sentence, so each rule must
        // end with its own full stop.
        return "The pay codes are not ready, so the pay run is refused. " + string.Join(" ", rules)
            + " Payroll › Readiness lists each one with the shifts it affects. An administrator cannot make the run"
            + " anyway: put the codes right first.";
    }

    /// <summary>
    /// The three rules CodeRules(dto) reports, then what else would make the file leave shifts out or pay
    /// them wrongly.
    /// </summary>
    public static IReadOnlyList<string> FileRules(PayRunPeriodDto p)
    {
        // The code rules come first, so a caller reading the list in order sees the failures that
        // refuse the run before the others.
        var rules = new List<string>(CodeRules(p));
        // Shifts that are over but not approved are left out of the file, so they are named here
        // with the step that approves them.
        if (p.AcceptedNotLocked > 0)
        {
            rules.Add($"{Visits(p.AcceptedNotLocked)} in the fortnight {Are(p.AcceptedNotLocked)} over but not approved, so the file would leave {Them(p.AcceptedNotLocked)} out. Approve {Them(p.AcceptedNotLocked)} in Variance review.");
        }
        if (p.NotAccepted > 0)
        {
            rules.Add(Visits(p.NotAccepted) + " in the fortnight " + Have(p.NotAccepted)
                + " not finished yet. Make the file once the fortnight is over.");
        }
        if (p.HolidayOnOrdinaryDay > 0)
        {
            rules.Add($"{Visits(p.HolidayOnOrdinaryDay)} {Are(p.HolidayOnOrdinaryDay)} marked public holiday worked or taken on a day that is not a public holiday, so the file would pay {Them(p.HolidayOnOrdinaryDay)} as one. Clear the decision on the Public holidays tab.");
        }
        if (p.LeaveOverADay > 0)
        {
            rules.Add($"{Leave(p.LeaveOverADay)} {Are(p.LeaveOverADay)} longer than a day and would be paid nothing. Split {Them(p.LeaveOverADay)} a day at a time.");
        }
        // This tests zero rows processed, not a flag, so a fortnight with any processed leave row
        // passes this check.
        if (p.LeaveProcessedRows == 0)
        {
            rules.Add("The Leave step has not been processed for this fortnight, so leave a balance does not cover would be paid as paid leave. Calculate, fix and process the leave first.");
        }
        return rules;
    }

    /// <summary>
    /// The helpers only choose singular or plural. Every count other than 1, zero included, takes
    /// the plural.
    /// </summary>
    private static string Visits(int n) => n == 1 ? "1 shift" : $"{n:N0} shifts";
    private static string Leave(int n) => n == 1 ? "1 leave shift" : $"{n:N0} leave shifts";
    private static string Lines(int n) => n == 1 ? "1 pay line" : $"{n:N0} pay lines";
    private static string Are(int n) => n == 1 ? "is" : "are";
    private static string Have(int n) => n == 1 ? "has" : "have";
    private static string Them(int n) => n == 1 ? "it" : "them";
}

public sealed class PayHolidayDto
{
    public DateTime Date { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>
/// One row of the pay file. Which fields are filled depends on Kind.
/// </summary>
public sealed class PayLineDto
{
    public DateTime Date { get; set; }
    /// <summary>Shift, Travel, Cancellation, Mileage, Staff, or Redone.</summary>
    public string Kind { get; set; } = "";
    public string? Irdno { get; set; }
    /// <summary>Holiday, Ordinary, Additional, Shared Day, Time off, or Accrued leave. Blank for Staff and Redone.</summary>
    public string? Factor { get; set; }
    public double Total { get; set; }
    public string? Allowance { get; set; }
    /// <summary>Normal hours or workshop hours. Blank for Staff and Redone.</summary>
    public string? Th { get; set; }
    public double BankHours { get; set; }
    /// <summary>Non-zero only where the rate overrides the base pay rate: mileage per kilometre, a shared shift per hour.</summary>
    public double RatePhw { get; set; }
    public string? RateCode { get; set; }
    public string? Name { get; set; }
    /// <summary>Employee code, for spreadsheet readers who match on it.</summary>
    public string? PayrollCode { get; set; }
    /// <summary>Id of the staff member, so the confirm step can read the record the saved run stands on.</summary>
    public int? StaffId { get; set; }
    /// <summary>The shift or travel that produced it. Null for cancellations, allowances, leave and the other extra kinds.</summary>
    public int? ShiftId { get; set; }
    /// <summary>"cancellation", "allowance" or "leave" — which table holds the record, for lines that have no shift behind them.</summary>
    public string? VisitKey { get; set; }
    /// <summary>True where the rate code was taken from the service type rather than the staff member's training level.</summary>
    public bool CodeFromServiceType { get; set; }
    /// <summary>"reimbursed" or "paysheet" where the line is one reimbursable expense. Null for every other line.</summary>
    public string? ExpenseSource { get; set; }
    /// <summary>Id of the submission for a Reimbursed line, the expense record for a Paysheet line.</summary>
    public int? ExpenseId { get; set; }
}

public sealed class PayRunLinesDto
{
    /// <summary>Id of the pay run record the confirmed file was saved to. Null when the file was never written.</summary>
    public int? RunId { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public DateTime GeneratedAt { get; set; }
    /// <summary>
    /// The per-kind counts and totals below are kept apart from Lines and are not worked out from
    /// them here.
    /// </summary>
    public List<PayLineDto> Lines { get; set; } = new();
    /// <summary>How many pay lines the run put behind each kind, with the hours and kilometres they carry.</summary>
    public int ShiftLines { get; set; }
    public double ShiftHours { get; set; }
    public int CellLines { get; set; }
    public int MileageLines { get; set; }
    public double MileageKm { get; set; }
    public int TravelLines { get; set; }
    public double TravelHours { get; set; }
    public int StaffPaid { get; set; }
    /// <summary>
    /// This is decimal while the hours and kilometres are double, so money totals keep exact cents.
    /// </summary>
    public decimal ReimbursementTotal { get; set; }
    public int ReimbursementLines { get; set; }
    public int PayCodesUsed { get; set; }
    /// <summary>Parental-leave days the file left out because their shifts stand forfeited.</summary>
    public int ParentalLeaveDropped { get; set; }
    /// <summary>The name the file goes out under.</summary>
    public string FileName { get; set; } = "";
    /// <summary>Salaried staff the run holds no pay lines for.</summary>
    public List<int> SalariedStaffIds { get; set; } = new();
    /// <summary>Staff whose dates before the run still have shifts no one has accepted.</summary>
    public List<PayRunLeaverDto> Leavers { get; set; } = new();
    /// <summary>Staff in the run whose shifts carried no pay line.</summary>
    public List<PayRunStaffDto> NothingToPay { get; set; } = new();
    /// <summary>Staff who worked a public holiday that was not rostered, with the holidays.</summary>
    public List<PayRunHolidayStaffDto> HolidaysNotRostered { get; set; } = new();
}

/// <summary>A staff member the run holds public holiday lines for without the holidays being rostered, with the
/// holidays concerned.</summary>
public sealed class PayRunHolidayStaffDto
{
    public int StaffId { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = "";
    public List<PayHolidayDto> Holidays { get; set; } = new();
}

/// <summary>A staff member the run holds though no pay line came from a shift of their own — mirrors PayRunLeaverDto.</summary>
public sealed class PayRunStaffDto
{
    public int StaffId { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>A staff member whose earlier shifts the run could not account for. LastDay is the
/// last date the run covers for them.</summary>
public sealed class PayRunLeaverDto
{
    public int StaffId { get; set; }
    public string? Code { get; set; }
    public DateTime LastDay { get; set; }
    public string Name { get; set; } = "";
}

/// <summary>Takes the reimbursable expenses a confirmed run lists off the waiting list.</summary>
public sealed class PayRunPayExpensesRequest
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    /// <summary>
    /// Ids of the expenses to mark as paid. The result reports how many were.
    /// </summary>
    public List<int> NextIds { get; set; } = new();
}

public sealed class PayRunPayExpensesResult
{
    public int NextPaid { get; set; }
}

/// <summary>One expense row, either a submission or a line a pay run took over from the paysheet path.</summary>
public sealed class PayrollExpenseDto
{
    public int RecordId { get; set; }
    public string? Reference { get; set; }
    public int StaffId { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = "";
    public string Status { get; set; } = "";
    public string? ClientName { get; set; }
    public DateTime? SubmittedAt { get; set; }
    public DateTime? FirstReceipt { get; set; }
    public DateTime? LastReceipt { get; set; }
    /// <summary>Category name for the submission's own type.</summary>
    public string? Category { get; set; }
    /// <summary>Pay lines under the expense.</summary>
    public int Lines { get; set; }
    /// <summary>What was claimed, as entered.</summary>
    public decimal Claimed { get; set; }
    public decimal? Approved { get; set; }
    public string? FundingPurpose { get; set; }
    public int Receipts { get; set; }
    /// <summary>
    /// The standing of the expense, shown beside the amounts claimed and approved.
    /// </summary>
    public PayrollExpenseStanding Standing { get; set; }
    /// <summary>Who the expense is waiting for.</summary>
    public string? WaitingOn { get; set; }
    public DateTime? Since { get; set; }
    public bool Overdue { get; set; }
    /// <summary>Which run the expense has been paid in, once it has.</summary>
    public string? PaidIn { get; set; }
}

/// <summary>A payroll cash-out the payroll queue holds rather than pays.</summary>
public sealed class PayRunCashOutDto
{
    public int RecordId { get; set; }
    public int StaffId { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = "";
    public LeaveBalanceType Type { get; set; }
    public string TypeName { get; set; } = "";
    public double Amount { get; set; }
    public string AmountWords { get; set; } = "";
    public string? Reference { get; set; }
    public DateTime? ApprovedAt { get; set; }
}

/// <summary>A leave-in-advance adjustment the payroll queue holds rather than pays. ToUse is what the
/// lodgement would take off the balance; OverBy is how much of the leave the balance is short of.</summary>
public sealed class PayRunLeaveInAdvanceDto
{
    /// <summary>
    /// ToUse and OverBy are in the same unit as Amount.
    /// </summary>
    public int RecordId { get; set; }
    public int StaffId { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public double Amount { get; set; }
    public double ToUse { get; set; }
    public double OverBy { get; set; }
    public bool Approved { get; set; }
    public string? Reference { get; set; }
    public string Approval { get; set; } = "";
}

/// <summary>Payroll pays the queued cash-outs; Ids empty pays every queued one.</summary>
public sealed class PayRunPayCashOutsRequest
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    /// <summary>
    /// An empty list does not mean nothing: it pays every queued cash-out in the period.
    /// </summary>
    public List<int> Ids { get; set; } = new();
    /// <summary>Stamped on a paid row.</summary>
    public DateTime? ApprovedBy { get; set; }
}

public sealed class PayRunPayCashOutsResult
{
    public int Paid { get; set; }
    /// <summary>Leavers whose cash-out was not paid.</summary>
    public List<string> NotPaid { get; set; } = new();
}

public sealed class PayRunLockDateRequest
{
    public DateTime Date { get; set; }
}

public sealed class PayRunCloseRequest
{
    public int RunId { get; set; }
}

public sealed class PayRunCloseResult
{
    public DateTime LockedTo { get; set; }
    public DateTime ClosedAt { get; set; }
    /// <summary>
    /// How many late items closing the run carried forward.
    /// </summary>
    public int LateCarried { get; set; }
}

public sealed class PayRunKeyLateRequest
{
    public DateTime Start { get; set; }
    public bool Keyed { get; set; }
    /// <summary>
    /// Null Problem in the result means the tick was recorded; Keyed then echoes the state now
    /// held.
    /// </summary>
    public string Key { get; set; } = "";
}

public sealed class PayRunKeyLateResult
{
    /// <summary>Null when the tick went through.</summary>
    public string? Problem { get; set; }
    public bool Keyed { get; set; }
}

public sealed class PayRunRecordDto
{
    public int Id { get; set; }
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public bool ReadsAppointmentCentre { get; set; }
    public int Lines { get; set; }
    public int StaffPaid { get; set; }
    public decimal Hours { get; set; }
    public decimal Km { get; set; }
    public decimal Reimbursements { get; set; }
    public string? MadeOverReadiness { get; set; }
    public DateTime MadeAt { get; set; }
    public string? MadeBy { get; set; }
    public string FileName { get; set; } = "";
    /// <summary>
    /// The hash of the file as made, so a file can be checked against the run it was saved under.
    /// </summary>
    public string FileHash { get; set; } = "";
    /// <summary>Where a later make has superseded the file.</summary>
    public DateTime? ReplacedAt { get; set; }
    public DateTime? ClosedAt { get; set; }
    public string? ClosedBy { get; set; }
}

public sealed class PayRunNewStaffDto
{
    public int Id { get; set; }
    public string? EmployeeCode { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? LegalName { get; set; }
    public string? Gender { get; set; }
    public string? PersonalEmail { get; set; }
    public string? IrdNumber { get; set; }
    /// <summary>
    /// When BankHidden is true this value is not the real number and must not be keyed from.
    /// </summary>
    public string? BankAccount { get; set; }
    /// <summary>True where the bank number is hidden.</summary>
    public bool BankHidden { get; set; }
    public DateTime? StartDate { get; set; }
    public string? JobTitle { get; set; }
    public string? KiwiSaver { get; set; }
    public string? KiwiSaverRate { get; set; }
    public string? TaxCode { get; set; }
    /// <summary>Display string, e.g. "Salary: $55,000.00" or "Hourly: $30.00". Null where no pay rate applies at the date.</summary>
    public string? PayRate { get; set; }
    /// <summary>Display name of the training level; null where the staff member holds none.</summary>
    public string? TrainingLevel { get; set; }
    /// <summary>The boxes to warn about, in the order they appear on the form. Empty when the record is complete.</summary>
    public List<string> Missing { get; set; } = new();
    /// <summary>Each attachment under a label that makes it findable.</summary>
    public List<PayRunNewStaffFileDto> Files { get; set; } = new();
}

public sealed class PayRunNewStaffFileDto
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    /// <summary>One of Disclosure form, Bank account, IRD number, Accident compensation, Preferred name, Pay rate.</summary>
    public string Heading { get; set; } = "";
    /// <summary>MIME type, for the icon on the file links.</summary>
    public string ContentType { get; set; } = "";
}

public sealed class PayRunPayQueryDto
{
    public int RecordId { get; set; }
    public int StaffId { get; set; }
    public string? Code { get; set; }
    public string Name { get; set; } = "";
    public string Kind { get; set; } = "";
    public DateTime? Day { get; set; }
    public string? ShiftKey { get; set; }
    public string Asked { get; set; } = "";
    public string? Why { get; set; }
    public string? ManagerNote { get; set; }
    public string? RaisedBy { get; set; }
    public string? Reference { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public bool WithManager { get; set; }
}

public sealed class PayRunSettlePayQueryRequest
{
    public int RecordId { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string? Keyed { get; set; }
    public string? Checked { get; set; }
}

public sealed class PayRunDeclinePayQueryRequest
{
    public int RecordId { get; set; }
    public string Reason { get; set; } = "";
    public string? Note { get; set; }
    public string? Checked { get; set; }
}

public sealed class PayRunPayQueryResult
{
    public string? Problem { get; set; }
}

/// <summary>One change to a paid staff member's details that payroll must key in, with when it happened, whether
/// the file that proves it survives, and whether someone has keyed it.</summary>
public sealed class PayrollDetailChangeDto
{
    public int Id { get; set; }
    public int StaffId { get; set; }
    public string Name { get; set; } = "";
    public string Field { get; set; } = "";
    public string Where { get; set; } = "";
    public string Proof { get; set; } = "";
    public string? Was { get; set; }
    public string? ChangedTo { get; set; }
    /// <summary>An old change the database kept only the date and time of — no value to echo back.</summary>
    public bool ValuesNotHeld { get; set; }
    public string? OnRecord { get; set; }
    public bool OnRecordHidden { get; set; }
    /// <summary>The file that holds the proof, or null where it no longer does.</summary>
    public int? FormRecordId { get; set; }
    public bool ProofMissing { get; set; }
    public string? ChangedBy { get; set; }
    public DateTime ChangedAt { get; set; }
    public DateTime? EnteredAt { get; set; }
    public string? EnteredBy { get; set; }
}

public sealed class PayrollDetailChangeEnteredRequest
{
    public bool Entered { get; set; }
}

public sealed class PayRunCloseCheckDto
{
    /// <summary>Null where "I have finished" may be ticked; otherwise why not.</summary>
    public string? Refusal { get; set; }
    public int DetailsNotEntered { get; set; }
    public int TerminationsNotConfirmed { get; set; }
}

/// <summary>One staff member with a pay line in the fortnight, and the pay rate held for them on that date.</summary>
public sealed class PayRateRowDto
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    public bool IsSalary { get; set; }
    /// <summary>Null where no rate is held at the period end.</summary>
    public decimal? Rate { get; set; }
    public DateTime? StartsOn { get; set; }
    public bool FromPaySauce { get; set; }
    public int Rates { get; set; }
    public List<PayRateHistoryDto> History { get; set; } = new();
    public int StaffId { get; set; }
}

public sealed class PayRateHistoryDto
{
    public decimal Rate { get; set; }
    public DateTime StartsOn { get; set; }
    public DateTime? EndsOn { get; set; }
    /// <summary>
    /// True where a later rate has taken this entry's place. It is kept for the history rather than
    /// removed.
    /// </summary>
    public bool Replaced { get; set; }
    public bool FromPaySauce { get; set; }
    public string? ByName { get; set; }
    public DateTime WrittenAt { get; set; }
}

public sealed class PayRatesImportRequest
{
    /// <summary>False is the compare: parse and report, change nothing.</summary>
    public bool Apply { get; set; }
    public string Csv { get; set; } = "";
}

public sealed class PayRatesImportDto
{
    /// <summary>Why the file could not be read as a pay-rates file.</summary>
    public string? Problem { get; set; }
    public bool Applied { get; set; }
    public List<PayRatesImportRowDto> Rows { get; set; } = new();
    /// <summary>
    /// Codes held here that the imported file does not contain.
    /// </summary>
    public List<string> NotInFile { get; set; } = new();
}

public sealed class PayRatesImportRowDto
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
    /// <summary>
    /// Held and Exported are both nullable, so a code present on only one side still gets a row.
    /// </summary>
    public decimal? Held { get; set; }
    public decimal? Exported { get; set; }
    /// <summary>What applying does, in words.</summary>
    public string Effect { get; set; } = "";
}

public sealed class PayRateSetRequest
{
    public int StaffId { get; set; }
    public decimal Rate { get; set; }
    /// <summary>
    /// The rate applies from this date on. Earlier pay uses the rate held before it.
    /// </summary>
    public DateTime StartsOn { get; set; }
}

public sealed class PayRateSetResult
{
    public string? Problem { get; set; }
}
