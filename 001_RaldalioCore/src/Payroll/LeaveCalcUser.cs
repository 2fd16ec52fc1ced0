/*
 * Holds init-only inputs about one staff member for a leave calculation. Strings default to empty
 * and both lists to empty arrays, so unset members are never null.
 */
namespace Raldalio.Core.Payroll;

/// <summary>A staff member as the leave calculation reads them.</summary>
public sealed class LeaveCalcUser
{
    public int Id { get; init; }
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public DateTime? EmploymentStartDate { get; init; }
    public bool IsSalary { get; init; }
    public float FourWeekAverage { get; init; }
    public float AvailableHours { get; init; }
    public IReadOnlyList<LeaveCalcBalance> LeaveBalances { get; init; } = [];
    public IReadOnlyList<LeaveSpan> UnpaidLeave { get; init; } = [];
}
