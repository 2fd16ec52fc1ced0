using Raldalio.Application.DTOs.PublicHolidays;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The one calendar every holiday-dependent feature reads from through <see cref="IPublicHolidayService"/>, and the
/// page that administers it. The eight mandated days are Australian fact and written in by code on their federal
/// schedule — see <c>HolidayCalendarSeeding.SeedForYearAsync</c> — so <see cref="PublicHoliday.IsAdministered"/> and
/// the <c>AU-All</c> jurisdiction the calendar page lets somebody type are two different things.
/// </summary>
public interface IHolidayCalendarService
{
    /// <summary>
    /// Every year the administrator could have authored — see <see cref="HolidayCalendarDto.Years"/> for why that is
    /// not the same as "every year the register has a row for".
    /// </summary>
    Task<HolidayCalendarDto> GetAsync();

    /// <summary>
    /// Writes in whatever the national schedule has gained since this tenant last read it. Not data
    /// it finds — data it is told, because no website lists a date this far ahead.
    /// </summary>
    Task<HolidayCalendarWriteResultDto> AddMissingAsync();

    /// <summary>
    /// Adds a holiday that belongs to this tenant only. Rows written from the national schedule are
    /// never made through here.
    /// </summary>
    Task<HolidayCalendarWriteResultDto> AddOwnAsync(SaveOwnHolidayRequest request);

    /// <summary>
    /// Edits a tenant-added holiday. Only rows somebody added can be reached, the same rule as
    /// RemoveOwnAsync.
    /// </summary>
    Task<HolidayCalendarWriteResultDto> EditOwnAsync(int id, SaveOwnHolidayRequest request);

    /// <summary>
    /// Taking one out actually takes it out — a row belongs either to the schedule or to one tenant, so this can only
    /// ever reach a row somebody added.
    /// </summary>
    Task<HolidayCalendarWriteResultDto> RemoveOwnAsync(int id);
}
