using Raldalio.Application.DTOs.Manager;

namespace Raldalio.Application.Interfaces;

/// <summary>A user's reminder list on their own computer: no visibility values, no routing,
/// credentials or password needed; fresh each time they sign in.</summary>
public interface IPersonalReminderService
{
    /// <summary>
    /// Takes no user id. "Mine" is the signed-in user, worked out by the service.
    /// </summary>
    Task<List<PersonalReminderDto>> GetMineAsync();
    Task<PersonalReminderDto> AddAsync(AddPersonalReminderRequest request);
    /// <summary>
    /// Reuses the add request for updates, so an update supplies the whole reminder and not only
    /// the changed fields.
    /// </summary>
    Task<PersonalReminderDto> UpdateAsync(int id, AddPersonalReminderRequest request);
    /// <summary>Ticks done, and renews the day's it snoozed.</summary>
    Task<ReminderDoneDto> DoneAsync(int id);
    /// <summary>
    /// Returns whether a reminder was cleared. False covers an id that is not there.
    /// </summary>
    Task<bool> ClearAsync(int id);
}
