using Raldalio.Application.DTOs.Impersonation;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// User impersonation functionality for support and testing purposes.
/// All methods require the current user to have the user management impersonation permission.
/// </summary>
public interface IImpersonationService
{
    /// <summary>
    /// Gets a list of users that the current user can impersonate.
    /// Excludes users with SystemAdmin role for security.
    /// All results are audit logged.
    /// </summary>
    /// <param name="sessionId">The user's session ID to verify permissions.</param>
    /// <param name="roleId">Optional role ID to filter users by role.</param>
    /// <returns>List of impersonatable users including their roles and businesses.</returns>
    /// <exception cref="ValraNix.Core.UnauthorizedException">User lacks impersonation permission.</exception>
    Task<List<ImpersonatableUserDto>> GetImpersonatableUsersAsync(Guid sessionId, int? roleId = null);

    /// <summary>
    /// Checks if the current user can impersonate a specific user.
    /// </summary>
    /// <param name="sessionId">The user's session ID.</param>
    /// <param name="targetUserId">The user to impersonate.</param>
    /// <returns>True if impersonation is allowed.</returns>
    Task<bool> CanImpersonateAsync(Guid sessionId, int targetUserId);

    /// <summary>
    /// Starts impersonating a specific user.
    /// The current user's session is modified to embody the target user.
    /// All actions while impersonating are audit logged with both user IDs.
    /// </summary>
    /// <param name="sessionId">The user's session ID.</param>
    /// <param name="targetUserId">The user to impersonate.</param>
    /// <param name="allowWrites">
    /// Whether the impersonated session may write anything. False by default: a session brought up to read what
    /// somebody else's workspace says must not also be able to alter it, so every destructive handler has to ask —
    /// BlockDestructiveDuringImpersonation in Raldalio 1/GeminiImpersonationDiagnostic.ashx.cs. An administrator who is
    /// correcting something on somebody's behalf names that explicitly.
    /// </param>
    /// <returns>Success response with original user info.</returns>
    /// <exception cref="ValraNix.Core.UnauthorizedException">User lacks impersonation permission.</exception>
    /// <exception cref="ValraNix.Core.ValidationException">Target user not found, is a system admin, or already impersonating.</exception>
    Task<StartImpersonationResponse> StartImpersonationAsync(Guid sessionId, int targetUserId, bool allowWrites = false);

    /// <summary>
    /// Stops the current impersonation session and restores original user.
    /// </summary>
    /// <param name="sessionId">The user's session ID.</param>
    /// <returns>Success response with original user restored.</returns>
    /// <exception cref="ValraNix.Core.ValidationException">Not currently impersonating.</exception>
    Task<StopImpersonationResponse> StopImpersonationAsync(Guid sessionId);

    /// <summary>
    /// Gets whether the current user is impersonating and target user info if so.
    /// </summary>
    /// <param name="sessionId">The user's session ID.</param>
    /// <returns>Impersonation status response.</returns>
    Task<ImpersonationStatusResponse> GetStatusAsync(Guid sessionId);

    /// <summary>
    /// Gets a list of available roles that can be impersonated.
    /// </summary>
    /// <param name="sessionId">The user's session ID.</param>
    /// <returns>List of impersonatable roles.</returns>
    Task<List<ImpersonatableRoleDto>> GetImpersonatableRolesAsync(Guid sessionId);

    /// <summary>
    /// Starts role impersonation - creates a virtual user with the selected role permissions.
    /// </summary>
    /// <param name="sessionId">The user's session ID.</param>
    /// <param name="roleId">The role ID to impersonate.</param>
    /// <returns>Response with role impersonation details.</returns>
    Task<StartRoleImpersonationResponse> StartRoleImpersonationAsync(Guid sessionId, int roleId);

    /// <summary>
    /// Stops role impersonation and restores original session.
    /// </summary>
    /// <param name="sessionId">The user's session ID.</param>
    /// <returns>Success response.</returns>
    Task<StopImpersonationResponse> StopRoleImpersonationAsync(Guid sessionId);

    /// <summary>
    /// Gets the current role impersonation status.
    /// </summary>
    /// <param name="sessionId">The user's session ID.</param>
    /// <returns>Role impersonation status response.</returns>
    Task<RoleImpersonationStatusResponse> GetRoleStatusAsync(Guid sessionId);
}
