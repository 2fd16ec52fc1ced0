/*
 * Holds a validation outcome as a flag, message and error code, with optional tenant, user type,
 * role, expiry and required-email details.
 */
namespace Raldalio.Application.DTOs.InvitationCodes;

public record ValidateInvitationCodeResponse(
    bool Valid,
    string Message,
    string ErrorCode,
    Guid? TenantId,
    string? TenantName,
    string? UserType,
    string? RoleName,
    DateTime? ExpiresAt,
    string? RequiredEmail,
    bool HasGooglePlaces = false
);
