using Raldalio.Application.DTOs.Access;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Who in the agency has access to Raldalio, at what level, and
/// whether that access is currently in use.
/// </summary>
public interface IAccessManagementService
{
    /// <summary>
    /// The whole list, every person and the logins held against them.
    /// </summary>
    Task<List<AccessUserDto>> GetAccessUsersAsync();

    /// <summary>
    /// Changes a login's own settings. Every part of the request is optional.
    /// </summary>
    Task<bool> UpdateLoginAsync(int userId, UpdateAccessLoginRequest request);

    /// <summary>
    /// Starts a password reset for the person.
    /// </summary>
    Task<ResetPasswordResultDto> ResetPasswordAsync(int userId);

    /// <summary>
    /// With sendCode left at true, a set-up code is sent as part of making sure the login exists.
    /// </summary>
    Task<LoginGiven> EnsureLoginAsync(int userId, string? noEmail, bool sendCode = true);

    Task<string?> SendSetUpCodeAsync(int userId);

    Task NoteResetSentAsync(int userId, bool byText);

    Task<string> IssueSharedPasswordAsync(int userId);

    Task TakeLoginAsync(int userId);

    Task<Dictionary<int, string>> SignInNamesAsync(IReadOnlyCollection<int> userIds);

    Task<HashSet<int>> LoginsOnAsync(IReadOnlyCollection<int> userIds);

    Task<PhoneAccessChange> SetPhoneAccessAsync(int userId, bool on);

    /// <summary>
    /// Returns null when no limit was set, otherwise a pair of numbers as reported by the
    /// implementation.
    /// </summary>
    Task<(int, int)?> SetPhoneLimitAsync(int userId, int limit);

    Task<bool?> SetSimplePinAsync(int userId, bool on);

    Task<List<AccessPhoneDto>> GetPhonesAsync(int userId);

    Task<AccessPhoneDto?> RemovePhoneAsync(int userId, Guid phoneId);

    Task<(AccessPhoneDto, bool)?> SetWorkPhoneAsync(int userId, Guid phoneId, bool workPhone);

    Task<List<AccessMobileSessionDto>> GetMobileSessionsAsync();

    Task<ActiveSessionOwner?> GetActiveSessionOwnerAsync(Guid sessionId);

    Task<int?> RevokeSessionAsync(Guid sessionId, RevokeSessionRequest request, int revokedByUserId);

    /// <summary>
    /// The default returns null, so callers must treat a missing sign-in account as normal.
    /// </summary>
    Task<Guid?> SignInAccountIdAsync(int userId) => Task.FromResult<Guid?>(null);
}
