using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.Pharmacies;

namespace Raldalio.Application.Interfaces;

/// <summary>Back-office console page 3: recording what a pharmacy is told
/// about one of its clients.</summary>
public interface IPharmacyMedicinesService
{
    /// <summary>The labels a medicine entry carries. One pharmacy
    /// pastes a label on a bottle and types it here, nothing is
    /// vetted, and it is dispensed this way.</summary>
    Task<List<ChartLabelDto>> LabelsAsync(CancellationToken ct = default);

    /// <summary>
    /// Every medicine and prescription call here takes the client id as well as the entry id. That
    /// way an entry is always reached through the client it belongs to.
    /// </summary>
    Task<PharmacyMedicineResultDto> AddMedicineAsync(int clientId, AddMedicineRequest request,
        CancellationToken ct = default);
    Task<PharmacyMedicineResultDto> AddPrescriptionAsync(int clientId, AddPrescriptionRequest request,
        CancellationToken ct = default);
    Task<PharmacyMedicineResultDto> ReviewMedicineAsync(int clientId, int entryId,
        ReviewMedicineRequest request, CancellationToken ct = default);
    Task<PharmacyMedicineResultDto> EditMedicineAsync(int clientId, int entryId, EditMedicineRequest request,
        CancellationToken ct = default);
    /// <summary>
    /// This is the only read in the set that can return null. Callers must handle a prescription
    /// that does not exist or is not this client's.
    /// </summary>
    Task<PharmacyPrescriptionEditDto?> GetPrescriptionForEditAsync(int clientId, int prescriptionId,
        CancellationToken ct = default);
    /// <summary>
    /// Editing a prescription reuses AddPrescriptionRequest, so an edit sends the full prescription
    /// again.
    /// </summary>
    Task<PharmacyMedicineResultDto> EditPrescriptionAsync(int clientId, int prescriptionId,
        AddPrescriptionRequest request, CancellationToken ct = default);
    /// <summary>
    /// Ending and checking a prescription each take their own request type. Both return the same
    /// result type as the add and edit calls.
    /// </summary>
    Task<PharmacyMedicineResultDto> EndPrescriptionAsync(int clientId, int prescriptionId,
        EndPrescriptionRequest request, CancellationToken ct = default);
    Task<PharmacyMedicineResultDto> CheckPrescriptionAsync(int clientId, int prescriptionId,
        CheckPrescriptionRequest request, CancellationToken ct = default);
}
