/*
 * Declares the transport-card request calls, all keyed by an int request id. A user creates a
 * request, which can then be reviewed, given a card number and marked fulfilled. Lists can be
 * taken for all requests, optionally by status, for one user's requests, or for pending ones.
 */
namespace Raldalio.Application.Interfaces;

using Raldalio.Application.DTOs.TransportCardRequests;
using Raldalio.Core.Enums;

/// <summary>
/// Transport card request management service
/// </summary>
public interface ITransportCardRequestService
{
    Task<TransportCardRequestDetailDto?> GetTransportCardRequestByIdAsync(int requestId);
    Task<List<TransportCardRequestListDto>> GetAllTransportCardRequestsAsync(TransportCardRequestStatus? status = null);
    Task<List<TransportCardRequestListDto>> GetMyTransportCardRequestsAsync(int currentUserId);
    Task<List<TransportCardRequestListDto>> GetPendingTransportCardRequestsAsync();
    /// <summary>
    /// Returns the new request's int id, which every other call on this interface takes as
    /// requestId.
    /// </summary>
    Task<int> CreateTransportCardRequestAsync(CreateTransportCardRequestRequest request, int requestedByUserId);
    Task<bool> ReviewTransportCardRequestAsync(int requestId, ReviewTransportCardRequestRequest request, int reviewedByUserId);
    Task<bool> AssignCardNumberAsync(int requestId, AssignCardNumberRequest request, int assignedByUserId);
    Task<bool> MarkAsFulfilledAsync(int requestId, int fulfilledByUserId);
}
