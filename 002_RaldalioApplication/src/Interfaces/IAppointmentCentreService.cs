/*
 * Declares the asynchronous contract for appointment-centre operations, with every member
 * returning a Task and most taking one request object and answering with a result DTO from the
 * imported Raldalio.Application.DTOs namespaces. Many items are addressed by string keys, while
 * people, clients, agencies, claims, notes and records are addressed by int ids. Several
 * operations come in pairs that share a request type, one checking or previewing and one writing,
 * so a caller can run the check and then submit the identical request. Many members return lists
 * of ManagerToDoListRowDto, so a caller can merge their rows into one list.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Services;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// No member has a default body, so adding a member here forces every implementing class to add it
/// before the code compiles again.
/// </summary>
public interface IAppointmentCentreService
{
    /// <summary>
    /// The three overloads differ only in trailing arguments, and the interface gives no defaults
    /// for asClientId or menu; what the shorter forms pass on is left to each implementation.
    /// </summary>
    Task<ApptActsDto> GetActsAsync(string key);

    Task<ApptActsDto> GetActsAsync(string key, int? asClientId);

    Task<ApptActsDto> GetActsAsync(string key, int? asClientId, bool menu);

    /// <summary>
    /// The result is a dictionary keyed by string, so a key repeated in the input list can map to
    /// at most one entry; whether absent keys get an entry depends on the implementation.
    /// </summary>
    Task<Dictionary<string, ApptActsDto>> GetActsManyAsync(IReadOnlyList<string> keys, int? asClientId);

    Task<List<AgencyDto>> InvoiceAgenciesAsync();

    /// <summary>
    /// exceptClaimId is optional and defaults to null; C# compiles optional defaults into each call
    /// site, so changing the default here only reaches callers when they are rebuilt.
    /// </summary>
    Task<AgencyRosterDto> AgencyRosterAsync(int agencyId, int clientId,
        DateTime from, DateTime to, int? exceptClaimId = null);

    /// <summary>
    /// The claim id is the only key for reading, saving and deleting this check; the delete returns
    /// a bare Task, so its caller gets no result object back.
    /// </summary>
    Task<AgencyRosterCheckDto> AgencyRosterCheckAsync(int claimId);

    Task<SaveAgencyRosterCheckResultDto> SaveAgencyRosterCheckAsync(
        int claimId, SaveAgencyRosterCheckRequest request);

    Task DeleteAgencyRosterCheckAsync(int claimId);

    Task<ApprovalsDueDto> ApprovalsDueAsync();

    /// <summary>
    /// Shares the ManagerToDoListRowDto row type with the other to-do-list methods below, which is
    /// what lets their rows sit in one combined list.
    /// </summary>
    Task<List<ManagerToDoListRowDto>> ApprovalsToDoListRowsAsync();

    Task<ApptAvailabilityAskResultDto> AskAvailabilityAsync(ApptAvailabilityAskRequest request);

    /// <summary>
    /// Answers with a plain string rather than a result DTO, as the decline and follow-up calls
    /// also do.
    /// </summary>
    Task<string> WithdrawAvailabilityAskAsync(int id);

    Task<string> DeclineAvailabilityAskAsync(int id, string note);

    Task<List<ManagerToDoListRowDto>> AvailabilityToDoListRowsAsync();

    /// <summary>
    /// ApptAttendanceAnswer is generic and is reused here with two payload types:
    /// ApptAttendanceResultDto for writes and ApptAttendanceAskDto for reads.
    /// </summary>
    Task<ApptAttendanceAnswer<ApptAttendanceResultDto>> RecordAttendanceAsync(
        ApptAttendanceRequest request);

    Task<ApptAttendanceAnswer<ApptAttendanceAskDto>> GetAttendanceAskAsync(string key);

    /// <summary>
    /// Batch form of GetAttendanceAskAsync; like GetActsManyAsync, repeated keys can yield only one
    /// dictionary entry.
    /// </summary>
    Task<Dictionary<string, ApptAttendanceAnswer<ApptAttendanceAskDto>>> GetAttendanceAsksAsync(
        IReadOnlyList<string> keys);

    Task<ApptMyAttendanceDto> GetMyAttendanceAsync(DateTime from, DateTime to);

    Task<List<ManagerToDoListRowDto>> AttendanceToDoListRowsAsync();

    Task<ApptAttendanceAnswer<ApptAttendanceResultDto>> RecordAttendanceEntryAsync(
        ApptAttendanceEntryRequest request);

    /// <summary>
    /// This and the other settings getters take a nullable date, so null is a legal argument whose
    /// meaning is set by the implementation.
    /// </summary>
    Task<ApptAttendanceSettingsDto> GetAttendanceSettingsAsync(DateTime? on);

    Task<ApptAttendanceSettingsResultDto> UpdateAttendanceSettingsAsync(
        ApptAttendanceSettingsRequest request);

    Task<ApptAvailabilityDto> GetAvailabilityAsync(int personId);

    /// <summary>
    /// Each Save and Check pair below shares its request type and the ApptBlockResultDto return, so
    /// a check result has the same shape as the save result and the same request object can be sent
    /// to both.
    /// </summary>
    Task<ApptBlockResultDto> SaveWeeklyBlockAsync(ApptWeeklyBlockRequest request);

    Task<ApptBlockResultDto> CheckWeeklyBlockAsync(ApptWeeklyBlockRequest request);

    Task<ApptBlockResultDto> SaveDayBlockAsync(ApptDayBlockRequest request);

    Task<ApptBlockResultDto> CheckDayBlockAsync(ApptDayBlockRequest request);

    Task<ApptBlockResultDto> SaveClientAwayAsync(ApptClientAwayRequest request);

    Task<ApptBlockResultDto> CheckClientAwayAsync(ApptClientAwayRequest request);

    Task<ApptBlockResultDto> StopBlockSeriesAsync(ApptStopBlockRequest request);

    Task<ApptBlockResultDto> RemoveBlockAsync(ApptRemoveBlockRequest request);

    Task<ApptBookResultDto> BookAsync(ApptBookRequest request);

    Task<ApptBookCheckDto> CheckBookingAsync(ApptBookCheckRequest request);

    /// <summary>
    /// The bool copy is passed straight through with the key; the interface puts no rule on it.
    /// </summary>
    Task<ApptBookDraftDto> GetBookDraftAsync(string key, bool copy);

    Task<ApptBookChoicesDto> GetBookChoicesAsync(DateTime date);

    Task<ApptBookResultDto> ChangeWorkerAsync(ApptChangeWorkerRequest request);

    Task<ApptBookResultDto> StaffCannotComeAsync(ApptCannotComeRequest request);

    Task<ApptBookPlaceResultDto> BookPlaceFromAddressAsync(ApptBookPlaceRequest request);

    Task<ApptBookChoicesDto> GetPlaceChoicesAsync(string key);

    Task<ApptWriteResultDto> ChangePlaceAsync(ApptChangePlaceRequest request);

    Task<ApptCancellationSettingsDto> GetCancellationSettingsAsync(DateTime? on);

    Task<ApptCancellationSettingsResultDto> UpdateCancellationSettingsAsync(ApptCancellationSettingsRequest request);

    /// <summary>
    /// extraMinutes is a plain int, so the signature itself does not bar negative values.
    /// </summary>
    Task<ApptFreeCarsDto> GetFreeCarsAsync(string key, bool allDay, int extraMinutes);

    Task<ApptWriteResultDto> AssignCarAsync(ApptCarAssignRequest request);

    Task<ApptWriteResultDto> RemoveCarAsync(ApptCarRemoveRequest request);

    /// <summary>
    /// The upper bound here is named end, while most range methods in this interface name it to.
    /// </summary>
    Task<List<ApptShiftCardDto>> ClientCardsForClaimsAsync(int clientId, DateTime from, DateTime end);

    Task<ApptClaimSettingsDto> GetClaimSettingsAsync();

    Task<ApptClaimSettingsResultDto> UpdateClaimSettingsAsync(ApptClaimSettingsRequest request);

    Task<ApptCentreDto> GetCentreAsync();

    Task<ApptRosterDto> GetRosterAsync(ApptRosterQuery query);

    Task<ApptHouseRosterDto> GetHouseRosterAsync(int houseId, DateTime from, DateTime to);

    Task<ApptHouseRosterDto> GetSiteRosterAsync(int siteId, DateTime from, DateTime to);

    /// <summary>
    /// teamIds is optional and defaults to null, as in GetReviewWorkersAsync and GetTrendsAsync.
    /// </summary>
    Task<ApptCountsDto> GetCountsAsync(IReadOnlyCollection<int>? teamIds = null);

    Task<ApptShiftDetailDto> GetShiftAsync(string key);

    /// <summary>
    /// Unlike the dictionary batches, this returns a list, so a caller cannot look a shift up by
    /// key without scanning it.
    /// </summary>
    Task<List<ApptShiftDetailDto>> GetShiftsAsync(IReadOnlyList<string> keys);

    Task<ApptReviewWorkersDto> GetReviewWorkersAsync(IReadOnlyCollection<int>? teamIds = null);

    Task<ApptReviewDayDto> GetReviewDayAsync(int workerId, DateTime date);

    Task<ApptWriteResultDto> ApproveAsync(ApptApproveRequest request);

    Task<ApptWriteResultDto> UndoApprovalAsync(ApptUndoRequest request);

    Task<ApptReviewListDto> GetReviewListAsync(ApptReviewListQuery query);

    Task<ApptPersonSummaryDto> GetPersonSummaryAsync(int? workerId, DateTime date);

    Task<ApptApproveSuggestedResultDto> ApproveSuggestedAsync(ApptApproveSuggestedRequest request);

    Task<ApptWriteResultDto> ReopenAsync(ApptReopenRequest request);

    /// <summary>
    /// Takes the same ApptReopenRequest as ReopenAsync, so one request object can feed either call.
    /// </summary>
    Task<ApptWriteResultDto> KeepEarlierAsync(ApptReopenRequest request);

    Task<ApptCoverSeatsDto> GetCoverSeatsAsync(int days);

    Task<ApptCoverCandidatesDto> GetCoverCandidatesAsync(string key);

    /// <summary>
    /// Same parameter and return types as GetCoverCandidatesAsync, so callers can switch between
    /// the two without changing their handling.
    /// </summary>
    Task<ApptCoverCandidatesDto> GetCoverCandidatesIfVacatedAsync(string key);

    Task<ApptWriteResultDto> GiveAsync(ApptGiveRequest request);

    Task<List<ApptHistoryRowDto>> GetHistoryAsync(int days);

    /// <summary>
    /// Overload adding a nullable int take and a nullable long before; the single-argument form has
    /// no way to pass either.
    /// </summary>
    Task<List<ApptHistoryRowDto>> GetHistoryAsync(int days, int? take, long? before);

    /// <summary>
    /// clientId is a required int here, whereas GetActsAsync takes it as nullable.
    /// </summary>
    Task<ApptShiftDetailDto> GetShiftAsClientAsync(string key, int clientId);

    Task<ApptVisitExpensesDto> GetVisitExpensesAsync(string key);

    Task<ApptStartExpenseResultDto> StartExpenseAsync(ApptStartExpenseRequest request);

    Task<ApptExtendDto> ExtendCheckAsync(ApptExtendRequest request);

    /// <summary>
    /// ExtendCheckAsync and ExtendAsync share both the request and the ApptExtendDto return, so the
    /// check's answer has the same shape as the real extend.
    /// </summary>
    Task<ApptExtendDto> ExtendAsync(ApptExtendRequest request);

    Task<List<ApptFeedbackAskDto>> GetFeedbackAsksAsync();

    Task<string> SaveFeedbackAsync(ApptFeedbackRequest request);

    Task<List<ManagerToDoListRowDto>> FeedbackToDoListRowsAsync();

    Task<ApptWriteResultDto> ChangeBehindFenceAsync(ApptFenceChangeRequest request);

    Task<ApptWriteResultDto> AddNoteAsync(ApptAddNoteRequest request);

    Task<ApptGroupResultDto> CreateGroupAsync(ApptGroupCreateRequest request);

    Task<ApptGroupResultDto> LeaveGroupAsync(ApptGroupLeaveRequest request);

    Task<ApptGroupResultDto> UpdateGroupAsync(ApptGroupUpdateRequest request);

    Task<ApptGroupResultDto> UngroupAsync(ApptGroupUngroupRequest request);

    Task<ApptHoldConversionDto> GetHoldConversionAsync();

    Task<ApptHoldConvertResultDto> ConvertHoldsAsync(ApptHoldConvertRequest request);

    Task<ApptHolidayRosterDto> GetHolidayRosterAsync(DateTime? date);

    Task<ApptHolidayStaffListDto> GetHolidayStaffAsync(DateTime date);

    Task<ApptHolidaySuggestionDto> SuggestHolidayRosterAsync(ApptHolidaySuggestRequest request);

    Task<ApptHolidayAcceptResultDto> AcceptHolidayRosterAsync(ApptHolidayAcceptRequest request);

    Task<ApptWriteResultDto> SetMustCoverAsync(ApptMustCoverRequest request);

    Task<List<ManagerToDoListRowDto>> HolidayToDoListRowsAsync();

    Task<ApptWriteResultDto> SetHolidayDecisionAsync(ApptHolidayDecideRequest request);

    Task<ApptWriteResultDto> WorkShiftDuringLeaveAsync(ApptWorkDuringLeaveRequest request);

    Task<ApptMustCoverDto> GetMustCoverAsync(int clientId);

    Task<ApptStaffHoursDto> GetStaffHoursAsync(int personId, DateTime date, ApptStaffHoursRange range);

    Task<ApptFundedHoursDto> GetFundedHoursAsync(int clientId, DateTime date, ApptFundedHoursRange range);

    Task<ApptPeopleHoursDto> GetPeopleHoursAsync(int offset);

    /// <summary>
    /// This and the next two methods take the same span, date and nullable to arguments, so one set
    /// of values can drive all three.
    /// </summary>
    Task<ApptPeopleHoursDto> GetPeopleHoursOverAsync(
        ApptPeopleHoursSpan span, DateTime date, DateTime? to);

    Task<ApptHoursAvailabilityDto> GetHoursAvailabilityAsync(
        ApptPeopleHoursSpan span, DateTime date, DateTime? to);

    Task<ApptHoursTravelDto> GetHoursTravelAsync(
        ApptPeopleHoursSpan span, DateTime date, DateTime? to);

    Task<ApptWriteResultDto> SetStaffLunchAsync(ApptStaffLunchRequest request);

    Task<ApptTimesRequestSentDto> SendTimesRequestsAsync(ApptTimesRequestSend request);

    /// <summary>
    /// Takes only an id and a bool, with no request object, so there is nowhere to pass further
    /// detail.
    /// </summary>
    Task<ApptWriteResultDto> CloseTimesRequestAsync(int id, bool accept);

    /// <summary>
    /// The return type is nullable, so callers must handle a null result.
    /// </summary>
    Task<ApptMyTimesRequestDto?> GetMyTimesRequestAsync();

    Task<ApptWriteResultDto> AnswerMyTimesRequestAsync(ApptTimesAnswerRequest request);

    Task<ApptKmOptionsDto> GetKmOptionsAsync(string key);

    Task<ApptWriteResultDto> DecideKmAsync(ApptKmDecideRequest request);

    Task<ApptWriteResultDto> SetPlaceAtAsync(ApptPlaceAtRequest request);

    Task<ApptLeaveSettingsDto> GetLeaveSettingsAsync(DateTime? on);

    Task<ApptLeaveSettingsResultDto> UpdateLeaveSettingsAsync(ApptLeaveSettingsRequest request);

    Task<ApptOffersResultDto> OfferAsync(ApptOfferRequest request);

    Task<ApptOffersResultDto> WithdrawOfferAsync(ApptWithdrawOfferRequest request);

    Task<ApptOffersResultDto> RecordInterestAsync(ApptRecordInterestRequest request);

    Task<ApptWriteResultDto> SetPriorityAsync(ApptSetPriorityRequest request);

    Task<ApptWriteResultDto> ClearNotNeededAsync(ApptClearSeatRequest request);

    /// <summary>
    /// The preview, the apply and the removal all return ApptOffSickDto, so a caller can show any
    /// of them with the same view model.
    /// </summary>
    Task<ApptOffSickDto> OffSickPreviewAsync(ApptOffSickRequest request);

    Task<ApptOffSickDto> OffSickAsync(ApptOffSickRequest request);

    Task<ApptOffSickDto> RemoveOffSickAsync(ApptRemoveOffSickRequest request);

    Task<List<ApptOneClientShiftDto>> GetMyOneClientShiftsNowAsync();

    Task<ApptWriteResultDto> SayNotGoneAheadAsync(ApptNotGoneAheadRequest request);

    Task<ApptWriteResultDto> CorrectTimesAsync(ApptCorrectTimesRequest request);

    Task<ApptMyCoverDto> GetMyCoverAsync();

    Task<ApptMyCoverResultDto> AskForSeatAsync(ApptMyCoverRequest request);

    Task<ApptMyCoverResultDto> WithdrawSeatAskAsync(ApptMyCoverRequest request);

    Task<ApptMyCoverResultDto> AnswerSeatOfferAsync(ApptMyCoverAnswerRequest request);

    Task<ApptWriteResultDto> SetOutcomeAsync(ApptSetOutcomeRequest request);

    /// <summary>
    /// Takes the same request as SetOutcomeAsync but returns ApptOutcomePreviewDto instead of a
    /// write result.
    /// </summary>
    Task<ApptOutcomePreviewDto> PreviewOutcomeAsync(ApptSetOutcomeRequest request);

    Task<ApptWriteResultDto> ClearOutcomeAsync(ApptClearOutcomeRequest request);

    Task<ApptWriteResultDto> RemoveVisitAsync(ApptRemoveRequest request);

    Task<ApptWriteResultDto> RestoreVisitAsync(ApptRestoreRequest request);

    Task<ApptWriteResultDto> DeletePendingAsync(ApptPendingRequest request);

    Task<ApptWriteResultDto> SendPendingNowAsync(ApptPendingRequest request);

    Task<ApptOutlookEventDto> GetOutlookEventAsync(int id);

    Task<OutlookMakePlannedResultDto> MakePlannedFromOutlookAsync(OutlookMakePlannedRequest request);

    Task<ApptStartPayQueryResultDto> StartPayQueryAsync(ApptStartPayQueryRequest request);

    Task<ApptPayQueryShiftDto> GetPayQueryShiftAsync(int recordId);

    Task<List<ApptPersonDto>> FindPeopleAsync(string query, ApptPeopleKind kind);

    /// <summary>
    /// The return type is nullable, so a caller must handle null for an id that yields no planned
    /// time.
    /// </summary>
    Task<ApptPlannedTimeDto?> GetPlannedAsync(int id);

    Task<ApptPlannedResultDto> SavePlannedAsync(ApptPlannedSaveRequest request);

    Task<ApptPlannedResultDto> RemovePlannedAsync(ApptPlannedRemoveRequest request);

    Task<List<ApptPlannedNameDto>> GetPlannedNamesAsync();

    /// <summary>
    /// Returns a bare Task, so the caller learns only that the call completed or threw.
    /// </summary>
    Task DropPlannedNameAsync(ApptPlannedNameDropRequest request);

    Task<ApptPlannedRecordResultDto> RecordPlannedAsync(ApptPlannedRecordRequest request);

    Task<ApptPoolCarsDto> GetPoolCarsAsync(DateTime date, int days);

    Task<ApptRosterSharingDto> GetRosterSharingAsync();

    Task<ApptRosterShareResultDto> ShareRosterAsync(ApptRosterShareRequest request);

    Task<ApptRosterShareResultDto> UnshareRosterAsync(ApptRosterShareRequest request);

    Task<List<ManagerToDoListRowDto>> UrgentToDoListRowsAsync();

    Task<List<ManagerToDoListRowDto>> PoolToDoListRowsAsync();

    Task<string> FollowUpAsync(ApptFollowUpRequest request);

    Task<List<ApptRoutineMissDto>> GetStaffRoutineMissesAsync(
        int staffId, DateTime from, DateTime to);

    Task<ApptRoutinesDto> GetRoutinesAsync(int clientId, DateTime date);

    Task<ApptRoutineOutcomesDto> GetRoutineOutcomesAsync(int clientId, int weeks);

    Task<ApptRoutineRosterDto> GetRoutineRosterAsync(int clientId, int days);

    Task<List<ApptSpareDto>> GetSpareAsync(
        IReadOnlyCollection<int> workerIds, DateTime from, DateTime to);

    Task<ApptTravelGapReasonResultDto> SetTravelGapReasonAsync(ApptTravelGapReasonRequest request);

    Task<ApptSupervisionAnswerDto?> GetSupervisionAsync(string key);

    /// <summary>
    /// Overload adding an int staff argument; the nullable return means callers of both forms must
    /// handle null.
    /// </summary>
    Task<ApptSupervisionAnswerDto?> GetSupervisionAsync(string key, int staff);

    Task<ApptPersonSupervisionsDto> GetPersonSupervisionsAsync(int personId);

    /// <summary>
    /// staff defaults to 0 when omitted; as with any optional argument, the value is fixed into
    /// each call site at compile time.
    /// </summary>
    Task<ApptSupervisionRecordsDto> GetSupervisionRecordsAsync(string key, int person, string kind,
        int staff = 0);

    Task<ApptSupervisionResultDto> TapSupervisionAsync(ApptSupervisionTapRequest request);

    Task<ApptSupervisionResultDto> StartSupervisionAsync(ApptSupervisionActRequest request);

    Task<ApptSupervisionResultDto> KeepGoingAsync(ApptSupervisionKeepGoingRequest request);

    Task<ApptSupervisionResultDto> AddSupervisionNoteAsync(ApptSupervisionNoteRequest request);

    /// <summary>
    /// The note id is passed separately from the request, which is the same type
    /// AddSupervisionNoteAsync takes.
    /// </summary>
    Task<ApptSupervisionResultDto> UpdateSupervisionNoteAsync(int noteId, ApptSupervisionNoteRequest request);

    Task<ApptSupervisionResultDto> DeleteSupervisionNoteAsync(int noteId, string key);

    /// <summary>
    /// Keys are ints and values are nullable ints, so a null value is a legal entry the
    /// implementation must handle.
    /// </summary>
    Task SetSupervisionCopiesAsync(IReadOnlyDictionary<int, int?> copied);

    Task<ApptSupervisionResultDto> ClaimSupervisionAsync(ApptSupervisionClaimRequest request);

    Task<ApptSupervisionResultDto> FinishSupervisionAsync(ApptSupervisionActRequest request);

    Task<ApptSupervisionResultDto> SetSupervisionHowAsync(ApptSupervisionHowRequest request);

    Task<ApptSupervisionResultDto> SetSupervisionLeadAsync(ApptSupervisionLeadRequest request);

    Task<ApptSupervisionResultDto> SaySupervisionHappenedAsync(ApptSupervisionHappenedRequest request);

    Task<ApptSupervisionResultDto> AnswerSupervisionActionAsync(int noteId, ApptSupervisionAnswerRequest request);

    Task SetSupervisionPrefsAsync(ApptSupervisionPrefsRequest request);

    Task SetSupervisionFocusAsync(ApptSupervisionFocusRequest request);

    /// <summary>
    /// The tuple's two strings are unnamed, so callers read Item1 and Item2 and must keep to their
    /// order.
    /// </summary>
    Task<(string, string)> SupervisionJournalProblemAsync(string key, int journalId);

    Task<ApptSupervisionResultDto> SupervisionAnswerAsync(string key, string problem);

    Task<List<ManagerToDoListRowDto>> SupervisionToDoListRowsAsync();

    Task<ApptSupervisionSettingsDto> GetSupervisionSettingsAsync(DateTime? on);

    Task<ApptSupervisionSettingsResultDto> UpdateSupervisionSettingsAsync(ApptSupervisionSettingsRequest request);

    Task<ApptTeamPeopleDto> GetTeamPeopleAsync();

    Task<ApptTimelineDto> GetTimelineAsync(int workerId, DateTime from, DateTime to);

    Task<ApptReviewListDto> GetClientListAsync(int clientId, DateTime from, DateTime to);

    Task<ApptPersonSummaryDto> GetClientSummaryAsync(int clientId, DateTime date);

    Task<ApptMyRouteDto> GetMyRouteAsync(DateTime from, DateTime to);

    Task<ApptTimesheetsDto> GetTimesheetsAsync(DateTime from, DateTime to, int? teamId);

    /// <summary>
    /// Overload taking one query object in place of the separate from, to and teamId arguments.
    /// </summary>
    Task<ApptTimesheetsDto> GetTimesheetsAsync(ApptTimesheetsQuery query);

    Task<ApptTravelSettingsDto> GetTravelSettingsAsync(DateTime? on);

    Task<ApptTravelSettingsResultDto> UpdateTravelSettingsAsync(ApptTravelSettingsRequest request);

    Task<ApptTrendsDto> GetTrendsAsync(DateTime? from, DateTime? to,
        IReadOnlyCollection<int>? teamIds = null);

    Task<ApptTrendPersonDto> GetTrendPersonAsync(int personId, DateTime? from, DateTime? to);

    Task<ApptTypeSettingsDto> GetTypeSettingsAsync(DateTime? on);

    /// <summary>
    /// The id is passed beside the request rather than inside it, as UpdateTypeTagAsync also does.
    /// </summary>
    Task<ApptTypeResultDto> UpdateTypeAsync(int id, ApptTypeSaveRequest request);

    Task<ApptTypeResultDto> AddTypeAsync(ApptTypeAddRequest request);

    Task<ApptTypeResultDto> AddTypeTagAsync(ApptTypeTagSaveRequest request);

    Task<ApptTypeResultDto> UpdateTypeTagAsync(int id, ApptTypeTagSaveRequest request);
}
