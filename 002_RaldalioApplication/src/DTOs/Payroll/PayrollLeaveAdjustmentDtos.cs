namespace Raldalio.Application.DTOs.Payroll;

using Raldalio.Core.Payroll;

/// <summary>The period to calculate leave adjustments for, and the balances the leader agreed to use accrued leave from.</summary>
public class CalculateLeaveAdjustmentsRequest
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    /// <summary>
    /// Only the balances listed here may use accrued leave. An empty list agrees to none.
    /// </summary>
    public List<UseAccruedLeave> UseAccrued { get; set; } = new();
}

/// <summary>One balance the leader may agree to use: the ticked checkbox, and the note beside it.</summary>
public class UseAccruedLeave
{
    public int LeaveBalanceId { get; set; }
    public string Note { get; set; } = "";
}

public class UpdateLeaveAdjustmentsRequest
{
    public List<PayrollLeaveAdjustmentDto> Adjustments { get; set; } = new();
}

/// <summary>One leave adjustment: the staff member's balance at the period start, the
/// adjustments made, and the balance at its end.</summary>
public class PayrollLeaveAdjustmentDto
{
    public int Id { get; set; }
    public int LeaveBalanceId { get; set; }
    public LeaveBalanceType Type { get; set; }
    public DateTime LastUpdated { get; set; }
    public DateTime UpdatedTo { get; set; }
    public DateTime DateAdjusted { get; set; }
    public double AccruedOpeningBalance { get; set; }
    public double EarnedOpeningBalance { get; set; }
    public double AccruedAdjustment { get; set; }
    public double EarnedAdjustment { get; set; }
    public string? Description { get; set; }
    public double AccruedClosingBalance { get; set; }
    public double EarnedClosingBalance { get; set; }
    /// <summary>
    /// Set where the balance cannot cover the leave. Without UseAccrued, that leave is not paid as
    /// paid leave.
    /// </summary>
    public bool NotEnoughLeave { get; set; }
    public bool UseAccrued { get; set; }
    public bool Entitlement { get; set; }
    public bool ManualAdjustment { get; set; }
    /// <summary>
    /// Whether saving this adjustment also moves the balance's LastUpdated forward.
    /// </summary>
    public bool UpdateLastUpdated { get; set; }
    public string? FullName { get; set; }
    public int UserId { get; set; }
}

/// <summary>The leave fixes the fortnight's run made: who they were made for, what
/// they changed, and whether the user has since undone them.</summary>
public class PayRunLeaveFixDto
{
    /// <summary>The id of the operation that processed the leave.</summary>
    public string OperationId { get; set; } = "";
    public DateTime At { get; set; }
    public string? ByName { get; set; }
    public List<string> People { get; set; } = new();
    /// <summary>Display rows, one per change.</summary>
    public List<string> Lines { get; set; } = new();
    public int Changed { get; set; }
    /// <summary>Whole days split off into a separate leave line.</summary>
    public int SplitOff { get; set; }
    public DateTime? UndoneAt { get; set; }
    /// <summary>Why the undo would be refused, in words ready to show.</summary>
    public string? Blocked { get; set; }
}

public class UndoLeaveFixRequest
{
    /// <summary>The fix's operation id, from the panel's own read.</summary>
    public string OperationId { get; set; } = "";
}
