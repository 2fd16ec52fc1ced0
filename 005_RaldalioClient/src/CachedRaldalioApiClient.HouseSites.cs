using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Inductions;
using Raldalio.Application.DTOs.Leave;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.Services;
using Raldalio.Core.Payroll;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client;

/// <summary>
/// Decorator <see cref="IRaldalioApiClient"/> yang menambah memory-cache di depan
/// client nyata.
/// </summary>
public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    // ── Rumah Tinggal ───────────────────────────────────────────────────────

    /// <summary>
    /// MoveResident — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> MoveResidentAsync(int houseId, int placementId,
        MoveResidentRequest request) =>
        _innerClient.MoveResidentAsync(houseId, placementId, request);

    /// <summary>
    /// CorrectStay — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> CorrectStayAsync(int houseId, int placementId,
        CorrectStayRequest request) =>
        _innerClient.CorrectStayAsync(houseId, placementId, request);

    /// <summary>
    /// RemoveStay — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> RemoveStayAsync(int houseId, int placementId,
        HouseReasonRequest request) =>
        _innerClient.RemoveStayAsync(houseId, placementId, request);

    /// <summary>
    /// TickMoveInChecklist — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> TickMoveInChecklistAsync(int houseId, int placementId,
        int itemId, ChecklistTickRequest request) =>
        _innerClient.TickMoveInChecklistAsync(houseId, placementId, itemId, request);

    /// <summary>
    /// RecordAbsence — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> RecordAbsenceAsync(int houseId, SaveAbsenceRequest request) =>
        _innerClient.RecordAbsenceAsync(houseId, request);

    /// <summary>
    /// CorrectAbsence — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> CorrectAbsenceAsync(int houseId, int absenceId,
        SaveAbsenceRequest request) =>
        _innerClient.CorrectAbsenceAsync(houseId, absenceId, request);

    /// <summary>
    /// MarkAbsenceReturned — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> MarkAbsenceReturnedAsync(int houseId, int absenceId,
        AbsenceReturnedRequest request) =>
        _innerClient.MarkAbsenceReturnedAsync(houseId, absenceId, request);

    /// <summary>
    /// DeleteAbsence — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> DeleteAbsenceAsync(int houseId, int absenceId,
        HouseReasonRequest request) =>
        _innerClient.DeleteAbsenceAsync(houseId, absenceId, request);

    /// <summary>
    /// AddHouseStaff — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> AddHouseStaffAsync(int houseId, AddStaffRequest request) =>
        _innerClient.AddHouseStaffAsync(houseId, request);

    /// <summary>
    /// EndHouseStaff — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> EndHouseStaffAsync(int houseId, int stintId,
        EndStaffRequest request) =>
        _innerClient.EndHouseStaffAsync(houseId, stintId, request);

    /// <summary>
    /// GetHouseNotes — list/read dari inner client tanpa cache di sini.
    /// </summary>
    public Task<HouseNotesDto?> GetHouseNotesAsync(int houseId) =>
        _innerClient.GetHouseNotesAsync(houseId);

    /// <summary>
    /// AddHouseNote — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> AddHouseNoteAsync(int houseId, SaveHouseNoteRequest request) =>
        _innerClient.AddHouseNoteAsync(houseId, request);

    /// <summary>
    /// SaveHouseNote — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> SaveHouseNoteAsync(int houseId, int noteId,
        SaveHouseNoteRequest request) =>
        _innerClient.SaveHouseNoteAsync(houseId, noteId, request);

    /// <summary>
    /// DeleteHouseNote — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> DeleteHouseNoteAsync(int houseId, int noteId) =>
        _innerClient.DeleteHouseNoteAsync(houseId, noteId);

    /// <summary>
    /// GetHouseBriefing — list/read dari inner client tanpa cache di sini.
    /// </summary>
    public Task<HouseBriefingDto?> GetHouseBriefingAsync(int houseId) =>
        _innerClient.GetHouseBriefingAsync(houseId);

    /// <summary>
    /// GetOrganisationBriefingLookbackAsync — list/read dari inner client tanpa cache di sini.
    /// </summary>
    public Task<BriefingLookbackDto?> GetOrganisationBriefingLookbackAsync() =>
        _innerClient.GetOrganisationBriefingLookbackAsync();

    /// <summary>
    /// SaveOrganisationNotesLookbackAsync — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> SaveOrganisationNotesLookbackAsync(int days) =>
        _innerClient.SaveOrganisationNotesLookbackAsync(days);

    /// <summary>
    /// SaveOrganisationNewStarterDaysAsync — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> SaveOrganisationNewStarterDaysAsync(int days) =>
        _innerClient.SaveOrganisationNewStarterDaysAsync(days);

    /// <summary>
    /// AcknowledgeBriefingItem — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> AcknowledgeBriefingItemAsync(int houseId,
        BriefingReceiptRequest request) =>
        _innerClient.AcknowledgeBriefingItemAsync(houseId, request);

    /// <summary>
    /// SaveBriefingLookback — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> SaveBriefingLookbackAsync(int houseId,
        BriefingLookbackRequest request) =>
        _innerClient.SaveBriefingLookbackAsync(houseId, request);

    /// <summary>
    /// GetHouseIncidents — list/read dari inner client tanpa cache di sini.
    /// </summary>
    public Task<List<HouseIncidentDto>> GetHouseIncidentsAsync(int houseId) =>
        _innerClient.GetHouseIncidentsAsync(houseId);

    /// <summary>
    /// GetBriefingGateAsync — list/read dari inner client tanpa cache di sini.
    /// </summary>
    public Task<BriefingGateDto> GetBriefingGateAsync() => _innerClient.GetBriefingGateAsync();

    /// <summary>
    /// SetBriefingGateAsync — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> SetBriefingGateAsync(int roleId, bool on) =>
        _innerClient.SetBriefingGateAsync(roleId, on);

    /// <summary>
    /// SetBriefingNotesAsync — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> SetBriefingNotesAsync(int roleId, bool on) =>
        _innerClient.SetBriefingNotesAsync(roleId, on);

    /// <summary>
    /// SetEveryHouseAsync — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> SetEveryHouseAsync(int roleId, bool on) =>
        _innerClient.SetEveryHouseAsync(roleId, on);

    /// <summary>
    /// GetHouseFund — list/read dari inner client tanpa cache di sini.
    /// </summary>
    public Task<HouseFundDto?> GetHouseFundAsync(int houseId) =>
        _innerClient.GetHouseFundAsync(houseId);

    /// <summary>
    /// SetUpHouseFund — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> SetUpHouseFundAsync(int houseId, FundSetupRequest request) =>
        _innerClient.SetUpHouseFundAsync(houseId, request);

    /// <summary>
    /// RevealHouseFundReference — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<FundReferenceDto?> RevealHouseFundReferenceAsync(int houseId) =>
        _innerClient.RevealHouseFundReferenceAsync(houseId);

    /// <summary>
    /// AddHouseFundEntry — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> AddHouseFundEntryAsync(int houseId, FundEntryRequest request) =>
        _innerClient.AddHouseFundEntryAsync(houseId, request);

    /// <summary>
    /// CorrectHouseFundEntry — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> CorrectHouseFundEntryAsync(int houseId, int entryId,
        FundCorrectRequest request) =>
        _innerClient.CorrectHouseFundEntryAsync(houseId, entryId, request);

    /// <summary>
    /// ReverseHouseFundEntry — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> ReverseHouseFundEntryAsync(int houseId, int entryId,
        HouseReasonRequest request) =>
        _innerClient.ReverseHouseFundEntryAsync(houseId, entryId, request);

    /// <summary>
    /// AddHouseFundReceipt — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> AddHouseFundReceiptAsync(int houseId, int entryId, string fileName,
        string? contentType, byte[] content) =>
        _innerClient.AddHouseFundReceiptAsync(houseId, entryId, fileName, contentType, content);

    /// <summary>
    /// DownloadHouseFundReceiptAsync — list/read dari inner client tanpa cache di sini.
    /// </summary>
    public Task<FundReceiptFileDto> DownloadHouseFundReceiptAsync(int houseId, int receiptId) =>
        _innerClient.DownloadHouseFundReceiptAsync(houseId, receiptId);

    /// <summary>
    /// RemoveHouseFundReceipt — aksi tulis, selalu lempar ke inner. Metode client
    /// CachedRaldalioApiClient tidak meng-cache aksi tulis.
    /// </summary>
    public Task<HouseWriteResultDto> RemoveHouseFundReceiptAsync(int houseId, int receiptId,
        HouseReasonRequest request) =>
        _innerClient.RemoveHouseFundReceiptAsync(houseId, receiptId, request);

    // ── Induction ──────────────────────────────────────────────────────────

    /// <summary>Person card induction, read-only via inner client.</summary>
    public Task<InductionPersonDto?> GetInductionPersonAsync(int userId) =>
        _innerClient.GetInductionPersonAsync(userId);

    /// <summary>StartInduction — aksi tulis, selalu lempar ke inner.</summary>
    public Task<InductionMoveResultDto> StartInductionAsync(StartInductionRequest request) =>
        _innerClient.StartInductionAsync(request);

    /// <summary>ChangeInductionPerson — aksi tulis, selalu lempar ke inner.</summary>
    public Task<InductionMoveResultDto> ChangeInductionPersonAsync(
        int inductionId, ChangeInductionPersonRequest request) =>
        _innerClient.ChangeInductionPersonAsync(inductionId, request);

    /// <summary>StopInduction — aksi tulis, selalu lempar ke inner.</summary>
    public Task<InductionMoveResultDto> StopInductionAsync(
        int inductionId, StopInductionRequest request) =>
        _innerClient.StopInductionAsync(inductionId, request);

    // ── Plan / Catatan Perkembangan / Laporan ──────────────────────────────

    /// <summary>HoldBackJournal — aksi tulis, selalu lempar ke inner.</summary>
    public Task<HoldBackJournalResultDto> HoldBackJournalAsync(int journalId) =>
        _innerClient.HoldBackJournalAsync(journalId);

    /// <summary>GetJournalPhoto — read foto, dari inner client tanpa cache di sini.</summary>
    public Task<JournalPhotoDto?> GetJournalPhotoAsync(int photoId) =>
        _innerClient.GetJournalPhotoAsync(photoId);

    /// <summary>GetJournalForReview — read, dari inner client tanpa cache di sini.</summary>
    public Task<JournalReviewDetailDto?> GetJournalForReviewAsync(int journalId) =>
        _innerClient.GetJournalForReviewAsync(journalId);

    /// <summary>GetJournalComposer — read, dari inner client tanpa cache di sini.</summary>
    public Task<JournalComposerDto?> GetJournalComposerAsync(int clientId) =>
        _innerClient.GetJournalComposerAsync(clientId);

    /// <summary>CreateJournal — aksi tulis, selalu lempar ke inner.</summary>
    public Task<JournalWriteResultDto> CreateJournalAsync(int clientId, CreateJournalRequest request) =>
        _innerClient.CreateJournalAsync(clientId, request);

    /// <summary>EditJournal — aksi tulis, selalu lempar ke inner.</summary>
    public Task<JournalWriteResultDto> EditJournalAsync(int clientId, int journalId,
        EditJournalRequest request) =>
        _innerClient.EditJournalAsync(clientId, journalId, request);

    /// <summary>ResubmitJournal — aksi tulis, selalu lempar ke inner.</summary>
    public Task<JournalWriteResultDto> ResubmitJournalAsync(int clientId, int journalId,
        ResubmitJournalRequest request) =>
        _innerClient.ResubmitJournalAsync(clientId, journalId, request);

    // ── Cuti Tahunan ───────────────────────────────────────────────────────

    /// <summary>GetLeaveBalances — read, dari inner client tanpa cache di sini.</summary>
    public Task<LeaveBalancesDto> GetLeaveBalancesAsync() =>
        _innerClient.GetLeaveBalancesAsync();

    /// <summary>GetLeaveBalancesFor — read, dari inner client tanpa cache di sini.</summary>
    public Task<LeaveBalanceStaffDto> GetLeaveBalancesForAsync(int userId) =>
        _innerClient.GetLeaveBalancesForAsync(userId);

    /// <summary>GetLeaveBalanceHistory — read, dari inner client tanpa cache di sini.</summary>
    public Task<List<LeaveLedgerRowDto>> GetLeaveBalanceHistoryAsync(int userId,
        LeaveBalanceType type) =>
        _innerClient.GetLeaveBalanceHistoryAsync(userId, type);

    /// <summary>AdjustLeaveBalance — aksi tulis, selalu lempar ke inner.</summary>
    public Task<LeaveBalanceStaffDto> AdjustLeaveBalanceAsync(int userId, LeaveBalanceType type,
        LeaveBalanceAdjustRequest request) =>
        _innerClient.AdjustLeaveBalanceAsync(userId, type, request);

    /// <summary>GetLeaveRecalculated — read, dari inner client tanpa cache di sini.</summary>
    public Task<LeaveRecalculatedDto> GetLeaveRecalculatedAsync() =>
        _innerClient.GetLeaveRecalculatedAsync();

    /// <summary>ApplyLeaveRecalculated — aksi tulis, selalu lempar ke inner.</summary>
    public Task<LeaveRecalcApplyResultDto> ApplyLeaveRecalculatedAsync(
        LeaveRecalcApplyRequest request) =>
        _innerClient.ApplyLeaveRecalculatedAsync(request);

    /// <summary>PreviewLeaveCashOut — read, dari inner client tanpa cache di sini.</summary>
    public Task<LeaveCashOutPreviewDto> PreviewLeaveCashOutAsync(string type, double? amount,
        int? recordId) =>
        _innerClient.PreviewLeaveCashOutAsync(type, amount, recordId);

    /// <summary>GetMyLeaveBalances — read, dari inner client tanpa cache di sini.</summary>
    public Task<MyLeaveBalancesDto?> GetMyLeaveBalancesAsync() =>
        _innerClient.GetMyLeaveBalancesAsync();

    /// <summary>PreviewMyLeave — read, dari inner client tanpa cache di sini.</summary>
    public Task<LeavePreviewDto> PreviewMyLeaveAsync(int? leaveTypeId, bool publicHoliday,
        DateTime start, DateTime end) =>
        _innerClient.PreviewMyLeaveAsync(leaveTypeId, publicHoliday, start, end);

    /// <summary>PreviewLeaveForm — read, dari inner client tanpa cache di sini.</summary>
    public Task<LeavePreviewDto> PreviewLeaveFormAsync(int recordId,
        IReadOnlyCollection<string>? whole = null) =>
        _innerClient.PreviewLeaveFormAsync(recordId, whole);

    /// <summary>GetLeaveReports — read, dari inner client tanpa cache di sini.</summary>
    public Task<LeaveReportsDto> GetLeaveReportsAsync(int recordId) =>
        _innerClient.GetLeaveReportsAsync(recordId);

    /// <summary>SetLeaveReport — aksi tulis, selalu lempar ke inner.</summary>
    public Task<LeaveReportResultDto> SetLeaveReportAsync(int recordId, LeaveReportRequest request) =>
        _innerClient.SetLeaveReportAsync(recordId, request);

    /// <summary>GetLeaveAdvance — read, dari inner client tanpa cache di sini.</summary>
    public Task<LeaveAdvanceDto?> GetLeaveAdvanceAsync(int recordId, DateTime? start = null) =>
        _innerClient.GetLeaveAdvanceAsync(recordId, start);

    /// <summary>PutInLeaveFormFromAdvance — aksi tulis, selalu lempar ke inner.</summary>
    public Task<LeaveAdvanceResultDto> PutInLeaveFormFromAdvanceAsync(int advanceId) =>
        _innerClient.PutInLeaveFormFromAdvanceAsync(advanceId);

    /// <summary>AskLeaveAdvance — aksi tulis, selalu lempar ke inner.</summary>
    public Task<LeaveAdvanceResultDto> AskLeaveAdvanceAsync(int leaveId) =>
        _innerClient.AskLeaveAdvanceAsync(leaveId);

    /// <summary>AddLeaveByHand — aksi tulis, selalu lempar ke inner.</summary>
    public Task<LeaveByHandResultDto> AddLeaveByHandAsync(int recordId, LeaveByHandRequest request) =>
        _innerClient.AddLeaveByHandAsync(recordId, request);

    /// <summary>RemoveLeaveByHand — aksi tulis, selalu lempar ke inner.</summary>
    public Task<LeaveByHandResultDto> RemoveLeaveByHandAsync(int recordId, int absenceId) =>
        _innerClient.RemoveLeaveByHandAsync(recordId, absenceId);

    /// <summary>PreviewLeaveEndEarly — read, dari inner client tanpa cache di sini.</summary>
    public Task<LeaveEndEarlyPreviewDto> PreviewLeaveEndEarlyAsync(int recordId,
        DateTime? back) =>
        _innerClient.PreviewLeaveEndEarlyAsync(recordId, back);

    /// <summary>AskLeaveEndEarly — aksi tulis, selalu lempar ke inner.</summary>
    public Task<FormMoveResultDto> AskLeaveEndEarlyAsync(int recordId, DateTime back, string? reason) =>
        _innerClient.AskLeaveEndEarlyAsync(recordId, back, reason);

    /// <summary>DecideLeaveEndEarly — aksi tulis, selalu lempar ke inner.</summary>
    public Task<FormMoveResultDto> DecideLeaveEndEarlyAsync(int recordId, bool approve, string? note) =>
        _innerClient.DecideLeaveEndEarlyAsync(recordId, approve, note);

    /// <summary>WithdrawLeaveEndEarly — aksi tulis, selalu lempar ke inner.</summary>
    public Task<FormMoveResultDto> WithdrawLeaveEndEarlyAsync(int recordId) =>
        _innerClient.WithdrawLeaveEndEarlyAsync(recordId);

    // ── Surat (mail) ──────────────────────────────────────────────────────

    /// <summary>GetMailList — list/read dari inner client tanpa cache di sini.</summary>
    public Task<MailListDto> GetMailListAsync(MailListRequest request) =>
        _innerClient.GetMailListAsync(request);

    /// <summary>GetMailUnreadCount — list/read dari inner client tanpa cache di sini.</summary>
    public Task<int> GetMailUnreadCountAsync() => _innerClient.GetMailUnreadCountAsync();

    /// <summary>GetMailWaitingCount — list/read dari inner client tanpa cache di sini.</summary>
    public Task<int?> GetMailWaitingCountAsync() => _innerClient.GetMailWaitingCountAsync();

    /// <summary>GetMailThread — list/read dari inner client tanpa cache di sini.</summary>
    public Task<MailThreadDto?> GetMailThreadAsync(int threadId) =>
        _innerClient.GetMailThreadAsync(threadId);

    /// <summary>MarkMailOpened — aksi tulis, selalu lempar ke inner.</summary>
    public Task<bool> MarkMailOpenedAsync(int threadId) => _innerClient.MarkMailOpenedAsync(threadId);

    /// <summary>FindMailPeople — list/read dari inner client tanpa cache di sini.</summary>
    public Task<List<MailPersonPickDto>> FindMailPeopleAsync(string search, int? threadId = null) =>
        _innerClient.FindMailPeopleAsync(search, threadId);

    /// <summary>FindMailReaders — list/read dari inner client tanpa cache di sini.</summary>
    public Task<List<MailPersonPickDto>> FindMailReadersAsync(string search,
        IReadOnlyCollection<int> clients) =>
        _innerClient.FindMailReadersAsync(search, clients);

    /// <summary>ReadMailLinks — list/read dari inner client tanpa cache di sini.</summary>
    public Task<List<MailLinkDto>> ReadMailLinksAsync(List<MailLinkRequest> links) =>
        _innerClient.ReadMailLinksAsync(links);

    /// <summary>AssistMail — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailAssistResultDto> AssistMailAsync(MailAssistRequest request) =>
        _innerClient.AssistMailAsync(request);

    /// <summary>GetMailPlanPeople — list/read dari inner client tanpa cache di sini.</summary>
    public Task<MailPlanPeopleDto> GetMailPlanPeopleAsync(int clientId) =>
        _innerClient.GetMailPlanPeopleAsync(clientId);

    /// <summary>GetMailGroups — list/read dari inner client tanpa cache di sini.</summary>
    public Task<List<MailGroupChoiceDto>> GetMailGroupsAsync() =>
        _innerClient.GetMailGroupsAsync();

    /// <summary>GetMailGroupPeople — list/read dari inner client tanpa cache di sini.</summary>
    public Task<MailGroupPeopleDto> GetMailGroupPeopleAsync(string kind, int id) =>
        _innerClient.GetMailGroupPeopleAsync(kind, id);

    /// <summary>SaveMailOwnGroup — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailGroupChoiceDto> SaveMailOwnGroupAsync(MailOwnGroupRequest request) =>
        _innerClient.SaveMailOwnGroupAsync(request);

    /// <summary>RemoveMailOwnGroup — aksi tulis, selalu lempar ke inner.</summary>
    public Task<bool> RemoveMailOwnGroupAsync(int id) => _innerClient.RemoveMailOwnGroupAsync(id);

    /// <summary>AttachMailFile — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailFileDto> AttachMailFileAsync(string fileName, string? contentType, byte[] content) =>
        _innerClient.AttachMailFileAsync(fileName, contentType, content);

    /// <summary>RemoveMailFile — aksi tulis, selalu lempar ke inner.</summary>
    public Task<bool> RemoveMailFileAsync(int id) => _innerClient.RemoveMailFileAsync(id);

    /// <summary>OpenMailFile — list/read dari inner client tanpa cache di sini.</summary>
    public Task<MailFileContentDto?> OpenMailFileAsync(int id) =>
        _innerClient.OpenMailFileAsync(id);

    /// <summary>ExportMailThread — list/read dari inner client tanpa cache di sini.</summary>
    public Task<MailFileContentDto?> ExportMailThreadAsync(int threadId) =>
        _innerClient.ExportMailThreadAsync(threadId);

    /// <summary>OpenMailFilePreview — list/read dari inner client tanpa cache di sini.</summary>
    public Task<MailFileContentDto?> OpenMailFilePreviewAsync(int id) =>
        _innerClient.OpenMailFilePreviewAsync(id);

    /// <summary>StartMailThread — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailSentDto> StartMailThreadAsync(MailStartRequest request) =>
        _innerClient.StartMailThreadAsync(request);

    /// <summary>ReplyToMail — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailSentDto> ReplyToMailAsync(int threadId, MailReplyRequest request) =>
        _innerClient.ReplyToMailAsync(threadId, request);

    /// <summary>SendMailNow — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailSentDto> SendMailNowAsync(int messageId) => _innerClient.SendMailNowAsync(messageId);

    /// <summary>TakeMailBack — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailTakenBackDto> TakeMailBackAsync(int messageId) =>
        _innerClient.TakeMailBackAsync(messageId);

    /// <summary>StopMailAsk — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailAskStopDto> StopMailAskAsync(int messageId) => _innerClient.StopMailAskAsync(messageId);

    /// <summary>AddMailPeople — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailThreadDto?> AddMailPeopleAsync(int threadId, MailAddPeopleRequest request) =>
        _innerClient.AddMailPeopleAsync(threadId, request);

    /// <summary>PutMailAway — aksi tulis, selalu lempar ke inner.</summary>
    public Task<bool> PutMailAwayAsync(int threadId) => _innerClient.PutMailAwayAsync(threadId);

    /// <summary>BringMailBack — aksi tulis, selalu lempar ke inner.</summary>
    public Task<bool> BringMailBackAsync(int threadId) => _innerClient.BringMailBackAsync(threadId);

    /// <summary>LeaveMailThread — aksi tulis, selalu lempar ke inner.</summary>
    public Task<bool> LeaveMailThreadAsync(int threadId) => _innerClient.LeaveMailThreadAsync(threadId);

    /// <summary>GetMailSend — list/read dari inner client tanpa cache di sini.</summary>
    public Task<MailSendDto?> GetMailSendAsync(int sendId) => _innerClient.GetMailSendAsync(sendId);

    /// <summary>WriteToMailSend — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailSentDto> WriteToMailSendAsync(int sendId, MailSendWriteRequest request) =>
        _innerClient.WriteToMailSendAsync(sendId, request);

    /// <summary>PutMailSendAway — aksi tulis, selalu lempar ke inner.</summary>
    public Task<bool> PutMailSendAwayAsync(int sendId) => _innerClient.PutMailSendAwayAsync(sendId);

    /// <summary>BringMailSendBack — aksi tulis, selalu lempar ke inner.</summary>
    public Task<bool> BringMailSendBackAsync(int sendId) => _innerClient.BringMailSendBackAsync(sendId);

    /// <summary>MarkMailSendRead — aksi tulis, selalu lempar ke inner.</summary>
    public Task<bool> MarkMailSendReadAsync(int sendId) => _innerClient.MarkMailSendReadAsync(sendId);

    /// <summary>StopMailSendAsks — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailSendDto?> StopMailSendAsksAsync(int sendId) =>
        _innerClient.StopMailSendAsksAsync(sendId);

    /// <summary>GetMailSettings — list/read dari inner client tanpa cache di sini.</summary>
    public Task<MailSettingsDto> GetMailSettingsAsync() => _innerClient.GetMailSettingsAsync();

    /// <summary>SaveMailSettings — aksi tulis, selalu lempar ke inner.</summary>
    public Task<MailSettingsDto> SaveMailSettingsAsync(UpdateMailSettingsRequest request) =>
        _innerClient.SaveMailSettingsAsync(request);

    // ── Medication ─────────────────────────────────────────────────────────

    /// <summary>GetPlaceBoard — read, dari inner client tanpa cache di sini.</summary>
    public Task<PlaceBoardDto?> GetPlaceBoardAsync(int placeId, DateTime? on = null) =>
        _innerClient.GetPlaceBoardAsync(placeId, on);

    /// <summary>RecordMedicationDose — aksi tulis, selalu lempar ke inner.</summary>
    public Task<HouseWriteResultDto> RecordMedicationDoseAsync(int clientId, int lineId,
        RecordDoseRequest request) =>
        _innerClient.RecordMedicationDoseAsync(clientId, lineId, request);

    /// <summary>CheckMedicationLine — aksi tulis, selalu lempar ke inner.</summary>
    public Task<HouseWriteResultDto> CheckMedicationLineAsync(int clientId, int lineId,
        CheckLineRequest request) =>
        _innerClient.CheckMedicationLineAsync(clientId, lineId, request);

    /// <summary>RecordMedicationSupply — aksi tulis, selalu lempar ke inner.</summary>
    public Task<HouseWriteResultDto> RecordMedicationSupplyAsync(int clientId, int lineId,
        RecordSupplyRequest request) =>
        _innerClient.RecordMedicationSupplyAsync(clientId, lineId, request);

    /// <summary>GetMedicationChart — read, dari inner client tanpa cache di sini.</summary>
    public Task<ClientChartDto?> GetMedicationChartAsync(int clientId) =>
        _innerClient.GetMedicationChartAsync(clientId);

    /// <summary>ReviewMedicine — aksi tulis, selalu lempar ke inner.</summary>
    public Task<HouseWriteResultDto> ReviewMedicineAsync(int clientId, int entryId,
        ReviewMedicineRequest request) =>
        _innerClient.ReviewMedicineAsync(clientId, entryId, request);

    /// <summary>MarkMedicineCritical — aksi tulis, selalu lempar ke inner.</summary>
    public Task<HouseWriteResultDto> MarkMedicineCriticalAsync(int clientId, int entryId,
        MarkCriticalRequest request) =>
        _innerClient.MarkMedicineCriticalAsync(clientId, entryId, request);

    /// <summary>GetNotToBeSent — read, dari inner client tanpa cache di sini.</summary>
    public Task<NotToBeSentListDto?> GetNotToBeSentAsync(int clientId) =>
        _innerClient.GetNotToBeSentAsync(clientId);

    /// <summary>AddNotToBeSent — aksi tulis, selalu lempar ke inner.</summary>
    public Task<NotToBeSentRuleDto?> AddNotToBeSentAsync(int clientId,
        AddNotToBeSentRequest request) =>
        _innerClient.AddNotToBeSentAsync(clientId, request);

    /// <summary>EndNotToBeSent — aksi tulis, selalu lempar ke inner.</summary>
    public Task EndNotToBeSentAsync(int clientId, int ruleId, EndNotToBeSentRequest request) =>
        _innerClient.EndNotToBeSentAsync(clientId, ruleId, request);

    // ── Organisation — offboarding checklist ───────────────────────────────

    /// <summary>GetOffboarding — read, dari inner client tanpa cache di sini.</summary>
    public Task<OffboardingDto?> GetOffboardingAsync(int userId) =>
        _innerClient.GetOffboardingAsync(userId);

    /// <summary>TickOffboarding — aksi tulis, selalu lempar ke inner.</summary>
    public Task<OffboardingDto?> TickOffboardingAsync(int userId, OffboardingTickRequest request) =>
        _innerClient.TickOffboardingAsync(userId, request);

    /// <summary>FinishOffboarding — aksi tulis, selalu lempar ke inner.</summary>
    public Task<OffboardingDto?> FinishOffboardingAsync(int userId,
        FinishOffboardingRequest request) =>
        _innerClient.FinishOffboardingAsync(userId, request);

    /// <summary>GetOffboardingList — read, dari inner client tanpa cache di sini.</summary>
    public Task<List<OffboardingRowDto>> GetOffboardingListAsync() =>
        _innerClient.GetOffboardingListAsync();

    /// <summary>GetOffboardingSettings — read, dari inner client tanpa cache di sini.</summary>
    public Task<OffboardingSettingsDto> GetOffboardingSettingsAsync() =>
        _innerClient.GetOffboardingSettingsAsync();

    /// <summary>UpdateOffboardingSettings — aksi tulis, selalu lempar ke inner.</summary>
    public Task<OffboardingSettingsDto> UpdateOffboardingSettingsAsync(
        UpdateOffboardingSettingsRequest request) =>
        _innerClient.UpdateOffboardingSettingsAsync(request);

    // ── Offline ────────────────────────────────────────────────────────────

    /// <summary>GetOfflineCapabilities — read, dari inner client tanpa cache di sini.</summary>
    public Task<OfflineCapabilitiesDto?> GetOfflineCapabilitiesAsync() =>
        _innerClient.GetOfflineCapabilitiesAsync();

    /// <summary>GetOfflineMode — read, dari inner client tanpa cache di sini.</summary>
    public Task<OfflineModeDto> GetOfflineModeAsync(CancellationToken cancellationToken = default) =>
        _innerClient.GetOfflineModeAsync(cancellationToken);

    /// <summary>GetOfflineSwitches — read, dari inner client tanpa cache di sini.</summary>
    public Task<OfflineSwitchesDto> GetOfflineSwitchesAsync() =>
        _innerClient.GetOfflineSwitchesAsync();

    /// <summary>ChangeOfflineSwitch — aksi tulis, selalu lempar ke inner.</summary>
    public Task<OfflineSwitchesDto> ChangeOfflineSwitchAsync(string key, bool on) =>
        _innerClient.ChangeOfflineSwitchAsync(key, on);
}
