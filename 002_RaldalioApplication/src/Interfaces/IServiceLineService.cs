using Raldalio.Application.DTOs.Services;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service lines DTO service interface
/// Defines all operations for managing service lines with proper DTO mapping
/// </summary>
public interface IServiceLineService
{
    /// <summary>
    /// Get all service lines for a specific service client
    /// </summary>
    Task<List<ServiceLineListDto>> GetServiceLinesForClientAsync(int serviceClientId);

    /// <summary>
    /// Get a single service line by ID with full details
    /// </summary>
    Task<ServiceLineDetailDto> GetServiceLineByIdAsync(int id);

    /// <summary>
    /// Create a new service line
    /// </summary>
    Task<int> CreateServiceLineAsync(CreateServiceLineRequest request);

    /// <summary>
    /// The NASC lookup.
    /// </summary>
    Task<List<NascOptionDto>> GetNascsAsync();

    /// <summary>
    /// Update an existing service line
    /// </summary>
    Task UpdateServiceLineAsync(int id, UpdateServiceLineRequest request);

    /// <summary>
    /// Delete a service line
    /// </summary>
    Task DeleteServiceLineAsync(int id);

    /// <summary>
    /// Get all service lines for a tenant.
    /// <paramref name="scope"/> narrows the read to the named clients.
    /// </summary>
    Task<List<ServiceLineListDto>> GetAllServiceLinesAsync(ClientScope? scope = null);

    /// <summary>
    /// Get active service lines (dates valid), optionally filtered by client.
    /// <paramref name="scope"/> further narrows the read to the named clients.
    /// </summary>
    Task<List<ServiceLineListDto>> GetActiveServiceLinesAsync(int? serviceClientId = null,
        ClientScope? scope = null);

    /// <summary>
    /// Get service lines expiring within the specified number of days.
    /// <paramref name="scope"/> narrows the read to the named clients.
    /// </summary>
    Task<List<ServiceLineListDto>> GetExpiringServiceLinesAsync(int daysUntilExpiry = 30,
        ClientScope? scope = null);

    /// <summary>
    /// Get service lines with exits entered but not yet applied.
    /// <paramref name="scope"/> narrows the read to the named clients.
    /// </summary>
    Task<List<ServiceLineListDto>> GetPendingExitsAsync(ClientScope? scope = null);

    // ── Holds ─────────────────────────────────────────────────────────────────

    /// <summary>
    /// Place a hold on a service line. Returns the number of rows written.
    /// </summary>
    Task<int> PlaceHoldAsync(int serviceLineId, PlaceHoldRequest request);

    /// <summary>
    /// A client coming off hold.
    /// </summary>
    Task ResumeAsync(int serviceLineId, ResumeServiceRequest request);

    /// <summary>
    /// Every hold on a line, with the state each is in.
    /// </summary>
    Task<List<ServiceLineHoldDto>> GetHoldsAsync(int serviceLineId);

    /// <summary>
    /// A manager approving a pending exit on a line.
    /// </summary>
    Task<ApprovedExitDto> ApproveExitAsync(int serviceLineId,
        ApproveExitRequest? request = null);

    /// <summary>
    /// A manager declining an exit recorded on a line.
    /// </summary>
    Task<DeclinedExitDto> DeclineExitAsync(int serviceLineId, DeclineExitRequest request);

    /// <summary>
    /// A filled-in exit mail for a line, ready to send.
    /// </summary>
    Task<ExitMailDraftDto> GetExitMailDraftAsync(int serviceLineId);
}
