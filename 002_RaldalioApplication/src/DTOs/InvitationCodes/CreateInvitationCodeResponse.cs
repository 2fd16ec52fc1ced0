/*
 * Positional record pairing a new invitation code and link with tenant, role and invitee;
 * ExpiresAt may be null.
 */
namespace Raldalio.Application.DTOs.InvitationCodes;

public record CreateInvitationCodeResponse(
    Guid InvitationCodeId,
    string Code,
    string InvitationLink,
    string TenantName,
    string UserType,
    string RoleName,
    string UserFullName,
    string UserEmail,
    DateTime? ExpiresAt,
    DateTime CreatedAt);
