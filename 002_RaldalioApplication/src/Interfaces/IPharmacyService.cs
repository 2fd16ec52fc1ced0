using Raldalio.Application.DTOs.Pharmacies;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Back-office management of pharmacy organisations, their staff and their client links. The
/// console-facing reads are on the IPharmacy*Service interfaces.
/// </summary>
public interface IPharmacyService
{
    // Pharmacy Organisations
    Task<List<PharmacyOrganizationDto>> GetPharmacyOrganizationsAsync(bool includeInactive = false);
    /// <summary>
    /// Returns null for an unknown id, whereas the create and update calls always return an
    /// organisation.
    /// </summary>
    Task<PharmacyOrganizationDto?> GetPharmacyOrganizationByIdAsync(int id);
    Task<PharmacyOrganizationDto> CreatePharmacyOrganizationAsync(CreatePharmacyOrganizationRequest request);
    Task<PharmacyOrganizationDto> UpdatePharmacyOrganizationAsync(int id, UpdatePharmacyOrganizationRequest request);
    /// <summary>
    /// With includeInactive on the list reads, an inactive organisation can still be listed when
    /// asked for.
    /// </summary>
    Task DeletePharmacyOrganizationAsync(int id);

    // Pharmacy Staff
    Task<List<PharmacyStaffDto>> GetPharmacyStaffAsync(int pharmacyOrganizationId);

    // Pharmacy Client Assignments
    Task<List<PharmacyClientAssignmentDto>> GetPharmacyClientAssignmentsAsync(int pharmacyOrganizationId, bool includeInactive = false);
    /// <summary>Refused where the client has open
    /// appointments with anyone beyond the pharmacies they authorised,
    /// and nobody else may be shared with at all; 'ConsentPending' wherever
    /// the link has not been signed.</summary>
    Task<PharmacyClientAssignmentDto> SavePharmacyClientAssignmentAsync(int id, SavePharmacyClientAssignmentRequest request);
    /// <summary>
    /// Takes the assignment's id, not the client's or the pharmacy's.
    /// </summary>
    Task RemovePharmacyClientAssignmentAsync(int id);
    /// <summary>
    /// Keyed by the pharmacy user's id, not the organisation's id.
    /// </summary>
    Task<List<PharmacyClientAssignmentDto>> GetMyClientsAsync(int pharmacyUserId);
}
