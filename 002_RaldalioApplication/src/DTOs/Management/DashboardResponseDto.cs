using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Application.DTOs.Management;

/// <summary>The office dashboard's payroll figures that the payroll cards share (GetDashboardAsync).</summary>
public sealed record DashboardResponseDto
{
    /// <summary>Shifts that have waited more than a day to be paid.</summary>
    public int ClaimChases { get; init; }

    /// <summary>Days at or above capacity in the last week.</summary>
    public int CapacityDays { get; init; }

    /// <summary>The staff leave balances the balances card watches.</summary>
    public LeaveBalancesDto? LeaveBalances { get; init; }
}
