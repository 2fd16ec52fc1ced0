using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Application.Interfaces;

/// <summary>A tick-off against the computer's work record for one pay
/// period, over visit kinds that one record simply does not bear on.</summary>
public interface IPayComparisonService
{
    /// <summary>The running total for a period, oldest staff first.</summary>
    Task<PayComparisonDto> CompareAsync(DateTime? start);

    /// <summary>Where one staff's number comes from.</summary>
    Task<PayComparisonPersonDto> PersonAsync(int userId, DateTime? start);
}
