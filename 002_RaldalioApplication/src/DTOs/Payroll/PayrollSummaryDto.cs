/*
 * Carries the pay-run summary for one fortnight: staff and shift counts from each check, the
 * fortnight with the ones near it and its public holidays, the problems one per row, and any file
 * already made.
 */
namespace Raldalio.Application.DTOs.Payroll;

public sealed class PayRunPeriodDto
{
    public int StaffInScope { get; set; }
    public int Salaried { get; set; }
    public int OnPhonePlan { get; set; }
    public int StaffWithNoCode { get; set; }
    public int StaffWithNoPayRate { get; set; }
    public int NextReimbursements { get; set; }
    public decimal NextReimbursementTotal { get; set; }
    public DateTime? PayrollLockDate { get; set; }

    /// <summary>
    /// An expression-bodied constant, so every serialized summary carries it and nothing can set
    /// it.
    /// </summary>
    public bool ReadsAppointmentCentre => true;
    public int AcceptedNotLocked { get; set; }
    public int NotAccepted { get; set; }
    public int HolidayShiftsOnOrdinaryType { get; set; }
    public int HolidayOnOrdinaryDay { get; set; }
    /// <summary>
    /// Nullable, unlike most of the other counts, so for these two a null stays distinct from zero.
    /// </summary>
    public int? NightOneToOne { get; set; }
    public int? CancelledSleepovers { get; set; }

    /// <summary>APPROVED or checked in, no Payroll Code.</summary>
    public int ShiftsWithNoPayCode { get; set; }

    public int LeaveOverADay { get; set; }
    public int LeaveWithNoPayCode { get; set; }
    public int RetiredCodeLines { get; set; }
    public int DuplicateCodeLines { get; set; }

    /// <summary>
    /// Count and time are both nullable, so either can be absent.
    /// </summary>
    public int? LeaveProcessedRows { get; set; }
    public DateTime? LeaveProcessedAt { get; set; }

    public PayFortnightDto Fortnight { get; set; } = new();

    public List<PayFortnightDto> Nearby { get; set; } = [];

    public List<PayHolidayDto> PublicHolidays { get; set; } = [];

    public int ApprovedLate { get; set; }
    public int WaitingFromEarlier { get; set; }

    public List<PayRunProblemDto> Problems { get; set; } = [];

    /// <summary>
    /// Null when no file record is attached to this summary.
    /// </summary>
    public PayRunRecordDto? FileMade { get; set; }

    public DateTime? OpenStart { get; set; }
    public string? OpenLabel { get; set; }
}

public sealed class PayRunProblemDto
{
    public string Check { get; set; } = "";

    public string StaffName { get; set; } = "";

    public string What { get; set; } = "";
    public DateTime Start { get; set; }

    public int StaffId { get; set; }

    public bool Keyed { get; set; }

    public string? PayCode { get; set; }

    public bool CanApproveForPay { get; set; }

    public string? Arrears { get; set; }

    public bool InFile { get; set; }

    public string Key { get; set; } = "";
}
