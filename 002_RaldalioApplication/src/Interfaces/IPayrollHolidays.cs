using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Application.Interfaces;

/// <summary>The set-aside screen: what was paid the day off, and
/// whether paying it stands.</summary>
public interface IPayrollHolidays
{
    /// <summary>Shifts with the Day Off flag inside the
    /// Public Holiday Window: each with the day it landed on, whether the
    /// worker's agreement pays it, and the hours the flag puts
    /// aside whether paid or not.</summary>
    Task<PayrollHolidaysDto> PublicHolidaysAsync();

    /// <summary>Stamps each paid one paid to stand, or
    /// back off standing.</summary>
    Task<PayrollHolidayDecideResultDto> DecidePublicHolidaysAsync(PayrollHolidayDecideRequest request);
}
