using Raldalio.Application.DTOs.ProfileChangeRequests;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service interface for Profile Change Request management.
/// </summary>
public interface IProfileChangeRequestService
{
    /// <summary>
    /// Get a profile change request by ID with full details.
    /// </summary>
    Task<ProfileChangeRequestDetailDto?> GetRequestByIdAsync(int requestId);

    /// <summary>
    /// Get all profile change requests with optional filtering.
    /// </summary>
    Task<List<ProfileChangeRequestListDto>> GetAllRequestsAsync(
        ProfileChangeCategory? category = null,
        FormState? state = null);

    /// <summary>
    /// Get all profile change requests submitted by a specific user.
    /// </summary>
    Task<List<ProfileChangeRequestListDto>> GetMyRequestsAsync(int userId);

    /// <summary>
    /// Create a new profile change request. ClientName is resolved server-side from the
    /// service client (and inert unless the whittled side is built).
    /// </summary>
    Task<int> CreateRequestAsync(
        CreateProfileChangeRequestRequest request,
        int userId,
        int? clientId = null);

    /// <summary>
    /// Update an existing profile change request (only allowed for Drafts).
    /// </summary>
    Task<bool> UpdateRequestAsync(
        int requestId,
        UpdateProfileChangeRequestRequest request,
        int userId);

    /// <summary>
    /// Submit a draft profile change request for manager approval.
    /// </summary>
    Task<bool> SubmitRequestAsync(int requestId, int userId);

    /// <summary>
    /// Approve or reject a profile change request (manager only).
    /// </summary>
    Task<bool> ApproveOrRejectRequestAsync(
        int requestId,
        ApproveProfileChangeRequest request,
        int managerId);

    /// <summary>
    /// Delete a profile change request (only allowed for Drafts and rejections).
    /// </summary>
    Task<bool> DeleteRequestAsync(int requestId, int userId);
}
