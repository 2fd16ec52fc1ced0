using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Application.Interfaces;

/// <summary>Stage 77: a tick-off against the computer's work record for one pay
/// period, over visit kinds that one record simply does not bear on.
/// Doctrine 2024 §51.10.1 / §51.10.2.</summary>
public interface IPayComparisonService
{
    /// <summary>The running total for a period, oldest staff first.</summary>
    Task<PayComparisonDto> CompareAsync(DateTime? start);

    /// <summary>Where one staff's number comes from.</summary>
    Task<PayComparisonPersonDto> PersonAsync(int userId, DateTime? start);
}
