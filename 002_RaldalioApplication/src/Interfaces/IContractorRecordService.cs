using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Amending a contractor's organisation and contact details.
/// </summary>
public interface IContractorRecordService
{
    /// <summary>Amends a contractor's organisation details.</summary>
    Task<string?> UpdateIdentityAsync(int contractorId, UpdateContractorIdentityRequest request);

    /// <summary>Amends a contractor's contact details.</summary>
    Task<string?> UpdateContactAsync(int contractorId, UpdateContractorContactRequest request);
}
