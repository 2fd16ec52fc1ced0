using Raldalio.Application.DTOs.Payroll;
using Raldalio.Core.Payroll;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Leave: the balances your people actually have.
///
/// One settlement path rather than three entry points, because an override is only trustworthy if it lands on the
/// same ledger a scheduled accrual writes — otherwise "set it" and "the run adds it on Monday" are two disagreeing truths.
///
/// Kept out of ILeaveBalanceService because that one decides a single request's funds; this one edits and reports.
/// </summary>
public interface ILeaveBalancesService
{
    /// <summary>Everyone who has or accrues leave — workers whose leave anniversary this is, anyone with a balance at all.</summary>
    Task<LeaveBalancesDto> ListAsync();

    /// <summary>
    /// One person's balances by internal int user id, the same key HistoryAsync and AdjustAsync
    /// take. Keep the three on one id space so a row from ListAsync can be drilled into.
    /// </summary>
    Task<LeaveBalanceStaffDto> PersonAsync(int userId);

    /// <summary>A balance's ledger, newest first — sign, amount, reason, attribution as it stood that day (a renamed preset keeps what it was called then).</summary>
    Task<List<LeaveLedgerRowDto>> HistoryAsync(int userId, LeaveBalanceType type);

    /// <summary>Signed — a grant positive, a write-back negative, a set lands on the computed level. A reason, or it doesn't land.</summary>
    Task<LeaveBalanceAdjustResult> AdjustAsync(int userId, LeaveBalanceType type, LeaveBalanceAdjustRequest request);

    /// <summary>The rows a recalculation would move, against the balance today. Reads — writes only on apply.</summary>
    Task<LeaveRecalculatedDto> RecalculatedAsync();

    /// <summary>The chosen rows, applied — each onto its balance's ledger, reason and all. Idempotent on its reference.</summary>
    Task<LeaveRecalcApplyResultDto> ApplyRecalculatedAsync(IReadOnlyCollection<string> keys);
}
