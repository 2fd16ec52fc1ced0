namespace Raldalio.Core.Payroll;

/// <summary>One balance's walk — the accrued lines it counted, the entitlement it`s holding, and the
/// conclusion it reached, folded into a single result per type.</summary>
public sealed record RecalcChange(LeaveBalanceType Type, double Accrued, double Entitled, string Description, IReadOnlyList<string> Why, RecalcState State = RecalcState.Ready, DateTime? Holiday = null);

/// <summary>A holiday that had to be worked this run — taken off at the seat, or a cover recorded.</summary>
public sealed record HolidayWorked(DateTime Holiday, string Name, HolidayFinding Finding, string Evidence);
