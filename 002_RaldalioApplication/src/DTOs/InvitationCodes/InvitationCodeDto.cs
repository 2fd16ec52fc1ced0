/*
 * Positional record describing one invitation code with its invitee, creator, timestamps and
 * status text; UsedAt and UsedByEmail may be null.
 */
namespace Raldalio.Application.DTOs.InvitationCodes;

public record InvitationCodeDto(
    Guid InvitationCodeId,
    string Code,
    int TenantUserId,
    string UserFullName,
    string UserEmail,
    string UserType,
    string RoleName,
    string CreatedByName,
    DateTime CreatedAt,
    DateTime? ExpiresAt,
    DateTime? UsedAt,
    string? UsedByEmail,
    string Status);
