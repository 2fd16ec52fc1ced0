/*
 * Positional record of one usage attempt: account, time, IP address, success flag and optional
 * failure reason.
 */
namespace Raldalio.Application.DTOs.InvitationCodes;

public record InvitationCodeUsageDto(
    Guid UserAccountId,
    string? UserName,
    string? UserEmail,
    DateTime UsedAt,
    string? IpAddress,
    bool Success,
    string? FailureReason);
