namespace Raldalio.Application.Interfaces;

using Raldalio.Application.DTOs.Users;

/// <summary>
/// Staff Alert management — runtime data, tenant-scoped, no DML
/// triggers. Add and Remove only, never edit in place.
/// </summary>
public interface IUserAlertService
{
    /// <summary>Live Staff Alerts for one staff member, in sort order.</summary>
    Task<List<UserAlertDto>> GetAlertsAsync(int userId);

    /// <summary>
    /// Applies one save: marks each listed alert removed (recorded with the reason it
    /// was given) and adds the new ones, recording who entered each and when. Returns
    /// the refreshed list.
    /// </summary>
    Task<List<UserAlertDto>> UpdateAlertsAsync(int userId, UpdateUserAlertsRequest request);
}
