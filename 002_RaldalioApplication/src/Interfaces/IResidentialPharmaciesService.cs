/*
 * Declares the contract for pharmacy work: a centre view, waiting requests that are approved or
 * declined, pharmacy people set active or inactive, pharmacies created and updated, and clients
 * assigned and ended. Every method takes an optional CancellationToken, and every write returns
 * PharmacyWriteResultDto.
 */
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Manager;

namespace Raldalio.Application.Interfaces;

public interface IResidentialPharmaciesService
{
    Task<PharmaciesCentreDto> GetCentreAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns int? rather than int, so callers must handle null as a case separate from zero.
    /// </summary>
    Task<int?> WaitingRequestsAsync(CancellationToken ct = default);

    Task<List<ManagerToDoListRowDto>> ToDoListRowsAsync(CancellationToken ct = default);

    Task<PharmacyWriteResultDto> ApproveAsync(int requestId, CancellationToken ct = default);

    /// <summary>
    /// Approval takes only the request id, while declining also takes a PharmacyDeclineRequest
    /// body.
    /// </summary>
    Task<PharmacyWriteResultDto> DeclineAsync(int requestId, PharmacyDeclineRequest request,
        CancellationToken ct = default);

    Task<PharmacyWriteResultDto> SetActiveAsync(int personId, PharmacyPersonActiveRequest request,
        CancellationToken ct = default);

    Task<PharmacyWriteResultDto> CreateAsync(PharmacySaveRequest request, CancellationToken ct = default);

    Task<PharmacyWriteResultDto> UpdateAsync(int pharmacyId, PharmacySaveRequest request,
        CancellationToken ct = default);

    Task<PharmacyWriteResultDto> AssignClientAsync(PharmacyAssignClientRequest request,
        CancellationToken ct = default);

    /// <summary>
    /// Ending is keyed by a scopeId, while AssignClientAsync takes only a request body.
    /// </summary>
    Task<PharmacyWriteResultDto> EndClientAsync(int scopeId, CancellationToken ct = default);
}
