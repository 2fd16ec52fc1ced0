/*
 * Declares the application-layer contract for residential houses and the sites that group them. It
 * covers rooms and resident placements, absences, staffing, notes, briefings, the house fund,
 * property, maintenance, utilities, tradesmen and safety records. Reads return purpose-built DTOs,
 * while every write method shown returns HouseWriteResultDto, so callers handle one result shape
 * for any change. House-scoped methods take the house id first and then any child ids down the
 * chain, as in CorrectCompletionAsync(houseId, taskId, completionId, request). Unlike the pharmacy
 * and screen metric contracts, no method here takes a CancellationToken.
 */
using Raldalio.Application.DTOs.ResidentialHouses;

namespace Raldalio.Application.Interfaces;

public interface IResidentialHouseService
{
    // ---- Centre -----------------------------------------------------------

    Task<bool> OpensCentreAsync();

    /// <summary>
    /// Takes no id, so nothing in the call narrows the centre view to one house or site.
    /// </summary>
    Task<HousesCentreDto> GetCentreAsync();

    // ---- The house and its header pages -----------------------------------

    Task<HouseDto> GetHouseAsync(int houseId);
    Task<List<HouseHistoryRowDto>> GetHistoryAsync(int houseId);
    /// <summary>
    /// Resident and staff searches are scoped to a house and filtered by the free-text q, returning
    /// HouseCandidateDto; the leader and manager searches return the plainer HousePersonDto.
    /// </summary>
    Task<List<HouseCandidateDto>> ResidentCandidatesAsync(int houseId, string q);
    Task<List<HouseCandidateDto>> StaffCandidatesAsync(int houseId, string q);
    /// <summary>
    /// Leader search takes no house or site argument, while manager search is narrowed by siteId,
    /// so the two draw on different scopes.
    /// </summary>
    Task<List<HousePersonDto>> LeaderCandidatesAsync(string q);
    Task<List<HousePersonDto>> ManagerCandidatesAsync(int siteId, string q);

    /// <summary>
    /// Create and save share SaveHouseRequest; create has no id to target, and its outcome comes
    /// back in the same HouseWriteResultDto as every other write.
    /// </summary>
    Task<HouseWriteResultDto> CreateHouseAsync(SaveHouseRequest request);
    Task<HouseWriteResultDto> SaveHouseAsync(int houseId, SaveHouseRequest request);
    /// <summary>
    /// The address is written apart from the main house save and takes a HouseAddressDto directly
    /// rather than a request type.
    /// </summary>
    Task<HouseWriteResultDto> SaveAddressAsync(int houseId, HouseAddressDto address);

    Task<HouseWriteResultDto> SaveTenancyAsync(int houseId, SaveTenancyRequest request);
    /// <summary>
    /// Close and reopen both take HouseReasonRequest, the same body taken by removals such as
    /// DeleteRoomAsync, ReverseFundEntryAsync and CancelTaskAsync.
    /// </summary>
    Task<HouseWriteResultDto> CloseHouseAsync(int houseId, HouseReasonRequest request);
    Task<HouseWriteResultDto> ReopenHouseAsync(int houseId, HouseReasonRequest request);
    Task<HouseTeamPlanDto> TeamPlanAsync(int houseId);
    /// <summary>
    /// Takes only the house id with no request body, whereas SetTeamAsync takes an explicit
    /// SetHouseTeamRequest.
    /// </summary>
    Task<HouseWriteResultDto> BringTeamUpToDateAsync(int houseId);
    Task<List<HouseChoiceDto>> TeamChoicesAsync(int houseId);
    Task<HouseWriteResultDto> SetTeamAsync(int houseId, SetHouseTeamRequest request);

    // ---- Sites and their notes --------------------------------------------

    Task<SiteDto> GetSiteAsync(int siteId);

    /// <summary>
    /// Sites follow the house pattern: create and save share SaveSiteRequest, and save is keyed by
    /// siteId.
    /// </summary>
    Task<HouseWriteResultDto> CreateSiteAsync(SaveSiteRequest request);
    Task<HouseWriteResultDto> SaveSiteAsync(int siteId, SaveSiteRequest request);

    Task<HouseWriteResultDto> AddHouseToSiteAsync(int siteId, SiteHouseRequest request);
    /// <summary>
    /// Takes just the two ids with no reason body, while adding a house to a site takes a
    /// SiteHouseRequest.
    /// </summary>
    Task<HouseWriteResultDto> RemoveHouseFromSiteAsync(int siteId, int houseId);
    Task<HouseWriteResultDto> SetSiteStaffingAsync(int siteId, SaveSiteStaffingRequest request);
    /// <summary>
    /// Site notes reuse HouseNotesDto and SaveHouseNoteRequest from house notes, and deleting a
    /// site note takes no reason body.
    /// </summary>
    Task<HouseNotesDto> GetSiteNotesAsync(int siteId);
    Task<HouseWriteResultDto> AddSiteNoteAsync(int siteId, SaveHouseNoteRequest request);
    Task<HouseWriteResultDto> SaveSiteNoteAsync(int siteId, int noteId, SaveHouseNoteRequest request);
    Task<HouseWriteResultDto> DeleteSiteNoteAsync(int siteId, int noteId);

    // ---- The entry briefing -----------------------------------------------

    Task<EntryBriefingDto> GetEntryBriefingAsync();

    /// <summary>
    /// Neither the entry briefing nor its acknowledgement takes a house id; the per-house
    /// AcknowledgeAsync uses the same BriefingReceiptRequest.
    /// </summary>
    Task<HouseWriteResultDto> AcknowledgeEntryAsync(BriefingReceiptRequest request);

    // ---- Housing staff ----------------------------------------------------

    Task<HouseWriteResultDto> SetOwnStaffAsync(int houseId, int clientId, SaveOwnStaffRequest request);

    // ---- Rooms ------------------------------------------------------------

    Task<HouseWriteResultDto> AddRoomAsync(int houseId, SaveRoomRequest request);
    /// <summary>
    /// Add and save share SaveRoomRequest, but deleting a room also requires a HouseReasonRequest.
    /// </summary>
    Task<HouseWriteResultDto> SaveRoomAsync(int houseId, int roomId, SaveRoomRequest request);

    Task<HouseWriteResultDto> DeleteRoomAsync(int houseId, int roomId, HouseReasonRequest request);

    // ---- Rooms and placements ---------------------------------------------

    Task<HouseWriteResultDto> AssignRoomAsync(int houseId, int roomId, AssignRoomRequest request);

    /// <summary>
    /// Assign and unassign are each keyed by house and room and take their own request types.
    /// </summary>
    Task<HouseWriteResultDto> UnassignRoomAsync(int houseId, int roomId, UnassignRoomRequest request);
    Task<HouseWriteResultDto> PlaceResidentAsync(int houseId, PlaceResidentRequest request);
    /// <summary>
    /// Placement changes are keyed by placementId within the house, each with its own request type;
    /// of these, only RemoveStayAsync takes the generic HouseReasonRequest.
    /// </summary>
    Task<HouseWriteResultDto> ExitResidentAsync(int houseId, int placementId, ExitResidentRequest request);
    Task<HouseWriteResultDto> MoveResidentAsync(int houseId, int placementId, MoveResidentRequest request);
    Task<HouseWriteResultDto> CorrectStayAsync(int houseId, int placementId, CorrectStayRequest request);
    Task<HouseWriteResultDto> RemoveStayAsync(int houseId, int placementId, HouseReasonRequest request);

    /// <summary>
    /// Checklist ticks sit three ids deep: house, then placement, then checklist item.
    /// </summary>
    Task<HouseWriteResultDto> TickChecklistAsync(int houseId, int placementId, int itemId, ChecklistTickRequest request);

    // ---- Resident record: absence and returns -----------------------------

    Task<HouseWriteResultDto> RecordAbsenceAsync(int houseId, SaveAbsenceRequest request);
    /// <summary>
    /// Recording and correcting share SaveAbsenceRequest; marking a return is a separate call with
    /// AbsenceReturnedRequest, keyed by absenceId.
    /// </summary>
    Task<HouseWriteResultDto> CorrectAbsenceAsync(int houseId, int absenceId, SaveAbsenceRequest request);
    Task<HouseWriteResultDto> MarkReturnedAsync(int houseId, int absenceId, AbsenceReturnedRequest request);
    Task<HouseWriteResultDto> DeleteAbsenceAsync(int houseId, int absenceId, HouseReasonRequest request);

    // ---- Resident record: staffing rows -----------------------------------

    Task<HouseWriteResultDto> AddStaffAsync(int houseId, AddStaffRequest request);
    /// <summary>
    /// Ending a staffing row is keyed by stintId and takes its own EndStaffRequest.
    /// </summary>
    Task<HouseWriteResultDto> EndStaffAsync(int houseId, int stintId, EndStaffRequest request);

    // ---- Resident record: House Notes -------------------------------------

    Task<HouseNotesDto> GetNotesAsync(int houseId);
    Task<HouseWriteResultDto> AddNoteAsync(int houseId, SaveHouseNoteRequest request);
    Task<HouseWriteResultDto> SaveNoteAsync(int houseId, int noteId, SaveHouseNoteRequest request);
    /// <summary>
    /// Deleting a house note takes only the ids and no reason body.
    /// </summary>
    Task<HouseWriteResultDto> DeleteNoteAsync(int houseId, int noteId);

    // ---- Briefing ---------------------------------------------------------

    Task<HouseBriefingDto> GetBriefingAsync(int houseId);

    // ---- Acknowledgement --------------------------------------------------

    Task<HouseWriteResultDto> AcknowledgeAsync(int houseId, BriefingReceiptRequest request);

    // ---- The Lookback and incidents ---------------------------------------

    Task<HouseWriteResultDto> SaveLookbackAsync(int houseId, BriefingLookbackRequest request);

    /// <summary>
    /// Takes no id, so it reads the organisation-wide lookback rather than one house's.
    /// </summary>
    Task<BriefingLookbackDto> GetOrganisationLookbackAsync();

    /// <summary>
    /// Both setters take a bare int days rather than a request body, and the signature places no
    /// range on it.
    /// </summary>
    Task<HouseWriteResultDto> SaveOrganisationNotesLookbackAsync(int days);
    Task<HouseWriteResultDto> SaveOrganisationNewStarterDaysAsync(int days);
    /// <summary>
    /// Incidents are listed per house as HouseIncidentDto rows.
    /// </summary>
    Task<List<HouseIncidentDto>> GetIncidentsAsync(int houseId);

    // ---- Who sees what ----------------------------------------------------

    Task<BriefingGateDto> GetGateAsync();

    /// <summary>
    /// Each of the three gate setters switches one boolean for a single roleId; GetGateAsync takes
    /// no argument and returns the whole BriefingGateDto.
    /// </summary>
    Task<HouseWriteResultDto> SetGateAsync(int roleId, bool on);

    Task<HouseWriteResultDto> SetBriefingNotesAsync(int roleId, bool on);

    Task<HouseWriteResultDto> SetEveryHouseAsync(int roleId, bool on);

    // ---- House fund ---------------------------------------------

    Task<HouseFundDto> GetFundAsync(int houseId);

    Task<HouseWriteResultDto> SetUpFundAsync(int houseId, FundSetupRequest request);

    /// <summary>
    /// Returns its own FundReferenceDto, separate from the HouseFundDto that GetFundAsync returns.
    /// </summary>
    Task<FundReferenceDto> RevealFundReferenceAsync(int houseId);
    Task<HouseWriteResultDto> AddFundEntryAsync(int houseId, FundEntryRequest request);
    /// <summary>
    /// Corrections carry a FundCorrectRequest, while reversals carry only a reason.
    /// </summary>
    Task<HouseWriteResultDto> CorrectFundEntryAsync(int houseId, int entryId, FundCorrectRequest request);
    Task<HouseWriteResultDto> ReverseFundEntryAsync(int houseId, int entryId, HouseReasonRequest request);

    /// <summary>
    /// Uploads pass the file name, an open Stream and its length as separate arguments; invoices,
    /// hazard photos, plan documents, layouts and damage documents use the same three-argument
    /// shape.
    /// </summary>
    Task<HouseWriteResultDto> AddFundReceiptAsync(
        int houseId, int entryId, string fileName,
        Stream content, long length);

    /// <summary>
    /// Returns FundReceiptFileDto, the same type GetHouseFileAsync returns for other house files.
    /// </summary>
    Task<FundReceiptFileDto> GetFundReceiptFileAsync(int houseId, int receiptId);

    Task<HouseWriteResultDto> RemoveFundReceiptAsync(int houseId, int receiptId, HouseReasonRequest request);

    // ---- House property -----------------------------

    Task<HousePropertyDto> GetPropertyAsync(int houseId);

    /// <summary>
    /// Assets and belongings have parallel method sets sharing SaveHouseItemRequest and
    /// ItemEventRequest; events hang off an item, so deleting one takes house, item and event ids.
    /// </summary>
    Task<HouseWriteResultDto> AddAssetAsync(int houseId, SaveHouseItemRequest request);
    Task<HouseWriteResultDto> SaveAssetAsync(int houseId, int assetId, SaveHouseItemRequest request);
    Task<HouseWriteResultDto> RemoveAssetAsync(int houseId, int assetId, HouseReasonRequest request);
    Task<HouseWriteResultDto> AddAssetEventAsync(int houseId, int assetId, ItemEventRequest request);
    Task<HouseWriteResultDto> DeleteAssetEventAsync(int houseId, int assetId, int eventId, HouseReasonRequest request);

    Task<HouseWriteResultDto> AddBelongingAsync(int houseId, SaveHouseItemRequest request);
    Task<HouseWriteResultDto> SaveBelongingAsync(int houseId, int belongingId, SaveHouseItemRequest request);
    Task<HouseWriteResultDto> RemoveBelongingAsync(int houseId, int belongingId, HouseReasonRequest request);
    Task<HouseWriteResultDto> AddBelongingEventAsync(int houseId, int belongingId, ItemEventRequest request);
    Task<HouseWriteResultDto> DeleteBelongingEventAsync(int houseId, int belongingId, int eventId, HouseReasonRequest request);

    // ---- Maintenance: the job ---------------------------------------

    Task<HouseWriteResultDto> AddTaskAsync(int houseId, SaveMaintenanceTaskRequest request);
    Task<HouseWriteResultDto> SaveTaskAsync(int houseId, int taskId, SaveMaintenanceTaskRequest request);

    /// <summary>
    /// Starting a task takes only the ids, with no request body.
    /// </summary>
    Task<HouseWriteResultDto> StartTaskAsync(int houseId, int taskId);
    Task<HouseWriteResultDto> CompleteTaskAsync(int houseId, int taskId, CompleteTaskRequest request);
    Task<HouseWriteResultDto> CancelTaskAsync(int houseId, int taskId, HouseReasonRequest request);
    /// <summary>
    /// Reactivation takes its own ReactivateTaskRequest, unlike cancellation, which takes only a
    /// reason.
    /// </summary>
    Task<HouseWriteResultDto> ReactivateTaskAsync(int houseId, int taskId, ReactivateTaskRequest request);
    Task<HouseWriteResultDto> BookTaskAsync(int houseId, int taskId, BookTaskRequest request);
    Task<HouseWriteResultDto> DeleteTaskAsync(int houseId, int taskId, HouseReasonRequest request);

    // ---- Maintenance: the completion rows ---------------------------

    Task<HouseWriteResultDto> CorrectCompletionAsync(int houseId, int taskId, int completionId, CompleteTaskRequest request);
    /// <summary>
    /// Completion rows sit under a task, so each of these calls needs house, task and completion
    /// ids.
    /// </summary>
    Task<HouseWriteResultDto> DeleteCompletionAsync(int houseId, int taskId, int completionId, HouseReasonRequest request);
    /// <summary>
    /// The invoice attaches to a completion row rather than to the task itself.
    /// </summary>
    Task<HouseWriteResultDto> AddInvoiceAsync(int houseId, int taskId, int completionId, string fileName, Stream content, long length);
    Task<HouseWriteResultDto> RemoveInvoiceAsync(int houseId, int taskId, int completionId, HouseReasonRequest request);

    // ---- Utilities ------------------------------------------------------------

    Task<HouseWriteResultDto> AddUtilityAsync(int houseId, SaveUtilityRequest request);
    Task<HouseWriteResultDto> SaveUtilityAsync(int houseId, int utilityId, SaveUtilityRequest request);
    Task<HouseWriteResultDto> DeleteUtilityAsync(int houseId, int utilityId, HouseReasonRequest request);

    // ---- Tradesmen ------------------------------------------------------------

    Task<HouseWriteResultDto> AddTradeAsync(int houseId, SaveTradeRequest request);
    Task<HouseWriteResultDto> SaveTradeAsync(int houseId, int tradeId, SaveTradeRequest request);
    Task<HouseWriteResultDto> DeleteTradeAsync(int houseId, int tradeId, HouseReasonRequest request);

    // ---- Safety ---------------------------------------------------------------

    Task<HouseSafetyDto> GetSafetyAsync(int houseId);
    Task<HouseWriteResultDto> RaiseHazardAsync(int houseId, SaveHazardRequest request);
    Task<HouseWriteResultDto> SaveHazardAsync(int houseId, int hazardId, SaveHazardRequest request);
    Task<HouseWriteResultDto> ReviewHazardAsync(int houseId, int hazardId, ReviewHazardRequest request);
    Task<HouseWriteResultDto> CloseHazardAsync(int houseId, int hazardId, CloseHazardRequest request);
    Task<HouseWriteResultDto> ReopenHazardAsync(int houseId, int hazardId, HouseReasonRequest request);
    Task<HouseWriteResultDto> DeleteHazardAsync(int houseId, int hazardId, HouseReasonRequest request);
    /// <summary>
    /// Hazard photos are added by upload and deleted by fileId under the hazard.
    /// </summary>
    Task<HouseWriteResultDto> AddHazardPhotoAsync(int houseId, int hazardId, string fileName, Stream content, long length);
    Task<HouseWriteResultDto> DeleteHazardPhotoAsync(int houseId, int hazardId, int fileId, HouseReasonRequest request);

    Task<HouseWriteResultDto> SavePlanAsync(int houseId, SaveEvacuationPlanRequest request);
    Task<HouseWriteResultDto> ReviewPlanAsync(int houseId, ReviewPlanRequest request);
    /// <summary>
    /// The plan document and layout calls take no document id, so each addresses a single plan
    /// document or layout per house.
    /// </summary>
    Task<HouseWriteResultDto> AddPlanDocumentAsync(int houseId, string fileName, Stream content, long length);
    Task<HouseWriteResultDto> RemovePlanDocumentAsync(int houseId, HouseReasonRequest request);
    Task<HouseWriteResultDto> AddLayoutAsync(int houseId, string fileName, Stream content, long length);
    Task<HouseWriteResultDto> RemoveLayoutAsync(int houseId, HouseReasonRequest request);

    Task<HouseWriteResultDto> ReportDamageAsync(int houseId, SaveDamageReportRequest request);
    Task<HouseWriteResultDto> SaveDamageAsync(int houseId, int reportId, SaveDamageReportRequest request);
    Task<HouseWriteResultDto> BookDamageAsync(int houseId, int reportId, BookDamageRequest request);
    Task<HouseWriteResultDto> RepairDamageAsync(int houseId, int reportId, RepairDamageRequest request);
    /// <summary>
    /// Damage documents use the shared upload shape keyed by reportId.
    /// </summary>
    Task<HouseWriteResultDto> AddDamageDocumentAsync(int houseId, int reportId, string fileName, Stream content, long length);
    Task<HouseWriteResultDto> DeleteDamageAsync(int houseId, int reportId, HouseReasonRequest request);

    /// <summary>
    /// Fire logs are added, saved by logId and deleted with a reason.
    /// </summary>
    Task<HouseWriteResultDto> AddFireLogAsync(int houseId, SaveFireLogRequest request);
    Task<HouseWriteResultDto> SaveFireLogAsync(int houseId, int logId, SaveFireLogRequest request);
    Task<HouseWriteResultDto> DeleteFireLogAsync(int houseId, int logId, HouseReasonRequest request);

    /// <summary>
    /// The code to reveal is picked by the string slot; SaveCodesAsync writes codes through
    /// SaveCodesRequest.
    /// </summary>
    Task<CodeRevealDto> RevealCodeAsync(int houseId, string slot);

    Task<HouseWriteResultDto> SaveCodesAsync(int houseId, SaveCodesRequest request);

    /// <summary>
    /// Fetches any stored house file by fileId and returns it as a FundReceiptFileDto.
    /// </summary>
    Task<FundReceiptFileDto> GetHouseFileAsync(int houseId, int fileId);
}
