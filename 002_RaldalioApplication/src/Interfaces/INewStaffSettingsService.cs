using Raldalio.Application.DTOs.Access;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The two numbers a manager tunes when new staff is added
/// (modules model → Access & Permissions): how many dials on the
/// shared tree, and how long the dialled sheet stands before re-keying.
/// </summary>
public interface INewStaffSettingsService
{
    /// <summary>
    /// Reads the two numbers; the same DTO comes back from the save.
    /// </summary>
    Task<NewStaffSettingsDto> GetAsync(CancellationToken ct = default);
    /// <summary>
    /// Saves both settings and returns what was stored, so the page shows the saved values rather
    /// than its own copy.
    /// </summary>
    Task<NewStaffSettingsDto> SaveAsync(UpdateNewStaffSettingsRequest request, CancellationToken ct = default);
}
