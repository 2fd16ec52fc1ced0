/*
 * Declares the membership-request calls: a requester creates a request and gets back its Guid id;
 * that id is then used to fetch, approve, deny or cancel it. Each action names the acting user.
 * Denial requires a reason, while approval notes are optional.
 */
using Raldalio.Application.DTOs.Teams;

namespace Raldalio.Application.Interfaces;

public interface ITeamMembershipRequestService
{
    Task<Guid> CreateRequestAsync(CreateMembershipRequestDto request, int requesterId);
    Task<List<MembershipRequestListDto>> GetMyRequestsAsync(int userId);
    Task<List<MembershipRequestListDto>> GetPendingApprovalsAsync(int userId);
    Task<MembershipRequestDetailDto?> GetRequestByIdAsync(Guid requestId);
    Task ApproveRequestAsync(Guid requestId, int approverId, string? approvalNotes = null);
    Task DenyRequestAsync(Guid requestId, int denierId, string denialReason);
    Task CancelRequestAsync(Guid requestId, int cancellerId);
    Task<MembershipRequestStatsDto> GetRequestStatsAsync(int userId);
}
