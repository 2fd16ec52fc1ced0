using Raldalio.Application.DTOs.Community;

namespace Raldalio.Application.Interfaces.Community;

/// <summary>The sign-in management surface: list clients, issue a sign-in,
/// reset a sign-in, and turn sign-in access on or off. These sit on the staff
/// Community chrome and are gated by CommunityCapabilities.StaffUse; they never
/// give back a password except to show it once at issue or reset.</summary>
public interface ICommunityLoginService
{
    /// <summary>
    /// A null or empty search lists every client this viewer may manage.
    /// </summary>
    Task<List<CommunityClientLoginRowDto>> ListClientsAsync(string? search);
    /// <summary>
    /// Issue and reset are the only calls whose result may carry the password, and only that once.
    /// </summary>
    Task<CommunityLoginResultDto> CreateLoginAsync(int userId);
    Task<CommunityLoginResultDto> ResetPasswordAsync(int userId);
    /// <summary>
    /// This turns access on or off without deleting the sign-in, so it can be restored later.
    /// </summary>
    Task<CommunityResultDto> SetSignInActiveAsync(int userId, bool active);
}
