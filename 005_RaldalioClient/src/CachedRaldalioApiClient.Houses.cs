/*
 * Forwards holiday-roster, appointment cover, residential house, site, room and resident calls to
 * _innerClient, as one part of the IRaldalioApiClient implementation. Each method has a single
 * line that returns the inner client's own task, with arguments unchanged and in the same order.
 * No method in this part reads or writes a cache, adds state or enforces an order of calls, so
 * behaviour, validation and failures all come from _innerClient. Task is written fully qualified
 * throughout because the using list has no System.Threading.Tasks.
 */
using System;
using System.Collections.Generic;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.PublicHolidays;

namespace Raldalio.Client;

public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    /// <summary>
    /// Returning the inner task directly, with no async or await here, means the caller awaits the
    /// inner client's work itself. An exception the inner method throws before it creates its task
    /// surfaces at this call, not at the await.
    /// </summary>
    public System.Threading.Tasks.Task<HolidayCalendarWriteResultDto> RemoveOwnHolidayAsync(int id)
    {
        return _innerClient.RemoveOwnHolidayAsync(id);
    }

    /// <summary>
    /// A null date is forwarded as null; any default for it is chosen past this call, not here.
    /// </summary>
    public System.Threading.Tasks.Task<ApptHolidayRosterDto> GetHolidayRosterAsync(DateTime? date)
    {
        return _innerClient.GetHolidayRosterAsync(date);
    }

    /// <summary>
    /// Here the date is required: DateTime is a value type, so unlike GetHolidayRosterAsync a
    /// caller cannot pass null.
    /// </summary>
    public System.Threading.Tasks.Task<ApptHolidayStaffListDto> GetHolidayStaffAsync(DateTime date)
    {
        return _innerClient.GetHolidayStaffAsync(date);
    }

    /// <summary>
    /// Suggesting and accepting a roster are two separate forwards with nothing kept between them
    /// in this class, so whatever AcceptHolidayRosterAsync needs must travel in its own request.
    /// </summary>
    public System.Threading.Tasks.Task<ApptHolidaySuggestionDto> SuggestHolidayRosterAsync(ApptHolidaySuggestRequest request)
    {
        return _innerClient.SuggestHolidayRosterAsync(request);
    }

    public System.Threading.Tasks.Task<ApptHolidayAcceptResultDto> AcceptHolidayRosterAsync(ApptHolidayAcceptRequest request)
    {
        return _innerClient.AcceptHolidayRosterAsync(request);
    }

    /// <summary>
    /// SetMustCoverAsync and GetMustCoverAsync share no stored value here. A get straight after a
    /// set still goes to the inner client.
    /// </summary>
    public System.Threading.Tasks.Task<ApptWriteResultDto> SetMustCoverAsync(ApptMustCoverRequest request)
    {
        return _innerClient.SetMustCoverAsync(request);
    }

    public System.Threading.Tasks.Task<ApptMustCoverDto> GetMustCoverAsync(int clientId)
    {
        return _innerClient.GetMustCoverAsync(clientId);
    }

    /// <summary>
    /// The holiday decision and work-during-leave writes return ApptWriteResultDto, not the
    /// HouseWriteResultDto used by the house writes below, so callers read each result type on its
    /// own terms.
    /// </summary>
    public System.Threading.Tasks.Task<ApptWriteResultDto> SetHolidayDecisionAsync(ApptHolidayDecideRequest request)
    {
        return _innerClient.SetHolidayDecisionAsync(request);
    }

    public System.Threading.Tasks.Task<ApptWriteResultDto> WorkShiftDuringLeaveAsync(ApptWorkDuringLeaveRequest request)
    {
        return _innerClient.WorkShiftDuringLeaveAsync(request);
    }

    /// <summary>
    /// House reads return nullable DTOs; a null from the inner client is handed back as is, with no
    /// fallback value and no exception raised in this class.
    /// </summary>
    public System.Threading.Tasks.Task<HousePropertyDto?> GetHousePropertyAsync(int houseId)
    {
        return _innerClient.GetHousePropertyAsync(houseId);
    }

    public System.Threading.Tasks.Task<HouseSafetyDto?> GetHouseSafetyAsync(int houseId)
    {
        return _innerClient.GetHouseSafetyAsync(houseId);
    }

    /// <summary>
    /// Both ids are ints forwarded in order. DownloadHouseFileAsync(3, 17) reaches the inner client
    /// as house 3, file 17, and swapping them at a call site still compiles but names a different
    /// file.
    /// </summary>
    public System.Threading.Tasks.Task<FundReceiptFileDto?> DownloadHouseFileAsync(int houseId, int fileId)
    {
        return _innerClient.DownloadHouseFileAsync(houseId, fileId);
    }

    /// <summary>
    /// Adding an asset takes no assetId, while saving and removing take one. The caller must supply
    /// the id of an existing asset for the latter two.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseAssetAsync(int houseId, SaveHouseItemRequest request)
    {
        return _innerClient.AddHouseAssetAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseAssetAsync(int houseId, int assetId, SaveHouseItemRequest request)
    {
        return _innerClient.SaveHouseAssetAsync(houseId, assetId, request);
    }

    /// <summary>
    /// Removals carry a HouseReasonRequest alongside the ids; this class passes it on without
    /// checking whether a reason was filled in.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> RemoveHouseAssetAsync(int houseId, int assetId, HouseReasonRequest request)
    {
        return _innerClient.RemoveHouseAssetAsync(houseId, assetId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseAssetEventAsync(int houseId, int assetId, ItemEventRequest request)
    {
        return _innerClient.AddHouseAssetEventAsync(houseId, assetId, request);
    }

    /// <summary>
    /// Deleting an asset event needs three ids in the order house, asset, event, all forwarded
    /// positionally.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseAssetEventAsync(int houseId, int assetId, int eventId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseAssetEventAsync(houseId, assetId, eventId, request);
    }

    /// <summary>
    /// Belongings use the same request types as assets (SaveHouseItemRequest, ItemEventRequest,
    /// HouseReasonRequest). Only the method chosen tells the inner client which kind of item is
    /// meant.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseBelongingAsync(int houseId, SaveHouseItemRequest request)
    {
        return _innerClient.AddHouseBelongingAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseBelongingAsync(int houseId, int belongingId, SaveHouseItemRequest request)
    {
        return _innerClient.SaveHouseBelongingAsync(houseId, belongingId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> RemoveHouseBelongingAsync(int houseId, int belongingId, HouseReasonRequest request)
    {
        return _innerClient.RemoveHouseBelongingAsync(houseId, belongingId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseBelongingEventAsync(int houseId, int belongingId, ItemEventRequest request)
    {
        return _innerClient.AddHouseBelongingEventAsync(houseId, belongingId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseBelongingEventAsync(int houseId, int belongingId, int eventId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseBelongingEventAsync(houseId, belongingId, eventId, request);
    }

    /// <summary>
    /// Maintenance tasks are added with a SaveMaintenanceTaskRequest and no taskId; the later calls
    /// all name the task by id.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseTaskAsync(int houseId, SaveMaintenanceTaskRequest request)
    {
        return _innerClient.AddHouseTaskAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseTaskAsync(int houseId, int taskId, SaveMaintenanceTaskRequest request)
    {
        return _innerClient.SaveHouseTaskAsync(houseId, taskId, request);
    }

    /// <summary>
    /// StartHouseTaskAsync sends no request body, only the two ids. The start, complete, cancel,
    /// reactivate and book steps are independent forwards, and no order between them is checked in
    /// this class.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> StartHouseTaskAsync(int houseId, int taskId)
    {
        return _innerClient.StartHouseTaskAsync(houseId, taskId);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> CompleteHouseTaskAsync(int houseId, int taskId, CompleteTaskRequest request)
    {
        return _innerClient.CompleteHouseTaskAsync(houseId, taskId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> CancelHouseTaskAsync(int houseId, int taskId, HouseReasonRequest request)
    {
        return _innerClient.CancelHouseTaskAsync(houseId, taskId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> ReactivateHouseTaskAsync(int houseId, int taskId, ReactivateTaskRequest request)
    {
        return _innerClient.ReactivateHouseTaskAsync(houseId, taskId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> BookHouseTaskAsync(int houseId, int taskId, BookTaskRequest request)
    {
        return _innerClient.BookHouseTaskAsync(houseId, taskId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseTaskAsync(int houseId, int taskId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseTaskAsync(houseId, taskId, request);
    }

    /// <summary>
    /// A correction reuses CompleteTaskRequest and adds the completion id.
    /// CorrectHouseCompletionAsync(4, 9, 2, r) reaches the inner client as house 4, task 9,
    /// completion 2, request r.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> CorrectHouseCompletionAsync(int houseId, int taskId, int completionId, CompleteTaskRequest request)
    {
        return _innerClient.CorrectHouseCompletionAsync(houseId, taskId, completionId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseCompletionAsync(int houseId, int taskId, int completionId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseCompletionAsync(houseId, taskId, completionId, request);
    }

    /// <summary>
    /// The invoice upload passes fileName, contentType and the byte array straight through. The
    /// array is the caller's own instance, since arrays are reference types and nothing here copies
    /// it.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseInvoiceAsync(int houseId, int taskId, int completionId, string fileName, string contentType, byte[] content)
    {
        return _innerClient.AddHouseInvoiceAsync(houseId, taskId, completionId, fileName, contentType, content);
    }

    /// <summary>
    /// Removing an invoice is addressed by completion, with no file id, so in these signatures it
    /// targets the invoice of that completion.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> RemoveHouseInvoiceAsync(int houseId, int taskId, int completionId, HouseReasonRequest request)
    {
        return _innerClient.RemoveHouseInvoiceAsync(houseId, taskId, completionId, request);
    }

    /// <summary>
    /// Utilities follow the add, save, delete shape: add needs only the house, save needs the
    /// utility id, and delete needs the id plus a reason.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseUtilityAsync(int houseId, SaveUtilityRequest request)
    {
        return _innerClient.AddHouseUtilityAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseUtilityAsync(int houseId, int utilityId, SaveUtilityRequest request)
    {
        return _innerClient.SaveHouseUtilityAsync(houseId, utilityId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseUtilityAsync(int houseId, int utilityId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseUtilityAsync(houseId, utilityId, request);
    }

    /// <summary>
    /// Trades have the same three-call shape as utilities, with SaveTradeRequest for both add and
    /// save.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseTradeAsync(int houseId, SaveTradeRequest request)
    {
        return _innerClient.AddHouseTradeAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseTradeAsync(int houseId, int tradeId, SaveTradeRequest request)
    {
        return _innerClient.SaveHouseTradeAsync(houseId, tradeId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseTradeAsync(int houseId, int tradeId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseTradeAsync(houseId, tradeId, request);
    }

    /// <summary>
    /// Hazards are raised rather than added; raising and saving share SaveHazardRequest, while
    /// reviewing and closing each take their own request type.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> RaiseHouseHazardAsync(int houseId, SaveHazardRequest request)
    {
        return _innerClient.RaiseHouseHazardAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseHazardAsync(int houseId, int hazardId, SaveHazardRequest request)
    {
        return _innerClient.SaveHouseHazardAsync(houseId, hazardId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> ReviewHouseHazardAsync(int houseId, int hazardId, ReviewHazardRequest request)
    {
        return _innerClient.ReviewHouseHazardAsync(houseId, hazardId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> CloseHouseHazardAsync(int houseId, int hazardId, CloseHazardRequest request)
    {
        return _innerClient.CloseHouseHazardAsync(houseId, hazardId, request);
    }

    /// <summary>
    /// Reopening a hazard takes only a HouseReasonRequest, unlike closing, which takes a
    /// CloseHazardRequest.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> ReopenHouseHazardAsync(int houseId, int hazardId, HouseReasonRequest request)
    {
        return _innerClient.ReopenHouseHazardAsync(houseId, hazardId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseHazardAsync(int houseId, int hazardId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseHazardAsync(houseId, hazardId, request);
    }

    /// <summary>
    /// Hazard photos go up as raw bytes with name and content type, and come off by fileId plus a
    /// reason.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseHazardPhotoAsync(int houseId, int hazardId, string fileName, string contentType, byte[] content)
    {
        return _innerClient.AddHouseHazardPhotoAsync(houseId, hazardId, fileName, contentType, content);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseHazardPhotoAsync(int houseId, int hazardId, int fileId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseHazardPhotoAsync(houseId, hazardId, fileId, request);
    }

    /// <summary>
    /// Plan calls take no plan id, and removing the plan document takes no document id, so these
    /// signatures address one plan and one plan document per house.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHousePlanAsync(int houseId, SaveEvacuationPlanRequest request)
    {
        return _innerClient.SaveHousePlanAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> ReviewHousePlanAsync(int houseId, ReviewPlanRequest request)
    {
        return _innerClient.ReviewHousePlanAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHousePlanDocumentAsync(int houseId, string fileName, string contentType, byte[] content)
    {
        return _innerClient.AddHousePlanDocumentAsync(houseId, fileName, contentType, content);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> RemoveHousePlanDocumentAsync(int houseId, HouseReasonRequest request)
    {
        return _innerClient.RemoveHousePlanDocumentAsync(houseId, request);
    }

    /// <summary>
    /// Layouts follow the plan-document pattern: upload by house with raw bytes, remove by house
    /// with a reason and no file id.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseLayoutAsync(int houseId, string fileName, string contentType, byte[] content)
    {
        return _innerClient.AddHouseLayoutAsync(houseId, fileName, contentType, content);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> RemoveHouseLayoutAsync(int houseId, HouseReasonRequest request)
    {
        return _innerClient.RemoveHouseLayoutAsync(houseId, request);
    }

    /// <summary>
    /// Damage reports are reported, saved, booked and repaired through separate calls.
    /// BookDamageRequest and RepairDamageRequest are distinct types, and no order between the calls
    /// is checked here.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> ReportHouseDamageAsync(int houseId, SaveDamageReportRequest request)
    {
        return _innerClient.ReportHouseDamageAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseDamageAsync(int houseId, int reportId, SaveDamageReportRequest request)
    {
        return _innerClient.SaveHouseDamageAsync(houseId, reportId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> BookHouseDamageAsync(int houseId, int reportId, BookDamageRequest request)
    {
        return _innerClient.BookHouseDamageAsync(houseId, reportId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> RepairHouseDamageAsync(int houseId, int reportId, RepairDamageRequest request)
    {
        return _innerClient.RepairHouseDamageAsync(houseId, reportId, request);
    }

    /// <summary>
    /// Damage documents can be added here, but this part has no per-document delete;
    /// DeleteHouseDamageAsync removes the whole report.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseDamageDocumentAsync(int houseId, int reportId, string fileName, string contentType, byte[] content)
    {
        return _innerClient.AddHouseDamageDocumentAsync(houseId, reportId, fileName, contentType, content);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseDamageAsync(int houseId, int reportId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseDamageAsync(houseId, reportId, request);
    }

    /// <summary>
    /// Fire logs use the add, save, delete shape, with SaveFireLogRequest for both add and save.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseFireLogAsync(int houseId, SaveFireLogRequest request)
    {
        return _innerClient.AddHouseFireLogAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseFireLogAsync(int houseId, int logId, SaveFireLogRequest request)
    {
        return _innerClient.SaveHouseFireLogAsync(houseId, logId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseFireLogAsync(int houseId, int logId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseFireLogAsync(houseId, logId, request);
    }

    /// <summary>
    /// The slot string is forwarded exactly as given, with no trimming or case change, and a null
    /// result comes back unchanged.
    /// </summary>
    public System.Threading.Tasks.Task<CodeRevealDto?> RevealHouseCodeAsync(int houseId, string slot)
    {
        return _innerClient.RevealHouseCodeAsync(houseId, slot);
    }

    /// <summary>
    /// Codes are saved for the whole house in one SaveCodesRequest, whereas reveals go one slot at
    /// a time.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseCodesAsync(int houseId, SaveCodesRequest request)
    {
        return _innerClient.SaveHouseCodesAsync(houseId, request);
    }

    /// <summary>
    /// The centre read takes no arguments, so any narrowing of which houses appear is decided past
    /// this call.
    /// </summary>
    public System.Threading.Tasks.Task<HousesCentreDto?> GetHousesCentreAsync()
    {
        return _innerClient.GetHousesCentreAsync();
    }

    public System.Threading.Tasks.Task<HouseDto?> GetHouseAsync(int houseId)
    {
        return _innerClient.GetHouseAsync(houseId);
    }

    public System.Threading.Tasks.Task<List<HouseHistoryRowDto>?> GetHouseHistoryAsync(int houseId)
    {
        return _innerClient.GetHouseHistoryAsync(houseId);
    }

    /// <summary>
    /// Candidate searches pass q unchanged; an empty string is forwarded like any other value
    /// rather than being treated as no search.
    /// </summary>
    public System.Threading.Tasks.Task<List<HouseCandidateDto>?> GetHouseResidentCandidatesAsync(int houseId, string q)
    {
        return _innerClient.GetHouseResidentCandidatesAsync(houseId, q);
    }

    public System.Threading.Tasks.Task<List<HouseCandidateDto>?> GetHouseStaffCandidatesAsync(int houseId, string q)
    {
        return _innerClient.GetHouseStaffCandidatesAsync(houseId, q);
    }

    /// <summary>
    /// Leader candidates are searched with q alone, without a house, while site manager candidates
    /// are scoped by siteId first.
    /// </summary>
    public System.Threading.Tasks.Task<List<HousePersonDto>?> GetHouseLeaderCandidatesAsync(string q)
    {
        return _innerClient.GetHouseLeaderCandidatesAsync(q);
    }

    public System.Threading.Tasks.Task<List<HousePersonDto>?> GetSiteManagerCandidatesAsync(int siteId, string q)
    {
        return _innerClient.GetSiteManagerCandidatesAsync(siteId, q);
    }

    /// <summary>
    /// Creating takes no houseId, while saving an existing house needs one; both use
    /// SaveHouseRequest.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> CreateHouseAsync(SaveHouseRequest request)
    {
        return _innerClient.CreateHouseAsync(request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseAsync(int houseId, SaveHouseRequest request)
    {
        return _innerClient.SaveHouseAsync(houseId, request);
    }

    /// <summary>
    /// The address goes as a HouseAddressDto rather than a request type, separately from
    /// SaveHouseAsync and from the tenancy save.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseAddressAsync(int houseId, HouseAddressDto address)
    {
        return _innerClient.SaveHouseAddressAsync(houseId, address);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseTenancyAsync(int houseId, SaveTenancyRequest request)
    {
        return _innerClient.SaveHouseTenancyAsync(houseId, request);
    }

    /// <summary>
    /// Closing and reopening a house both require a reason request, mirroring the hazard close and
    /// reopen pair.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> CloseHouseAsync(int houseId, HouseReasonRequest request)
    {
        return _innerClient.CloseHouseAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> ReopenHouseAsync(int houseId, HouseReasonRequest request)
    {
        return _innerClient.ReopenHouseAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseTeamPlanDto?> GetHouseTeamPlanAsync(int houseId)
    {
        return _innerClient.GetHouseTeamPlanAsync(houseId);
    }

    public System.Threading.Tasks.Task<List<HouseChoiceDto>?> GetHouseTeamChoicesAsync(int houseId)
    {
        return _innerClient.GetHouseTeamChoicesAsync(houseId);
    }

    /// <summary>
    /// Bringing the team up to date needs only the house id, whereas setting the team explicitly
    /// takes a SetHouseTeamRequest.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> BringHouseTeamUpToDateAsync(int houseId)
    {
        return _innerClient.BringHouseTeamUpToDateAsync(houseId);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SetHouseTeamAsync(int houseId, SetHouseTeamRequest request)
    {
        return _innerClient.SetHouseTeamAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<SiteDto?> GetHouseSiteAsync(int siteId)
    {
        return _innerClient.GetHouseSiteAsync(siteId);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> CreateHouseSiteAsync(SaveSiteRequest request)
    {
        return _innerClient.CreateHouseSiteAsync(request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseSiteAsync(int siteId, SaveSiteRequest request)
    {
        return _innerClient.SaveHouseSiteAsync(siteId, request);
    }

    /// <summary>
    /// Site membership calls put siteId first. RemoveHouseFromSiteAsync(5, 12) removes house 12
    /// from site 5, the reverse of the house-first order used above.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseToSiteAsync(int siteId, SiteHouseRequest request)
    {
        return _innerClient.AddHouseToSiteAsync(siteId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> RemoveHouseFromSiteAsync(int siteId, int houseId)
    {
        return _innerClient.RemoveHouseFromSiteAsync(siteId, houseId);
    }

    /// <summary>
    /// Staffing is set per site in one SaveSiteStaffingRequest rather than per house.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> SetSiteStaffingAsync(int siteId, SaveSiteStaffingRequest request)
    {
        return _innerClient.SetSiteStaffingAsync(siteId, request);
    }

    public System.Threading.Tasks.Task<HouseNotesDto?> GetSiteNotesAsync(int siteId)
    {
        return _innerClient.GetSiteNotesAsync(siteId);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> AddSiteNoteAsync(int siteId, SaveHouseNoteRequest request)
    {
        return _innerClient.AddSiteNoteAsync(siteId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveSiteNoteAsync(int siteId, int noteId, SaveHouseNoteRequest request)
    {
        return _innerClient.SaveSiteNoteAsync(siteId, noteId, request);
    }

    /// <summary>
    /// Deleting a site note takes no HouseReasonRequest, unlike the house-level deletes in this
    /// part.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteSiteNoteAsync(int siteId, int noteId)
    {
        return _innerClient.DeleteSiteNoteAsync(siteId, noteId);
    }

    /// <summary>
    /// The entry briefing is fetched with no arguments and acknowledged one item at a time through
    /// a BriefingReceiptRequest.
    /// </summary>
    public System.Threading.Tasks.Task<EntryBriefingDto> GetEntryBriefingAsync()
    {
        return _innerClient.GetEntryBriefingAsync();
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> AcknowledgeEntryBriefingItemAsync(BriefingReceiptRequest request)
    {
        return _innerClient.AcknowledgeEntryBriefingItemAsync(request);
    }

    /// <summary>
    /// Own staff are set for a specific client within a house, so both houseId and clientId are
    /// required and forwarded in that order.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> SetOwnStaffAsync(int houseId, int clientId, SaveOwnStaffRequest request)
    {
        return _innerClient.SetOwnStaffAsync(houseId, clientId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> AddHouseRoomAsync(int houseId, SaveRoomRequest request)
    {
        return _innerClient.AddHouseRoomAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> SaveHouseRoomAsync(int houseId, int roomId, SaveRoomRequest request)
    {
        return _innerClient.SaveHouseRoomAsync(houseId, roomId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> DeleteHouseRoomAsync(int houseId, int roomId, HouseReasonRequest request)
    {
        return _innerClient.DeleteHouseRoomAsync(houseId, roomId, request);
    }

    /// <summary>
    /// Room assignment and unassignment take their own request types, AssignRoomRequest and
    /// UnassignRoomRequest, alongside house and room ids.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> AssignHouseRoomAsync(int houseId, int roomId, AssignRoomRequest request)
    {
        return _innerClient.AssignHouseRoomAsync(houseId, roomId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> UnassignHouseRoomAsync(int houseId, int roomId, UnassignRoomRequest request)
    {
        return _innerClient.UnassignHouseRoomAsync(houseId, roomId, request);
    }

    /// <summary>
    /// Placing a resident takes only the house and a request; exiting later needs the placementId
    /// of that placement.
    /// </summary>
    public System.Threading.Tasks.Task<HouseWriteResultDto> PlaceResidentAsync(int houseId, PlaceResidentRequest request)
    {
        return _innerClient.PlaceResidentAsync(houseId, request);
    }

    public System.Threading.Tasks.Task<HouseWriteResultDto> ExitResidentAsync(int houseId, int placementId, ExitResidentRequest request)
    {
        return _innerClient.ExitResidentAsync(houseId, placementId, request);
    }
}
