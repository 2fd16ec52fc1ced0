using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.InvitationCodes;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service interface for Family and Service Provider invitation code management.
/// Handles generation, validation, redemption, and lifecycle of invitation codes.
/// Staff do NOT use invitation codes — they use standard authentication.
/// </summary>
public interface IInvitationCodeService
{
    /// <summary>
    /// Generate a new invitation code for Family or Service Provider registration.
    /// </summary>
    Task<CreateInvitationCodeResponse> GenerateCodeAsync(
        Guid tenantId,
        Guid createdBy,
        CreateInvitationCodeRequest request);

    /// <summary>
    /// Validate an invitation code for registration.
    /// Returns masked org info and visual identity for pre-populating the registration form.
    /// </summary>
    Task<ValidateInvitationCodeResponse> ValidateCodeAsync(
        ValidateInvitationCodeRequest request);

    /// <summary>
    /// Complete registration: create account, link UserType records, redeem code.
    /// All within a single database transaction.
    /// </summary>
    Task<CompleteRegistrationResponse> CompleteRegistrationAsync(
        Guid userAccountId,
        CompleteRegistrationRequest request,
        string ipAddress,
        string userAgent);

    /// <summary>
    /// List invitation codes for a tenant. Optional filters: status, userType.
    /// </summary>
    Task<List<InvitationCodeDto>> ListCodesAsync(
        Guid tenantId,
        string? status = null,
        string? userType = null);

    /// <summary>
    /// Get usage history (redemptions) for an invitation code.
    /// </summary>
    Task<List<InvitationCodeUsageDto>> GetUsageHistoryAsync(Guid invitationCodeId);

    /// <summary>
    /// Deactivate an invitation code. Sets status to "deactivated".
    /// </summary>
    Task DeactivateCodeAsync(Guid invitationCodeId);
    /// <summary>
    /// Looks up by the raw code string rather than an id, so a caller can ask for registration
    /// options before any account or code record is in hand.
    /// </summary>
    Task<RegistrationOptionsDto> GetRegistrationOptionsAsync(string code);

    /// <summary>
    /// Keyed by the user account Guid, the same identity CompleteRegistrationAsync takes, not by
    /// tenant or code.
    /// </summary>
    Task<PendingActivationStatusDto> GetPendingActivationStatusAsync(Guid userAccountId);
}
