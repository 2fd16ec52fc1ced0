namespace Raldalio.Application.DTOs.InvitationCodes;

using System;

/// <summary>
/// Response after completing a self-serve registration with an invitation code.
/// </summary>
/// <param name="IsSuccess">Whether the registration was successful.</param>
/// <param name="UserId">Newly created User ID.</param>
/// <param name="UserAccountId">Newly created UserAccount ID.</param>
/// <param name="TenantId">Tenant ID associated with the registration.</param>
/// <param name="SessionId">Session ID for immediate login.</param>
/// <param name="Message">Success or error message.</param>
/// <param name="ErrorCode">Error code if registration failed.</param>
/// <param name="PendingApproval">True when the registration requires approval before login.</param>
public record CompleteRegistrationResponse(
    bool IsSuccess,
    int? UserId,
    Guid? UserAccountId,
    Guid? TenantId,
    Guid? SessionId,
    string Message,
    string? ErrorCode,
    bool PendingApproval = false
);

/// <summary>
/// Request to create a new invitation code.
/// </summary>
/// <param name="TenantUserId">The TenantUser ID that this code references/associates with.</param>
/// <param name="ExpiresInDays">Optional expiration window in days.</param>
public record CreateInvitationCodeRequest(int TenantUserId, int? ExpiresInDays);
