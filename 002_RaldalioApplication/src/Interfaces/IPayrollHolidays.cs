using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Application.Interfaces;

/// <summary>Stage 83's set-aside screen: what was paid the day off, and
/// whether paying it stands. Doctrine 2024 §51.1.5.</summary>
public interface IPayrollHolidays
{
    /// <summary>Shifts with the Day Off flag (doctrine 2024 §51.1.4) inside the
    /// Public Holiday Window: each with the day it landed on, whether the
    /// worker's agreement pays it (§51.1.5.1), and the hours the flag puts
    /// aside whether paid or not (§51.1.5.2).</summary>
    Task<PayrollHolidaysDto> PublicHolidaysAsync();

    /// <summary>Doctrine 2024 §51.1.5.3: stamps each paid one paid to stand, or
    /// back off standing.</summary>
    Task<PayrollHolidayDecideResultDto> DecidePublicHolidaysAsync(PayrollHolidayDecideRequest request);
}
