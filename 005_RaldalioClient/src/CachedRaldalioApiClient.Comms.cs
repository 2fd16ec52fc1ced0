/*
 * Forwards supervision, appointment-centre, bank-link, caseload, agreement, hazard, client-login,
 * email-centre, phone sign-in, governance, funding-costing and dashboard calls to the wrapped
 * _innerClient, with no cache read, write or eviction on any path. Every member is an expression
 * body that passes its arguments unchanged and returns the inner task object itself. Because
 * nothing is awaited here, results, nulls, faults and cancellations reach the caller exactly as
 * the inner client produces them, and an exception the inner method throws before returning a task
 * surfaces synchronously. The _innerClient field is the only state these members touch, and they
 * require no call order of their own.
 */
using System.Diagnostics.CodeAnalysis;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Payments;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Access;
using Raldalio.Core.Comms;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Core.Dashboards;
using Microsoft.Extensions.Caching.Memory;
namespace Raldalio.Client;

/// <summary>
/// Decorator over <see cref="IRaldalioApiClient"/>. The members in this part
/// pass straight through to the inner client without caching.
/// </summary>
public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    // ── Supervision (direct pass-through; POST writes need no caching) ──

    public Task<ApptSupervisionResultDto> SetSupervisionHowAsync(ApptSupervisionHowRequest request)
        => _innerClient.SetSupervisionHowAsync(request);

    /// <summary>
    /// Like its neighbours, this does not await, so no async state machine is added. The inner task
    /// is handed back as is: awaiting the result awaits the inner call directly, and any exception
    /// appears on that same task.
    /// </summary>
    public Task<ApptSupervisionResultDto> SetSupervisionLeadAsync(ApptSupervisionLeadRequest request)
        => _innerClient.SetSupervisionLeadAsync(request);

    /// <summary>
    /// The note id and the request go through in the same order as received. No lookup or check on
    /// the id happens at this layer, so a zero or unknown id is decided by the inner client.
    /// </summary>
    public Task<ApptSupervisionResultDto> AnswerSupervisionActionAsync(int noteId, ApptSupervisionAnswerRequest request)
        => _innerClient.AnswerSupervisionActionAsync(noteId, request);

    /// <summary>
    /// Returns a plain Task, so the caller learns only success or failure. No result value is
    /// available for this layer to store even if caching were added later.
    /// </summary>
    public Task SetSupervisionPrefsAsync(ApptSupervisionPrefsRequest request)
        => _innerClient.SetSupervisionPrefsAsync(request);

    /// <summary>
    /// A write with no result body. The cache is not touched, so any entry held elsewhere in this
    /// class for supervision data is not evicted by this call.
    /// </summary>
    public Task SetSupervisionFocusAsync(ApptSupervisionFocusRequest request)
        => _innerClient.SetSupervisionFocusAsync(request);

    /// <summary>
    /// Approve, return and edit share the same request type and result type. Only the inner method
    /// chosen decides which action the journal receives, so swapping these bodies would silently
    /// change the action taken.
    /// </summary>
    public Task<ApptSupervisionResultDto> ApproveSupervisionJournalAsync(int journalId, ApptSupervisionJournalRequest request)
        => _innerClient.ApproveSupervisionJournalAsync(journalId, request);

    public Task<ApptSupervisionResultDto> ReturnSupervisionJournalAsync(int journalId, ApptSupervisionJournalRequest request)
        => _innerClient.ReturnSupervisionJournalAsync(journalId, request);

    public Task<ApptSupervisionResultDto> EditSupervisionJournalAsync(int journalId, ApptSupervisionJournalRequest request)
        => _innerClient.EditSupervisionJournalAsync(journalId, request);

    /// <summary>
    /// The null default is forwarded explicitly. The inner client therefore always receives an
    /// argument and never applies its own default. C# binds optional defaults from the static type,
    /// so a call made through IRaldalioApiClient uses the interface's default instead of this one.
    /// </summary>
    public Task<ApptSupervisionSettingsDto> GetSupervisionSettingsAsync(DateTime? on = null)
        => _innerClient.GetSupervisionSettingsAsync(on);

    /// <summary>
    /// Settings are read and updated through this class without a cache. A
    /// GetSupervisionSettingsAsync call made right after this update goes to the inner client
    /// rather than to a stored copy.
    /// </summary>
    public Task<ApptSupervisionSettingsResultDto> UpdateSupervisionSettingsAsync(ApptSupervisionSettingsRequest request)
        => _innerClient.UpdateSupervisionSettingsAsync(request);

    /// <summary>
    /// Takes no arguments. Although it is a read, it is not stored, so every call reaches the inner
    /// client.
    /// </summary>
    public Task<ApptTeamPeopleDto> GetApptTeamPeopleAsync()
        => _innerClient.GetApptTeamPeopleAsync();

    /// <summary>
    /// The from and to values are forwarded without any ordering check or DateTimeKind conversion.
    /// A range with from later than to reaches the inner client exactly as given.
    /// </summary>
    public Task<ApptTimelineDto> GetApptTimelineAsync(int workerId, DateTime from, DateTime to)
        => _innerClient.GetApptTimelineAsync(workerId, from, to);

    /// <summary>
    /// Despite the return type name, this simply forwards the client id and the date range. The
    /// result is not reshaped or filtered here.
    /// </summary>
    public Task<ApptReviewListDto> GetApptClientListAsync(int clientId, DateTime from, DateTime to)
        => _innerClient.GetApptClientListAsync(clientId, from, to);

    /// <summary>
    /// The parameter order here is date then client id, unlike the client-list method above. The
    /// same order is kept on the inner call.
    /// </summary>
    public Task<ApptPersonSummaryDto> GetApptClientPayRunAsync(DateTime date, int clientId)
        => _innerClient.GetApptClientPayRunAsync(date, clientId);

    /// <summary>
    /// No worker or client id is passed. Whatever identifies the person is left entirely to the
    /// inner client.
    /// </summary>
    public Task<ApptMyRouteDto> GetMyRouteAsync(DateTime from, DateTime to)
        => _innerClient.GetMyRouteAsync(from, to);

    /// <summary>
    /// This three-argument overload forwards to the inner three-argument overload, not to the paged
    /// one below. Choosing page bounds therefore stays with the inner client.
    /// </summary>
    public Task<ApptTimesheetsDto> GetApptTimesheetsAsync(DateTime from, DateTime to, int? teamId = null)
        => _innerClient.GetApptTimesheetsAsync(from, to, teamId);

    /// <summary>
    /// skip and take are forwarded without clamping. For example, skip 40 and take 20 reach the
    /// inner client as 40 and 20, and negative or zero values pass through unchanged.
    /// </summary>
    public Task<ApptTimesheetsDto> GetApptTimesheetsAsync(DateTime from, DateTime to, int? teamId, int skip, int take)
        => _innerClient.GetApptTimesheetsAsync(from, to, teamId, skip, take);

    /// <summary>
    /// Same shape as the supervision settings read. An optional on date with a null default is
    /// forwarded explicitly.
    /// </summary>
    public Task<ApptTravelSettingsDto> GetTravelSettingsAsync(DateTime? on = null)
        => _innerClient.GetTravelSettingsAsync(on);

    /// <summary>
    /// The update result is returned without refreshing or storing the travel settings that
    /// GetTravelSettingsAsync returns.
    /// </summary>
    public Task<ApptTravelSettingsResultDto> UpdateTravelSettingsAsync(ApptTravelSettingsRequest request)
        => _innerClient.UpdateTravelSettingsAsync(request);

    /// <summary>
    /// Three optional filters all default to null and are forwarded as given. The teamIds
    /// collection reference is passed on, and this member neither enumerates nor copies it.
    /// </summary>
    public Task<ApptTrendsDto> GetTrendsAsync(DateTime? from = null, DateTime? to = null, IReadOnlyCollection<int>? teamIds = null)
        => _innerClient.GetTrendsAsync(from, to, teamIds);

    /// <summary>
    /// personId is required, while the date bounds are optional. Null bounds reach the inner client
    /// as null.
    /// </summary>
    public Task<ApptTrendPersonDto> GetTrendPersonAsync(int personId, DateTime? from = null, DateTime? to = null)
        => _innerClient.GetTrendPersonAsync(personId, from, to);

    /// <summary>
    /// The optional on date is forwarded in the same way as in the settings reads above.
    /// </summary>
    public Task<ApptTypeSettingsDto> GetAppointmentTypesAsync(DateTime? on = null)
        => _innerClient.GetAppointmentTypesAsync(on);

    /// <summary>
    /// Update takes the type id separately from the request. Add, below, takes only a request, so
    /// the inner client supplies any new id.
    /// </summary>
    public Task<ApptTypeResultDto> UpdateAppointmentTypeAsync(int id, ApptTypeSaveRequest request)
        => _innerClient.UpdateAppointmentTypeAsync(id, request);

    /// <summary>
    /// The returned ApptTypeResultDto is passed back untouched. Any id or message it carries comes
    /// straight from the inner client.
    /// </summary>
    public Task<ApptTypeResultDto> AddAppointmentTypeAsync(ApptTypeAddRequest request)
        => _innerClient.AddAppointmentTypeAsync(request);

    /// <summary>
    /// Tag add and tag update share ApptTypeTagSaveRequest. They differ only by the id argument and
    /// the inner method they call.
    /// </summary>
    public Task<ApptTypeResultDto> AddAppointmentTypeTagAsync(ApptTypeTagSaveRequest request)
        => _innerClient.AddAppointmentTypeTagAsync(request);

    /// <summary>
    /// No cache entry for appointment types exists to refresh here. A later
    /// GetAppointmentTypesAsync reaches the inner client for fresh data.
    /// </summary>
    public Task<ApptTypeResultDto> UpdateAppointmentTypeTagAsync(int id, ApptTypeTagSaveRequest request)
        => _innerClient.UpdateAppointmentTypeTagAsync(id, request);

    // ── Payments tools (Bank links) ──

    public Task<BankLinksDto> GetBankLinksAsync()
        => _innerClient.GetBankLinksAsync();

    /// <summary>
    /// The request is forwarded whole. Any keys in the result are returned to the caller without
    /// being kept in this object.
    /// </summary>
    public Task<BankLinkResultDto> MakeBankLinkKeysAsync(MakeBankLinkKeysRequest request)
        => _innerClient.MakeBankLinkKeysAsync(request);

    // ── Planning Central: caseload feed + journals approved by me ──

    public Task<CaseloadFeedPageDto> GetCaseloadFeedPageAsync(CaseloadFeedQuery query)
        => _innerClient.GetCaseloadFeedPageAsync(query);

    /// <summary>
    /// A caller through this class that omits take gets 200. That value, and any null date bounds,
    /// are forwarded unchanged with no upper limit applied here.
    /// </summary>
    public Task<List<JournalQueueRowDto>> GetJournalsApprovedByMeAsync(
        DateTime? from = null, DateTime? to = null, int take = 200)
        => _innerClient.GetJournalsApprovedByMeAsync(from, to, take);

    // ── Master agreements ──

    public Task<LineAgreementCellsDto> GetLineAgreementCellsAsync(int clientId, int lineId)
        => _innerClient.GetLineAgreementCellsAsync(clientId, lineId);

    /// <summary>
    /// Both ids are required and are forwarded in the order client id then line id, matching the
    /// cells read above.
    /// </summary>
    public Task<LineAgreementsDto> GetLineAgreementsAsync(int clientId, int lineId)
        => _innerClient.GetLineAgreementsAsync(clientId, lineId);

    /// <summary>
    /// Takes only the client id. No line id is involved at this layer.
    /// </summary>
    public Task<AgreementBarDto> GetAgreementBarAsync(int clientId)
        => _innerClient.GetAgreementBarAsync(clientId);

    /// <summary>
    /// The two trailing ids are optional and default to null. Null is forwarded explicitly rather
    /// than omitted.
    /// </summary>
    public Task<AgreementGenerateOptionsDto> GetAgreementGenerateOptionsAsync(
        int clientId, int lineId, int? assessmentId = null, int? againOf = null)
        => _innerClient.GetAgreementGenerateOptionsAsync(clientId, lineId, assessmentId, againOf);

    /// <summary>
    /// Generate, publish, unlock, discard, rebuild, sign, finalise and signature removal all return
    /// AgreementWriteResultDto. None of them updates a stored agreement record here.
    /// </summary>
    public Task<AgreementWriteResultDto> GenerateAgreementAsync(int clientId, GenerateAgreementRequest request)
        => _innerClient.GenerateAgreementAsync(clientId, request);

    /// <summary>
    /// Reads the record fresh on each call. A read right after any agreement write sees whatever
    /// the inner client returns, not an older copy.
    /// </summary>
    public Task<AgreementRecordDto> GetAgreementRecordAsync(int agreementId)
        => _innerClient.GetAgreementRecordAsync(agreementId);

    /// <summary>
    /// The agreement id is the only argument, and no request body is built at this layer.
    /// </summary>
    public Task<AgreementWriteResultDto> PublishAgreementAsync(int agreementId)
        => _innerClient.PublishAgreementAsync(agreementId);

    /// <summary>
    /// Forwarded exactly like publish. The only difference is the inner method called.
    /// </summary>
    public Task<AgreementWriteResultDto> UnlockAgreementAsync(int agreementId)
        => _innerClient.UnlockAgreementAsync(agreementId);

    /// <summary>
    /// Same shape as publish and unlock.
    /// </summary>
    public Task<AgreementWriteResultDto> DiscardAgreementDraftAsync(int agreementId)
        => _innerClient.DiscardAgreementDraftAsync(agreementId);

    /// <summary>
    /// group is an int forwarded without a range check.
    /// </summary>
    public Task<AgreementWriteResultDto> RebuildAgreementGroupAsync(int agreementId, int group)
        => _innerClient.RebuildAgreementGroupAsync(agreementId, group);

    /// <summary>
    /// SignAgreementAsync and SignAgreementForPersonAsync share SignAgreementRequest. The
    /// difference lies only in which inner method is called.
    /// </summary>
    public Task<AgreementWriteResultDto> SignAgreementAsync(int agreementId, SignAgreementRequest request)
        => _innerClient.SignAgreementAsync(agreementId, request);

    /// <summary>
    /// The request object is passed by reference, unchanged.
    /// </summary>
    public Task<AgreementWriteResultDto> SignAgreementForPersonAsync(int agreementId, SignAgreementRequest request)
        => _innerClient.SignAgreementForPersonAsync(agreementId, request);

    /// <summary>
    /// Both ids are forwarded in the order agreement then signature.
    /// </summary>
    public Task<AgreementWriteResultDto> RemoveAgreementSignatureAsync(int agreementId, int signatureId)
        => _innerClient.RemoveAgreementSignatureAsync(agreementId, signatureId);

    /// <summary>
    /// Finalise returns the same result type as the other agreement writes. The result is passed
    /// back untouched.
    /// </summary>
    public Task<AgreementWriteResultDto> FinaliseAgreementAsync(int agreementId)
        => _innerClient.FinaliseAgreementAsync(agreementId);

    /// <summary>
    /// The nullable string result is returned as the inner client gives it, so a null reaches the
    /// caller unchanged.
    /// </summary>
    public Task<string?> GetAgreementSignatureAsync(int agreementId, int signatureId)
        => _innerClient.GetAgreementSignatureAsync(agreementId, signatureId);

    // ── Managing risks (hazard assessment) ──

    public Task<HazardAssessmentDto> GetHazardAssessmentAsync(int clientId)
        => _innerClient.GetHazardAssessmentAsync(clientId);

    /// <summary>
    /// Save takes a request, while confirm below takes only the client id. Both return
    /// HazardWriteResultDto untouched.
    /// </summary>
    public Task<HazardWriteResultDto> SaveHazardAssessmentAsync(int clientId, SaveHazardAssessmentRequest request)
        => _innerClient.SaveHazardAssessmentAsync(clientId, request);

    /// <summary>
    /// Confirm passes no body at this layer.
    /// </summary>
    public Task<HazardWriteResultDto> ConfirmHazardAssessmentAsync(int clientId)
        => _innerClient.ConfirmHazardAssessmentAsync(clientId);

    // Live reads, no cache — mirrors the host's un-cached mobile session API
    // (each login's expiry / ticket / session changes without notice).
    public Task<ClientLoginsDto> GetClientLoginsAsync(int clientId)
        => _innerClient.GetClientLoginsAsync(clientId);

    /// <summary>
    /// The result type differs from the list reads. Make, share, new-password and invite-again
    /// return ClientLoginMadeDto, while switch and end return the refreshed ClientLoginsDto.
    /// </summary>
    public Task<ClientLoginMadeDto> MakeClientMainLoginAsync(int clientId)
        => _innerClient.MakeClientMainLoginAsync(clientId);

    /// <summary>
    /// The bool on is forwarded as given, and no local state is flipped.
    /// </summary>
    public Task<ClientLoginsDto> SwitchClientMainLoginAsync(int clientId, bool on)
        => _innerClient.SwitchClientMainLoginAsync(clientId, on);

    /// <summary>
    /// ticks is a uint, so a negative value cannot be passed at all. It goes to the inner client
    /// unchanged.
    /// </summary>
    public Task<ClientLoginMadeDto> ShareClientLoginAsync(int clientId, uint ticks)
        => _innerClient.ShareClientLoginAsync(clientId, ticks);

    /// <summary>
    /// Both client id and login id are required and are forwarded in that order.
    /// </summary>
    public Task<ClientLoginMadeDto> NewClientLoginPasswordAsync(int clientId, int loginId)
        => _innerClient.NewClientLoginPasswordAsync(clientId, loginId);

    /// <summary>
    /// Returns the login list from the inner client, so the caller gets the list state after the
    /// end action without a separate read.
    /// </summary>
    public Task<ClientLoginsDto> EndClientLoginAsync(int clientId, int loginId)
        => _innerClient.EndClientLoginAsync(clientId, loginId);

    /// <summary>
    /// Same argument shape as new-password.
    /// </summary>
    public Task<ClientLoginMadeDto> InviteClientLoginAgainAsync(int clientId, int loginId)
        => _innerClient.InviteClientLoginAgainAsync(clientId, loginId);

    // Live writes, no cache — like the other client login/access writes above.
    public Task<ClientLoginMadeDto> AddClientFamilyLoginAsync(int clientId, ClientFamilyLoginRequest request)
        => _innerClient.AddClientFamilyLoginAsync(clientId, request);

    /// <summary>
    /// The contractor request type differs from the family one, but the forwarding is identical.
    /// </summary>
    public Task<ClientLoginMadeDto> AddClientContractorLoginAsync(int clientId, ClientContractorLoginRequest request)
        => _innerClient.AddClientContractorLoginAsync(clientId, request);

    /// <summary>
    /// Three arguments are forwarded in order: client id, login id, then request.
    /// </summary>
    public Task<ClientLoginsDto> SetClientLoginTicksAsync(int clientId, int loginId, ClientLoginTicksRequest request)
        => _innerClient.SetClientLoginTicksAsync(clientId, loginId, request);

    // ── Email centre ──
    // All un-cached, mirroring the host: the person picker, settings, invitation
    // wording and the send watcher are live (two users editing, a setup wizard the
    // send re-checks), so a cache would serve one signed-in user's answer to the next.

    public Task<CommsCentreDto> GetCommsCentreAsync()
        => _innerClient.GetCommsCentreAsync();

    /// <summary>
    /// The list is returned as the inner client's List instance, with no copy made here.
    /// </summary>
    public Task<List<CommsPersonDto>> ListCommsPeopleAsync()
        => _innerClient.ListCommsPeopleAsync();

    /// <summary>
    /// The send result is handed back. GetCommsSendProgressAsync below takes an int id and reads
    /// progress fresh on every poll.
    /// </summary>
    public Task<CommsSendResultDto> SendCommsAsync(SendCommsRequest request)
        => _innerClient.SendCommsAsync(request);

    /// <summary>
    /// Each poll is a new inner call. No throttling or memo is applied here.
    /// </summary>
    public Task<CommsSendResultDto> GetCommsSendProgressAsync(int id)
        => _innerClient.GetCommsSendProgressAsync(id);

    /// <summary>
    /// TestCommsAsync and GetCommsOutlookTestAsync take the same TestCommsRequest but return
    /// different result types.
    /// </summary>
    public Task<CommsTestResultDto> TestCommsAsync(TestCommsRequest request)
        => _innerClient.TestCommsAsync(request);

    /// <summary>
    /// The request object is forwarded by reference.
    /// </summary>
    public Task<CommsOutlookCopiesDto> GetCommsOutlookTestAsync(TestCommsRequest request)
        => _innerClient.GetCommsOutlookTestAsync(request);

    /// <summary>
    /// The id is forwarded unchanged.
    /// </summary>
    public Task<CommsWriteResultDto> StopCommsSendAsync(int id)
        => _innerClient.StopCommsSendAsync(id);

    /// <summary>
    /// sendId is the only key, and nothing from an earlier call is reused.
    /// </summary>
    public Task<CommsOutlookCopiesDto> GetCommsOutlookCopiesAsync(int sendId)
        => _innerClient.GetCommsOutlookCopiesAsync(sendId);

    /// <summary>
    /// Three arguments are forwarded in order: send id, message id, then request.
    /// </summary>
    public Task<CommsWriteResultDto> ReportCommsOutlookAsync(int sendId, int messageId, CommsOutlookResultRequest request)
        => _innerClient.ReportCommsOutlookAsync(sendId, messageId, request);

    /// <summary>
    /// The opt-out request is forwarded as given.
    /// </summary>
    public Task<CommsWriteResultDto> SetCommsOptOutAsync(CommsOptOutRequest request)
        => _innerClient.SetCommsOptOutAsync(request);

    /// <summary>
    /// Setup is read fresh each time, so saves made through the methods below show up on the next
    /// read.
    /// </summary>
    public Task<CommsSetupDto> GetCommsSetupAsync()
        => _innerClient.GetCommsSetupAsync();

    /// <summary>
    /// The sender request is forwarded whole.
    /// </summary>
    public Task<CommsSetupResultDto> SaveCommsSenderAsync(SaveCommsSenderRequest request)
        => _innerClient.SaveCommsSenderAsync(request);

    /// <summary>
    /// The domain string is forwarded without trimming, case folding or a null check at this layer.
    /// </summary>
    public Task<CommsSetupResultDto> AddCommsDomainAsync(string domain)
        => _innerClient.AddCommsDomainAsync(domain);

    /// <summary>
    /// Forwarded exactly like add and remove.
    /// </summary>
    public Task<CommsSetupResultDto> CheckCommsDomainAsync(string domain)
        => _innerClient.CheckCommsDomainAsync(domain);

    /// <summary>
    /// Same forwarding as add and check.
    /// </summary>
    public Task<CommsSetupResultDto> RemoveCommsDomainAsync(string domain)
        => _innerClient.RemoveCommsDomainAsync(domain);

    /// <summary>
    /// The request is forwarded whole.
    /// </summary>
    public Task<CommsSetupResultDto> SaveCommsTextAccountAsync(SaveCommsTextAccountRequest request)
        => _innerClient.SaveCommsTextAccountAsync(request);

    /// <summary>
    /// No argument is taken, and the wording comes back as the inner client returns it.
    /// </summary>
    public Task<InvitationWordingDto> GetInvitationWordingAsync()
        => _innerClient.GetInvitationWordingAsync();

    /// <summary>
    /// The save result is returned. A following GetInvitationWordingAsync call reaches the inner
    /// client.
    /// </summary>
    public Task<InvitationWordingResultDto> SaveInvitationWordingAsync(SaveInvitationWordingRequest request)
        => _innerClient.SaveInvitationWordingAsync(request);

    /// <summary>
    /// Returns the same CommsTestResultDto type as TestCommsAsync.
    /// </summary>
    public Task<CommsTestResultDto> TestInvitationWordingAsync(TestInvitationWordingRequest request)
        => _innerClient.TestInvitationWordingAsync(request);

    /// <summary>
    /// The list instance from the inner client is returned.
    /// </summary>
    public Task<List<CommsLetterDto>> ListCommsLettersAsync()
        => _innerClient.ListCommsLettersAsync();

    /// <summary>
    /// Save and remove both return CommsWriteResultDto untouched.
    /// </summary>
    public Task<CommsWriteResultDto> SaveCommsLetterAsync(SaveCommsLetterRequest request)
        => _innerClient.SaveCommsLetterAsync(request);

    /// <summary>
    /// The id is forwarded unchanged.
    /// </summary>
    public Task<CommsWriteResultDto> RemoveCommsLetterAsync(int id)
        => _innerClient.RemoveCommsLetterAsync(id);

    /// <summary>
    /// The assist request is forwarded whole.
    /// </summary>
    public Task<CommsLetterAssistResultDto> AssistCommsLetterAsync(CommsLetterAssistRequest request)
        => _innerClient.AssistCommsLetterAsync(request);

    /// <summary>
    /// The byte array reference is handed on, and this member does not copy or inspect it. A null
    /// contentType is forwarded as null.
    /// </summary>
    public Task<CommsFileUploadResultDto> UploadCommsFileAsync(CommsFileKind kind, string fileName, string? contentType, byte[] content)
        => _innerClient.UploadCommsFileAsync(kind, fileName, contentType, content);

    /// <summary>
    /// The nullable result is passed through, so a null reaches the caller unchanged.
    /// </summary>
    public Task<CommsFileContentDto?> GetCommsFileAsync(int id)
        => _innerClient.GetCommsFileAsync(id);

    /// <summary>
    /// The screen letterhead and the print letterhead are separate inner calls with different
    /// result types.
    /// </summary>
    public Task<CommsLetterheadDto> GetCommsLetterheadAsync()
        => _innerClient.GetCommsLetterheadAsync();

    /// <summary>
    /// Takes no arguments.
    /// </summary>
    public Task<CommsPrintLetterheadDto> GetCommsPrintLetterheadAsync()
        => _innerClient.GetCommsPrintLetterheadAsync();

    /// <summary>
    /// The same CommsLetterheadDto type serves as both the read result and the save request.
    /// </summary>
    public Task<CommsWriteResultDto> SaveCommsLetterheadAsync(CommsLetterheadDto request)
        => _innerClient.SaveCommsLetterheadAsync(request);

    /// <summary>
    /// Same pattern as the letterhead: the DTO read here is the type saved below.
    /// </summary>
    public Task<CommsSignatureDto> GetCommsSignatureAsync()
        => _innerClient.GetCommsSignatureAsync();

    /// <summary>
    /// Returns CommsWriteResultDto untouched.
    /// </summary>
    public Task<CommsWriteResultDto> SaveCommsSignatureAsync(CommsSignatureDto request)
        => _innerClient.SaveCommsSignatureAsync(request);

    /// <summary>
    /// The list is returned as the inner client gives it.
    /// </summary>
    public Task<List<CommsSendRowDto>> ListCommsSendsAsync()
        => _innerClient.ListCommsSendsAsync();

    /// <summary>
    /// The id is forwarded unchanged.
    /// </summary>
    public Task<CommsSendDetailDto> GetCommsSendAsync(int id)
        => _innerClient.GetCommsSendAsync(id);

    // The broken-addresses list and the same-day-broadcast report — un-cached,
    // mirroring the host (the host returns these fresh).
    public Task<List<CommsUndeliverableDto>> ListCommsUndeliverableAsync(bool all = false)
        => _innerClient.ListCommsUndeliverableAsync(all);

    /// <summary>
    /// The clear request is forwarded whole.
    /// </summary>
    public Task<CommsWriteResultDto> ClearCommsUndeliverableAsync(ClearUndeliverableRequest request)
        => _innerClient.ClearCommsUndeliverableAsync(request);

    /// <summary>
    /// Takes no arguments.
    /// </summary>
    public Task<CommsBroadcastsDto> ListCommsBroadcastsAsync()
        => _innerClient.ListCommsBroadcastsAsync();

    // The host re-reads the body on every open, so the client warms nothing and caches
    // nothing — opening a text in the editor is a live read, the same as everything else
    // in the broadcast flow.
    public Task<CommsBroadcastDetailDto?> GetCommsBroadcastAsync(int id)
        => _innerClient.GetCommsBroadcastAsync(id);

    /// <summary>
    /// Create and withdraw both return CommsWriteResultDto untouched.
    /// </summary>
    public Task<CommsWriteResultDto> CreateCommsBroadcastAsync(NewBroadcastRequest request)
        => _innerClient.CreateCommsBroadcastAsync(request);

    /// <summary>
    /// The id is forwarded unchanged.
    /// </summary>
    public Task<CommsWriteResultDto> WithdrawCommsBroadcastAsync(int id)
        => _innerClient.WithdrawCommsBroadcastAsync(id);

    /// <summary>
    /// The list is returned as received.
    /// </summary>
    public Task<List<CommsShowingBroadcastDto>> ListShowingBroadcastsAsync()
        => _innerClient.ListShowingBroadcastsAsync();

    /// <summary>
    /// The id is forwarded unchanged.
    /// </summary>
    public Task<CommsWriteResultDto> ConfirmBroadcastAsync(int id)
        => _innerClient.ConfirmBroadcastAsync(id);

    // The group picker, group members, and the group create/change/tidy/delete — all
    // un-cached, mirroring the host: people join and leave the people pieces between
    // statuses and between opens, so a cache would show stale membership.
    public Task<List<CommsGroupDto>> ListCommsGroupsAsync()
        => _innerClient.ListCommsGroupsAsync();

    /// <summary>
    /// A null result is passed back to the caller unchanged.
    /// </summary>
    public Task<CommsGroupPeopleDto?> GetCommsGroupPeopleAsync(int id)
        => _innerClient.GetCommsGroupPeopleAsync(id);

    /// <summary>
    /// Create takes only a request, while change, tidy and delete key on an int id.
    /// </summary>
    public Task<CommsWriteResultDto> CreateCommsGroupAsync(NewCommsGroupRequest request)
        => _innerClient.CreateCommsGroupAsync(request);

    /// <summary>
    /// The id and request are forwarded in that order.
    /// </summary>
    public Task<CommsWriteResultDto> ChangeCommsGroupAsync(int id, ChangeCommsGroupRequest request)
        => _innerClient.ChangeCommsGroupAsync(id, request);

    /// <summary>
    /// Takes the id only.
    /// </summary>
    public Task<CommsWriteResultDto> TidyCommsGroupAsync(int id)
        => _innerClient.TidyCommsGroupAsync(id);

    /// <summary>
    /// Takes the id only.
    /// </summary>
    public Task<CommsWriteResultDto> DeleteCommsGroupAsync(int id)
        => _innerClient.DeleteCommsGroupAsync(id);

    // Phone sign-in — pass-through, never cached: each setup/sign-in is a live,
    // one-time act, and a cached expired session would be worse than a round trip.
    public Task<PhoneCall<PhoneChallengeResponse>> GetComputerChallengeAsync(
        Guid id, CancellationToken cancellationToken = default)
        => _innerClient.GetComputerChallengeAsync(id, cancellationToken);

    /// <summary>
    /// These five are the only members here that take a CancellationToken. It is forwarded so the
    /// caller can cancel the inner call; every other member here offers no cancellation at this
    /// layer.
    /// </summary>
    public Task<PhoneCall<ComputerSetUpResponse>> SetUpComputerSignInAsync(
        Guid id, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.SetUpComputerSignInAsync(id, body, cancellationToken);

    /// <summary>
    /// The Guid id and the signed body are forwarded unchanged, and the PhoneCall wrapper is
    /// returned as is.
    /// </summary>
    public Task<PhoneCall<ComputerSignInResponse>> SignInOnComputerAsync(
        Guid id, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.SignInOnComputerAsync(id, body, cancellationToken);

    /// <summary>
    /// Same argument shape as set-up and sign-in.
    /// </summary>
    public Task<PhoneCall<ComputerRenewedResponse>> RenewComputerSignInAsync(
        Guid id, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.RenewComputerSignInAsync(id, body, cancellationToken);

    /// <summary>
    /// Same argument shape again, differing only in response type.
    /// </summary>
    public Task<PhoneCall<ComputerRemovedResponse>> RemoveComputerSignInAsync(
        Guid id, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.RemoveComputerSignInAsync(id, body, cancellationToken);

    // ── Governance: create a contract / change a rate / add a document ──

    public Task<GovWriteResultDto> SaveGovContractAsync(SaveGovContractRequest request)
        => _innerClient.SaveGovContractAsync(request);

    /// <summary>
    /// The rate request is forwarded whole.
    /// </summary>
    public Task<GovWriteResultDto> ChangeGovContractRateAsync(GovContractRateRequest request)
        => _innerClient.ChangeGovContractRateAsync(request);

    /// <summary>
    /// The document request is forwarded whole.
    /// </summary>
    public Task<GovWriteResultDto> AddGovContractDocumentAsync(GovContractDocumentRequest request)
        => _innerClient.AddGovContractDocumentAsync(request);

    // ── Funding costings & dashboards ──
    public Task<List<FundingCostingDto>> GetFundingCostingsAsync(int serviceLineId)
        => _innerClient.GetFundingCostingsAsync(serviceLineId);

    /// <summary>
    /// The int returned by the inner client is passed back unchanged.
    /// </summary>
    public Task<int> CreateFundingCostingAsync(int serviceLineId, SaveFundingCostingRequest request)
        => _innerClient.CreateFundingCostingAsync(serviceLineId, request);

    /// <summary>
    /// Update and delete return a plain Task, so no result value comes back.
    /// </summary>
    public Task UpdateFundingCostingAsync(int costingId, SaveFundingCostingRequest request)
        => _innerClient.UpdateFundingCostingAsync(costingId, request);

    /// <summary>
    /// The costing id is forwarded unchanged.
    /// </summary>
    public Task DeleteFundingCostingAsync(int costingId)
        => _innerClient.DeleteFundingCostingAsync(costingId);

    /// <summary>
    /// The copy result is returned untouched.
    /// </summary>
    public Task<CostingCopyResultDto> CopyCostingToPlannedPurchasesAsync(int costingId)
        => _innerClient.CopyCostingToPlannedPurchasesAsync(costingId);

    /// <summary>
    /// My dashboard and the viewed dashboard are separate inner calls returning the same
    /// DashboardTabs type.
    /// </summary>
    public Task<DashboardTabs> GetMyDashboardAsync()
        => _innerClient.GetMyDashboardAsync();

    /// <summary>
    /// Takes no arguments.
    /// </summary>
    public Task<DashboardTabs> GetViewedDashboardAsync()
        => _innerClient.GetViewedDashboardAsync();

    /// <summary>
    /// Returns the DashboardTabs object that the inner client hands back, not the tabs argument
    /// passed in.
    /// </summary>
    public Task<DashboardTabs> SetMyDashboardAsync(DashboardTabs tabs)
        => _innerClient.SetMyDashboardAsync(tabs);

    /// <summary>
    /// A plain Task. No stored dashboard exists here that would need clearing after the reset.
    /// </summary>
    public Task ResetMyDashboardAsync()
        => _innerClient.ResetMyDashboardAsync();
}
