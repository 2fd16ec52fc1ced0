using Raldalio.Application.DTOs.Services;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service documents DTO service interface
/// Defines all operations for managing service documents (service agreements) within service lines
/// </summary>
public interface IServiceDocumentService
{
    /// <summary>
    /// Get all documents for a service line
    /// </summary>
    Task<List<ServiceDocumentListDto>> GetDocumentsForServiceLineAsync(int serviceLineId);

    /// <summary>
    /// Get a single service document by ID with full details
    /// </summary>
    Task<ServiceDocumentDetailDto> GetDocumentByIdAsync(int id);

    /// <summary>
    /// Create a new service document
    /// </summary>
    Task<int> CreateDocumentAsync(CreateServiceDocumentRequest request);

    /// <summary>
    /// Update an existing service document
    /// </summary>
    Task UpdateDocumentAsync(int id, UpdateServiceDocumentRequest request);

    /// <summary>
    /// Reissue a service agreement and move it to a new provider.
    /// </summary>
    Task<ReissueMoveResultDto> ReissueAndMoveAsync(int id, ReissueMoveRequest request);

    /// <summary>
    /// Delete a service document, returning which screen should open next.
    /// </summary>
    Task<ServiceDocumentDeletion> DeleteDocumentAsync(int id);

    /// <summary>
    /// The agreement in effect now on a line, or null when none is in effect.
    /// </summary>
    Task<ServiceDocumentDetailDto?> GetCurrentDocumentAsync(int serviceLineId);

    /// <summary>
    /// The template an agreement on this line starts from.
    /// </summary>
    Task<RenewalTemplateDto> GetRenewalTemplateAsync(int serviceLineId);

    /// <summary>
    /// The rate card a residential agreement draws its rates from, as in force
    /// on <paramref name="day"/>.
    /// </summary>
    Task<ResidentialRateCardDto> GetResidentialRatesAsync(int serviceLineId, DateTime day,
        int? documentId = null);

    /// <summary>
    /// Whether a client has any service agreement active today.
    /// </summary>
    Task<bool> ClientHasActiveDocumentAsync(int serviceClientId);
}
