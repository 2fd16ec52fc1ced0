namespace Raldalio.Application.Interfaces;

/// <summary>
/// The tenant's calendar of public holidays (filed once at setup, in Settings →
/// Calendar). No cache: a lookup is one primary-key probe.
/// </summary>
public interface IPublicHolidayService
{
    /// <summary>Whether the date is a holiday, and which one.</summary>
    Task<(bool IsHoliday, string Name)> IsPublicHolidayAsync(DateTime date);

    /// <summary>The holidays within [from, to], inclusive, ordered by date.</summary>
    Task<List<PublicHolidayDto>> GetPublicHolidaysAsync(DateTime fromDate, DateTime toDate);
}
