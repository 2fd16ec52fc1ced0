using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Medication management. The board endpoints (GetPlaceBoard ... GetClientChart)
/// answer staff with their own place in hand: placeId is every endpoint's health field; a placeless caller gets
/// PlaceRequired, a foreign id PlaceNotFound, no second lookup surface. Client endpoints answer the clinical
/// permission (CanAccessClientClinical, the bedpan drawer's gate) before any body read.
/// </summary>
public interface IMedicationService
{
    /// <summary>Every move for one day, three tiers; five headers seeded; the two names. day null = today (Australia/Sydney).</summary>
    Task<PlaceBoardDto> GetPlaceBoardAsync(int placeId, DateTime? day);

    // ---- Visit entrance — dose move (defended set) ----

    Task<HouseWriteResultDto> RecordDoseAsync(int clientId, int lineId, RecordDoseRequest request);
    /// <summary>
    /// Like RecordDoseAsync, addressed by client and line, so the clinical permission on the client
    /// can be checked before the line is read.
    /// </summary>
    Task<HouseWriteResultDto> CheckLineAsync(int clientId, int lineId, CheckLineRequest request);
    /// <summary>
    /// Supply changes go through the same client-and-line address and the same HouseWriteResultDto
    /// as doses. A caller handles all board writes one way.
    /// </summary>
    Task<HouseWriteResultDto> RecordSupplyAsync(int clientId, int lineId, RecordSupplyRequest request);
    /// <summary>
    /// The chart for staff with the client in hand. GetClientChartForPharmacyAsync returns the same
    /// DTO through the clinical side.
    /// </summary>
    Task<ClientChartDto> GetClientChartAsync(int clientId);

    // ---- Clinical side, ward-change home ----

    /// <summary>CanAccessClientClinical — staff `", <i>name</i>"` / work `", <i>name</i>, <i>role</i>"`.</summary>
    Task<ClientChartDto> GetClientChartForPharmacyAsync(int clientId);
    /// <summary>
    /// Uses entryId, not lineId: the clinical side addresses a medicine entry, while the dose moves
    /// above address a line.
    /// </summary>
    Task<HouseWriteResultDto> ReviewMedicineAsync(int clientId, int entryId, ReviewMedicineRequest request);
    /// <summary>
    /// Same entry addressing and result shape as ReviewMedicineAsync; the request carries what
    /// marks the medicine critical.
    /// </summary>
    Task<HouseWriteResultDto> MarkMedicineCriticalAsync(int clientId, int entryId, MarkCriticalRequest request);

    /// <summary>Every checked med of every client here due today's shifts — the visit's own medicines tab, refresh-pulled by the visiting cards to the nearest 15 minutes.</summary>
    Task<VisitMedicinesDto> GetPlaceDueAsync(int placeId, DateTime from, DateTime to);
}
