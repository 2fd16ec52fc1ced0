
namespace Raldalio.Application.Interfaces;

/// <summary>Outcome of a journal photo write: the photo ids, and the problem message when
/// the write failed.</summary>
public sealed record JournalPhotoWriteOutcome(List<int> PhotoIds, string? Problem = null);

/// <summary>Staff leave-balance (carry-over / adjust) write outcome (the sample
/// <c>SaveOutcome</c>): refusals as data, the service writes nothing on a failure.</summary>
public sealed record LeaveBalanceAdjustResult(
    Raldalio.Application.DTOs.Payroll.LeaveBalanceStaffDto? Person,
    string? Problem,
    bool NotListed = false)
{
    /// <summary>Saved values (Hours, Hrs8, HrsAsOfDate, ResetHours, Hrs8Reset,
    /// ResetAsOfDate) — the dialog echoes them on close so the grid refreshes.</summary>
    public (int EmployeeId, double Hours, double Hrs8, DateTime HrsAsOfDate, double ResetHours, double Hrs8Reset, DateTime ResetAsOfDate)? Written { get; init; }
}
