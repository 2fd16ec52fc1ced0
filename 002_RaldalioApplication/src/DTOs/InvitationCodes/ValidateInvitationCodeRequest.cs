/*
 * Carries an invitation code to validate together with a user account id.
 */
namespace Raldalio.Application.DTOs.InvitationCodes;

public record ValidateInvitationCodeRequest(
    string Code,
    Guid UserAccountId);
