using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Leave and loading into a person's pay, and fixing one that went
/// in wrong.
/// </summary>
public interface IPayRunLeaveService
{
    /// <summary>
    /// Step 2: the adjustment each pay item has the period owes, from the
    /// people's approved leave and the rules of each one's Draft Payroll
    /// Agreement. Written nowhere; <see cref="ProcessAsync"/> writes the ones
    /// the run accepts.
    /// </summary>
    Task<List<PayrollLeaveAdjustmentDto>> CalculateAsync(DateTime start, DateTime end,
        IReadOnlyList<UseAccruedLeave>? useAccrued = null);

    /// <summary>
    /// Takes the same adjustment shape that CalculateAsync returns and ProcessAsync writes, and
    /// returns a list of ids. An empty list in means nothing to fix.
    /// </summary>
    Task<List<int>> FixAsync(IReadOnlyList<PayrollLeaveAdjustmentDto> adjustments);

    /// <summary>
    /// Step 3: one operation row per approved leave the run just worked into
    /// pay, numbered in the order of the ID list with a letter for each
    /// further leg and `Q` on the row pinning the deduction from last pay,
    /// so any one of them can be undone and repaired without changing the
    /// others.
    /// </summary>
    Task<List<int>> ProcessAsync(IReadOnlyList<PayrollLeaveAdjustmentDto> adjustments);

    /// <summary>
    /// Older writings, undone as they were
    /// written, for the part put back to the row's own pay item by the
    /// corrections side screen.
    /// </summary>
    Task<List<PayRunLeaveFixDto>> FixesAsync(DateTime start, DateTime end);

    /// <summary>
    /// Fix one operation by number: every writing that operation made goes,
    /// the part put back to the pay item the Base is paid as goes, and the
    /// rest is written again on the row's own pay item from that deduction
    /// pay.
    ///
    /// This change is approved by signing a person in.
    /// </summary>
    Task<int> UndoFixAsync(string operationId);
}
