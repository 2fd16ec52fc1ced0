/*
 * Forwards the appointment-centre part of IRaldalioApiClient to _innerClient. Every member here
 * passes its arguments through unchanged and returns the inner client's task as is. None of them
 * looks up, writes or evicts a cache entry, so rosters, hours, supervision records and the rest
 * always come from the inner client. Because the members are expression-bodied and not async, an
 * exception the inner client throws before returning its task is raised synchronously from these
 * methods, while a fault inside the task reaches the caller through that same task. Nulls, zeros
 * and empty collections are not checked here; callers get whatever the inner client does with
 * them.
 */
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.AppointmentCentre;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;

namespace Raldalio.Client;

public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    /// <summary>
    /// The write result comes straight from the inner client. It is not inspected or logged here,
    /// and no cached data is touched after the pool car change.
    /// </summary>
    public Task<ApptWriteResultDto> AssignPoolCarAsync(ApptCarAssignRequest request)
        => _innerClient.AssignPoolCarAsync(request);

    public Task<ApptWriteResultDto> RemovePoolCarAsync(ApptCarRemoveRequest request)
        => _innerClient.RemovePoolCarAsync(request);

    /// <summary>
    /// Claim settings are fetched from the inner client on every call. No copy is kept between
    /// GetClaimSettingsAsync and UpdateClaimSettingsAsync, so a read right after an update returns
    /// whatever the inner client returns.
    /// </summary>
    public Task<ApptClaimSettingsDto> GetClaimSettingsAsync()
        => _innerClient.GetClaimSettingsAsync();

    public Task<ApptClaimSettingsResultDto> UpdateClaimSettingsAsync(ApptClaimSettingsRequest request)
        => _innerClient.UpdateClaimSettingsAsync(request);

    public Task<ApptCentreDto> GetAppointmentCentreAsync()
        => _innerClient.GetAppointmentCentreAsync();

    /// <summary>
    /// Default parameter values on a class method only apply when the caller holds the concrete
    /// type. Through IRaldalioApiClient the interface's own defaults are used, so the two sets must
    /// be kept in step.
    /// </summary>
    public Task<ApptRosterDto> GetRosterAsync(
        DateTime from, DateTime to, ApptRosterScope scope,
        int? teamId = null, IReadOnlyCollection<int>? people = null,
        int? asClientId = null)
        => _innerClient.GetRosterAsync(from, to, scope, teamId, people, asClientId);

    /// <summary>
    /// This overload has no defaults, so it is chosen only when all seven arguments are given. A
    /// call with just from, to and scope binds to the overload above, which forwards the
    /// six-argument inner call without cannotCome. For example, GetRosterAsync(a, b, s, null, null,
    /// null, true) lands here.
    /// </summary>
    public Task<ApptRosterDto> GetRosterAsync(
        DateTime from, DateTime to, ApptRosterScope scope,
        int? teamId, IReadOnlyCollection<int>? people,
        int? asClientId, bool cannotCome)
        => _innerClient.GetRosterAsync(from, to, scope, teamId, people, asClientId, cannotCome);

    /// <summary>
    /// GetHouseRosterAsync and GetSiteRosterAsync return the same ApptHouseRosterDto and take the
    /// same argument shape, so swapping their inner targets would still compile. Each must keep
    /// calling its same-named inner method.
    /// </summary>
    public Task<ApptHouseRosterDto> GetHouseRosterAsync(
        int houseId, DateTime from, DateTime to)
        => _innerClient.GetHouseRosterAsync(houseId, from, to);

    public Task<ApptHouseRosterDto> GetSiteRosterAsync(
        int siteId, DateTime from, DateTime to)
        => _innerClient.GetSiteRosterAsync(siteId, from, to);

    /// <summary>
    /// A null teamIds is forwarded as null, not as an empty collection. Null and an empty list
    /// reach the inner client as distinct values.
    /// </summary>
    public Task<ApptCountsDto> GetAppointmentCountsAsync(
        IReadOnlyCollection<int>? teamIds = null)
        => _innerClient.GetAppointmentCountsAsync(teamIds);

    /// <summary>
    /// key is passed through as given; a null or empty string is not rejected here. asClientId
    /// defaults to null.
    /// </summary>
    public Task<ApptShiftDetailDto> GetApptShiftAsync(string key, int? asClientId = null)
        => _innerClient.GetApptShiftAsync(key, asClientId);

    public Task<ApptReviewWorkersDto> GetReviewWorkersAsync(
        IReadOnlyCollection<int>? teamIds = null)
        => _innerClient.GetReviewWorkersAsync(teamIds);

    public Task<ApptReviewDayDto> GetReviewDayAsync(int workerId, DateTime date)
        => _innerClient.GetReviewDayAsync(workerId, date);

    public Task<ApptWriteResultDto> ApproveVisitAsync(ApptApproveRequest request)
        => _innerClient.ApproveVisitAsync(request);

    public Task<ApptWriteResultDto> UndoVisitApprovalAsync(ApptUndoRequest request)
        => _innerClient.UndoVisitApprovalAsync(request);

    /// <summary>
    /// workerId is nullable but has no default, so callers must still supply it, null included,
    /// while teamIds may be left out.
    /// </summary>
    public Task<ApptReviewListDto> GetReviewListAsync(
        int? workerId, DateTime from, DateTime to,
        IReadOnlyCollection<int>? teamIds = null)
        => _innerClient.GetReviewListAsync(workerId, from, to, teamIds);

    /// <summary>
    /// workerId defaults to null and is forwarded as null when omitted.
    /// </summary>
    public Task<ApptPersonSummaryDto> GetApptPayRunAsync(
        DateTime date, int? workerId = null)
        => _innerClient.GetApptPayRunAsync(date, workerId);

    public Task<ApptApproveSuggestedResultDto> ApproveSuggestedAsync(
        ApptApproveSuggestedRequest request)
        => _innerClient.ApproveSuggestedAsync(request);

    /// <summary>
    /// ReopenVisitAsync and KeepEarlierDecisionAsync accept the same ApptReopenRequest and return
    /// the same result type. A swapped inner target would compile without complaint, so each must
    /// stay bound to its same-named inner method.
    /// </summary>
    public Task<ApptWriteResultDto> ReopenVisitAsync(ApptReopenRequest request)
        => _innerClient.ReopenVisitAsync(request);

    public Task<ApptWriteResultDto> KeepEarlierDecisionAsync(ApptReopenRequest request)
        => _innerClient.KeepEarlierDecisionAsync(request);

    /// <summary>
    /// days goes straight to the inner client; zero or negative values are not rejected here.
    /// </summary>
    public Task<ApptCoverSeatsDto> GetCoverSeatsAsync(int days)
        => _innerClient.GetCoverSeatsAsync(days);

    public Task<ApptCoverCandidatesDto> GetCoverCandidatesAsync(string key)
        => _innerClient.GetCoverCandidatesAsync(key);

    /// <summary>
    /// Takes the same key and returns the same DTO as GetCoverCandidatesAsync; only the inner
    /// method called tells the two apart.
    /// </summary>
    public Task<ApptCoverCandidatesDto> GetCoverCandidatesIfVacatedAsync(string key)
        => _innerClient.GetCoverCandidatesIfVacatedAsync(key);

    public Task<ApptWriteResultDto> GiveSeatAsync(ApptGiveRequest request)
        => _innerClient.GiveSeatAsync(request);

    public Task<List<ApptHistoryRowDto>> GetApptHistoryAsync(int days)
        => _innerClient.GetApptHistoryAsync(days);

    /// <summary>
    /// days, take and before are forwarded in that order. A null before is passed as null rather
    /// than being replaced with a default.
    /// </summary>
    public Task<List<ApptHistoryRowDto>> GetApptHistoryPageAsync(
        int days, int take, long? before)
        => _innerClient.GetApptHistoryPageAsync(days, take, before);

    public Task<ApptVisitExpensesDto> GetVisitExpensesAsync(string key)
        => _innerClient.GetVisitExpensesAsync(key);

    public Task<ApptStartExpenseResultDto> StartVisitExpenseAsync(
        ApptStartExpenseRequest request)
        => _innerClient.StartVisitExpenseAsync(request);

    /// <summary>
    /// CheckExtendShiftAsync and ExtendShiftAsync share both ApptExtendRequest and ApptExtendDto.
    /// Only the inner method called separates the check from the extension.
    /// </summary>
    public Task<ApptExtendDto> CheckExtendShiftAsync(ApptExtendRequest request)
        => _innerClient.CheckExtendShiftAsync(request);

    public Task<ApptExtendDto> ExtendShiftAsync(ApptExtendRequest request)
        => _innerClient.ExtendShiftAsync(request);

    public Task<List<ApptFeedbackAskDto>> GetFeedbackAsksAsync()
        => _innerClient.GetFeedbackAsksAsync();

    /// <summary>
    /// Returns a plain Task, so completion or failure of the inner task is the only signal the
    /// caller receives.
    /// </summary>
    public Task SaveFeedbackAsync(ApptFeedbackRequest request)
        => _innerClient.SaveFeedbackAsync(request);

    public Task<ApptWriteResultDto> ChangeVisitBehindFenceAsync(
        ApptFenceChangeRequest request)
        => _innerClient.ChangeVisitBehindFenceAsync(request);

    public Task<ApptWriteResultDto> AddVisitNoteAsync(ApptAddNoteRequest request)
        => _innerClient.AddVisitNoteAsync(request);

    public Task<ApptGroupResultDto> CreateVisitGroupAsync(
        ApptGroupCreateRequest request)
        => _innerClient.CreateVisitGroupAsync(request);

    public Task<ApptGroupResultDto> LeaveVisitGroupAsync(
        ApptGroupLeaveRequest request)
        => _innerClient.LeaveVisitGroupAsync(request);

    public Task<ApptGroupResultDto> UpdateVisitGroupAsync(
        ApptGroupUpdateRequest request)
        => _innerClient.UpdateVisitGroupAsync(request);

    public Task<ApptGroupResultDto> UngroupVisitsAsync(
        ApptGroupUngroupRequest request)
        => _innerClient.UngroupVisitsAsync(request);

    /// <summary>
    /// The result type is nullable; a null from the inner client reaches the caller unchanged.
    /// </summary>
    public Task<ApptHoldConversionDto?> GetHoldConversionAsync()
        => _innerClient.GetHoldConversionAsync();

    public Task<ApptHoldConvertResultDto> ConvertHoldsAsync(ApptHoldConvertRequest request)
        => _innerClient.ConvertHoldsAsync(request);

    /// <summary>
    /// range defaults to ApptStaffHoursRange.Ending here, while GetApptFundedHoursAsync below
    /// defaults to ApptFundedHoursRange.Starting. Both defaults follow the rule noted on
    /// GetRosterAsync about interface and class defaults.
    /// </summary>
    public Task<ApptStaffHoursDto> GetApptStaffHoursAsync(
        int personId, DateTime date,
        ApptStaffHoursRange range = ApptStaffHoursRange.Ending)
        => _innerClient.GetApptStaffHoursAsync(personId, date, range);

    public Task<ApptFundedHoursDto> GetApptFundedHoursAsync(
        int clientId, DateTime date,
        ApptFundedHoursRange range = ApptFundedHoursRange.Starting)
        => _innerClient.GetApptFundedHoursAsync(clientId, date, range);

    /// <summary>
    /// offset defaults to 0 and is forwarded as is. Negative offsets are not rejected here.
    /// </summary>
    public Task<ApptPeopleHoursDto> GetPeopleHoursAsync(int offset = 0)
        => _innerClient.GetPeopleHoursAsync(offset);

    /// <summary>
    /// The three span-based hours reads forward span, date and to in the same order. to stays null
    /// when it is omitted.
    /// </summary>
    public Task<ApptPeopleHoursDto> GetPeopleHoursOverAsync(
        ApptPeopleHoursSpan span, DateTime date, DateTime? to = null)
        => _innerClient.GetPeopleHoursOverAsync(span, date, to);

    public Task<ApptHoursAvailabilityDto> GetHoursAvailabilityAsync(
        ApptPeopleHoursSpan span, DateTime date, DateTime? to = null)
        => _innerClient.GetHoursAvailabilityAsync(span, date, to);

    public Task<ApptHoursTravelDto> GetHoursTravelAsync(
        ApptPeopleHoursSpan span, DateTime date, DateTime? to = null)
        => _innerClient.GetHoursTravelAsync(span, date, to);

    public Task<ApptWriteResultDto> SetStaffLunchAsync(ApptStaffLunchRequest request)
        => _innerClient.SetStaffLunchAsync(request);

    public Task<ApptTimesRequestSentDto> SendTimesRequestsAsync(
        ApptTimesRequestSend request)
        => _innerClient.SendTimesRequestsAsync(request);

    /// <summary>
    /// id and accept pass straight through. No check is made here that the id exists or is still
    /// open.
    /// </summary>
    public Task<ApptWriteResultDto> CloseTimesRequestAsync(int id, bool accept)
        => _innerClient.CloseTimesRequestAsync(id, accept);

    public Task<ApptMyTimesRequestDto> GetMyTimesRequestAsync()
        => _innerClient.GetMyTimesRequestAsync();

    public Task<ApptWriteResultDto> AnswerMyTimesRequestAsync(
        ApptTimesAnswerRequest request)
        => _innerClient.AnswerMyTimesRequestAsync(request);

    public Task<ApptKmOptionsDto> GetVisitKmOptionsAsync(string key)
        => _innerClient.GetVisitKmOptionsAsync(key);

    public Task<ApptWriteResultDto> DecideVisitKmAsync(ApptKmDecideRequest request)
        => _innerClient.DecideVisitKmAsync(request);

    public Task<ApptWriteResultDto> SetVisitPlaceAtAsync(ApptPlaceAtRequest request)
        => _innerClient.SetVisitPlaceAtAsync(request);

    /// <summary>
    /// on defaults to null, and that null is forwarded unchanged.
    /// </summary>
    public Task<ApptLeaveSettingsDto> GetLeaveSettingsAsync(DateTime? on = null)
        => _innerClient.GetLeaveSettingsAsync(on);

    public Task<ApptLeaveSettingsResultDto> UpdateLeaveSettingsAsync(
        ApptLeaveSettingsRequest request)
        => _innerClient.UpdateLeaveSettingsAsync(request);

    /// <summary>
    /// OfferSeatAsync, WithdrawSeatOfferAsync and RecordSeatInterestAsync all return the inner
    /// client's ApptOffersResultDto without change.
    /// </summary>
    public Task<ApptOffersResultDto> OfferSeatAsync(ApptOfferRequest request)
        => _innerClient.OfferSeatAsync(request);

    public Task<ApptOffersResultDto> WithdrawSeatOfferAsync(
        ApptWithdrawOfferRequest request)
        => _innerClient.WithdrawSeatOfferAsync(request);

    public Task<ApptOffersResultDto> RecordSeatInterestAsync(
        ApptRecordInterestRequest request)
        => _innerClient.RecordSeatInterestAsync(request);

    public Task<ApptWriteResultDto> SetSeatPriorityAsync(
        ApptSetPriorityRequest request)
        => _innerClient.SetSeatPriorityAsync(request);

    public Task<ApptWriteResultDto> ClearSeatAsync(ApptClearSeatRequest request)
        => _innerClient.ClearSeatAsync(request);

    /// <summary>
    /// PreviewOffSickAsync and RecordOffSickAsync take the same ApptOffSickRequest and return the
    /// same DTO. Only the inner target separates a preview from a recording, so the two bodies must
    /// not be exchanged.
    /// </summary>
    public Task<ApptOffSickDto> PreviewOffSickAsync(ApptOffSickRequest request)
        => _innerClient.PreviewOffSickAsync(request);

    public Task<ApptOffSickDto> RecordOffSickAsync(ApptOffSickRequest request)
        => _innerClient.RecordOffSickAsync(request);

    public Task<ApptOffSickDto> RemoveOffSickAsync(ApptRemoveOffSickRequest request)
        => _innerClient.RemoveOffSickAsync(request);

    public Task<ApptWriteResultDto> SayShiftNotGoneAheadAsync(ApptNotGoneAheadRequest request)
        => _innerClient.SayShiftNotGoneAheadAsync(request);

    public Task<ApptWriteResultDto> CorrectShiftTimesAsync(ApptCorrectTimesRequest request)
        => _innerClient.CorrectShiftTimesAsync(request);

    public Task<ApptMyCoverDto> GetMyOpenShiftsAsync()
        => _innerClient.GetMyOpenShiftsAsync();

    /// <summary>
    /// AskForOpenShiftAsync and WithdrawOpenShiftAskAsync share ApptMyCoverRequest and the result
    /// type. Each must keep calling its same-named inner method.
    /// </summary>
    public Task<ApptMyCoverResultDto> AskForOpenShiftAsync(ApptMyCoverRequest request)
        => _innerClient.AskForOpenShiftAsync(request);

    public Task<ApptMyCoverResultDto> WithdrawOpenShiftAskAsync(ApptMyCoverRequest request)
        => _innerClient.WithdrawOpenShiftAskAsync(request);

    public Task<ApptMyCoverResultDto> AnswerOpenShiftOfferAsync(ApptMyCoverAnswerRequest request)
        => _innerClient.AnswerOpenShiftOfferAsync(request);

    public Task<ApptWriteResultDto> SetVisitOutcomeAsync(ApptSetOutcomeRequest request)
        => _innerClient.SetVisitOutcomeAsync(request);

    /// <summary>
    /// Uses the same ApptSetOutcomeRequest as SetVisitOutcomeAsync. Only the inner method decides
    /// whether the outcome is previewed or written.
    /// </summary>
    public Task<ApptOutcomePreviewDto> PreviewVisitOutcomeAsync(ApptSetOutcomeRequest request)
        => _innerClient.PreviewVisitOutcomeAsync(request);

    public Task<ApptWriteResultDto> ClearVisitOutcomeAsync(ApptClearOutcomeRequest request)
        => _innerClient.ClearVisitOutcomeAsync(request);

    public Task<ApptWriteResultDto> RemoveVisitAsync(ApptRemoveRequest request)
        => _innerClient.RemoveVisitAsync(request);

    public Task<ApptWriteResultDto> RestoreVisitAsync(ApptRestoreRequest request)
        => _innerClient.RestoreVisitAsync(request);

    /// <summary>
    /// DeletePendingAsync and SendPendingNowAsync take the same ApptPendingRequest, so the compiler
    /// cannot catch a swapped target.
    /// </summary>
    public Task<ApptWriteResultDto> DeletePendingAsync(ApptPendingRequest request)
        => _innerClient.DeletePendingAsync(request);

    public Task<ApptWriteResultDto> SendPendingNowAsync(ApptPendingRequest request)
        => _innerClient.SendPendingNowAsync(request);

    /// <summary>
    /// kind defaults to ApptPeopleKind.All. An empty or null query is forwarded without a check.
    /// </summary>
    public Task<List<ApptPersonDto>> FindApptPeopleAsync(
        string query, ApptPeopleKind kind = ApptPeopleKind.All)
        => _innerClient.FindApptPeopleAsync(query, kind);

    public Task<ApptPlannedTimeDto> GetPlannedAsync(int id)
        => _innerClient.GetPlannedAsync(id);

    public Task<ApptPlannedResultDto> SavePlannedAsync(ApptPlannedSaveRequest request)
        => _innerClient.SavePlannedAsync(request);

    public Task<ApptPlannedResultDto> RemovePlannedAsync(ApptPlannedRemoveRequest request)
        => _innerClient.RemovePlannedAsync(request);

    public Task<List<ApptPlannedNameDto>> GetPlannedNamesAsync()
        => _innerClient.GetPlannedNamesAsync();

    public Task DropPlannedNameAsync(ApptPlannedNameDropRequest request)
        => _innerClient.DropPlannedNameAsync(request);

    public Task<ApptPlannedRecordResultDto> RecordPlannedAsync(
        ApptPlannedRecordRequest request)
        => _innerClient.RecordPlannedAsync(request);

    /// <summary>
    /// days defaults to 1 and is forwarded as given.
    /// </summary>
    public Task<ApptPoolCarsDto> GetApptPoolCarsAsync(DateTime date, int days = 1)
        => _innerClient.GetApptPoolCarsAsync(date, days);

    public Task<ApptRosterSharingDto> GetRosterSharingAsync()
        => _innerClient.GetRosterSharingAsync();

    /// <summary>
    /// ShareRosterAsync and UnshareRosterAsync accept the same ApptRosterShareRequest, so only the
    /// inner method called separates sharing from unsharing.
    /// </summary>
    public Task<ApptRosterShareResultDto> ShareRosterAsync(ApptRosterShareRequest request)
        => _innerClient.ShareRosterAsync(request);

    public Task<ApptRosterShareResultDto> UnshareRosterAsync(ApptRosterShareRequest request)
        => _innerClient.UnshareRosterAsync(request);

    public Task<ApptRoutinesDto> GetApptRoutinesAsync(int clientId, DateTime date)
        => _innerClient.GetApptRoutinesAsync(clientId, date);

    public Task<ApptRoutineOutcomesDto> GetApptRoutineOutcomesAsync(int clientId, int weeks)
        => _innerClient.GetApptRoutineOutcomesAsync(clientId, weeks);

    public Task<ApptRoutineRosterDto> GetApptRoutineRosterAsync(int clientId, int days)
        => _innerClient.GetApptRoutineRosterAsync(clientId, days);

    public Task<List<ApptRoutineMissDto>> GetStaffRoutineMissesAsync(
        int staffId, DateTime from, DateTime to)
        => _innerClient.GetStaffRoutineMissesAsync(staffId, from, to);

    /// <summary>
    /// Returns a plain Task with no result, like SaveFeedbackAsync.
    /// </summary>
    public Task FollowUpUrgentAsync(ApptFollowUpRequest request)
        => _innerClient.FollowUpUrgentAsync(request);

    /// <summary>
    /// workerIds is non-nullable here, unlike the optional teamIds parameters elsewhere. It is not
    /// checked for emptiness before forwarding.
    /// </summary>
    public Task<List<ApptSpareDto>> GetApptSpareAsync(
        IReadOnlyCollection<int> workerIds, DateTime from, DateTime to)
        => _innerClient.GetApptSpareAsync(workerIds, from, to);

    public Task<ApptTravelGapReasonResultDto> SetTravelGapReasonAsync(
        ApptTravelGapReasonRequest request)
        => _innerClient.SetTravelGapReasonAsync(request);

    /// <summary>
    /// staff defaults to 0 here and in GetSupervisionRecordsAsync, and 0 is forwarded like any
    /// other value.
    /// </summary>
    public Task<ApptSupervisionAnswerDto> GetSupervisionAsync(string key, int staff = 0)
        => _innerClient.GetSupervisionAsync(key, staff);

    public Task<ApptSupervisionRecordsDto> GetSupervisionRecordsAsync(
        string key, int person, string kind, int staff = 0)
        => _innerClient.GetSupervisionRecordsAsync(key, person, kind, staff);

    public Task<ApptPersonSupervisionsDto> GetPersonSupervisionsAsync(int personId)
        => _innerClient.GetPersonSupervisionsAsync(personId);

    public Task<ApptSupervisionResultDto> TapSupervisionAsync(
        ApptSupervisionTapRequest request)
        => _innerClient.TapSupervisionAsync(request);

    /// <summary>
    /// StartSupervisionAsync and FinishSupervisionAsync both take ApptSupervisionActRequest, so
    /// only the inner target separates starting from finishing.
    /// </summary>
    public Task<ApptSupervisionResultDto> StartSupervisionAsync(
        ApptSupervisionActRequest request)
        => _innerClient.StartSupervisionAsync(request);

    public Task<ApptSupervisionResultDto> KeepGoingSupervisionAsync(
        ApptSupervisionKeepGoingRequest request)
        => _innerClient.KeepGoingSupervisionAsync(request);

    public Task<ApptSupervisionResultDto> AddSupervisionNoteAsync(
        ApptSupervisionNoteRequest request)
        => _innerClient.AddSupervisionNoteAsync(request);

    /// <summary>
    /// noteId travels separately from the request body. Both are forwarded in the same order the
    /// inner method declares.
    /// </summary>
    public Task<ApptSupervisionResultDto> UpdateSupervisionNoteAsync(
        int noteId, ApptSupervisionNoteRequest request)
        => _innerClient.UpdateSupervisionNoteAsync(noteId, request);

    /// <summary>
    /// Takes the key string directly instead of a request object and forwards both values
    /// unchanged.
    /// </summary>
    public Task<ApptSupervisionResultDto> DeleteSupervisionNoteAsync(
        int noteId, string key)
        => _innerClient.DeleteSupervisionNoteAsync(noteId, key);

    public Task<ApptSupervisionResultDto> ClaimSupervisionAsync(
        ApptSupervisionClaimRequest request)
        => _innerClient.ClaimSupervisionAsync(request);

    public Task<ApptSupervisionResultDto> FinishSupervisionAsync(
        ApptSupervisionActRequest request)
        => _innerClient.FinishSupervisionAsync(request);

    public Task<ApptSupervisionResultDto> SaySupervisionHappenedAsync(
        ApptSupervisionHappenedRequest request)
        => _innerClient.SaySupervisionHappenedAsync(request);
}
