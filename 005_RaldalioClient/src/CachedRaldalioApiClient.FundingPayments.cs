/*
 * Implements the funding, invoicing, claim, feedback, help and team members of the caching API
 * client by forwarding each call to the wrapped client held in _innerClient. Nearly every member
 * is an expression-bodied pass-through that returns the inner client's task unchanged, so results,
 * tuple error strings and exceptions reach the caller exactly as the inner client produces them.
 * Only GetTeamsAsync and GetTeamTreeAsync read and write the shared _cache, storing results with
 * the TransactionalDataTTL lifetime. Every other read here, list or detail, reaches the inner
 * client on each call.
 */
using Raldalio.Core.Interfaces;

namespace Raldalio.Client;

public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    /// <summary>
    /// The (ReferenceNumber, Refusal) tuple is returned as the inner client built it. This layer
    /// does not inspect Refusal, so deciding success from the two fields is left to the caller.
    /// </summary>
    public Task<(string? ReferenceNumber, string? Refusal)> ReverseAdjustmentAsync(int adjustmentId, Application.DTOs.Funding.ReverseAdjustmentRequest request) => _innerClient.ReverseAdjustmentAsync(adjustmentId, request);

    /// <summary>
    /// The method is not async and returns the inner task directly, so an exception the inner
    /// method throws before producing its task surfaces at this call rather than on await. The same
    /// holds for every pass-through here.
    /// </summary>
    public Task<string> MoveClaimAsync(int claimId, Application.DTOs.Funding.MoveClaimRequest request) => _innerClient.MoveClaimAsync(claimId, request);

    public Task<(string? ReferenceNumber, string? Refusal)> CreateReceiptAsync(Application.DTOs.Funding.CreateReceiptRequest request) => _innerClient.CreateReceiptAsync(request);

    /// <summary>
    /// Deposit reads are not cached, so a balance fetched after RecordDepositAsync or
    /// RefundDepositAsync is the inner client's current answer rather than a stored one.
    /// </summary>
    public Task<Application.DTOs.Funding.ClientDepositDto> GetDepositAsync(int clientId) => _innerClient.GetDepositAsync(clientId);

    public Task<List<Application.DTOs.Funding.GenerationPassDto>> GetGenerationPassesAsync() => _innerClient.GetGenerationPassesAsync();

    public Task<Application.DTOs.Funding.GenerationPassDetailDto> GetGenerationPassAsync(int passId)
        => _innerClient.GetGenerationPassAsync(passId);

    public Task<List<Application.DTOs.Funding.InvoiceRunDto>> GetInvoiceRunsAsync() => _innerClient.GetInvoiceRunsAsync();

    public Task<Application.DTOs.Funding.InvoiceRunDetailDto> GetInvoiceRunAsync(int runId) => _innerClient.GetInvoiceRunAsync(runId);

    public Task<List<Application.DTOs.Services.ClaimReadReportDto>> GetClaimReadReportsAsync() => _innerClient.GetClaimReadReportsAsync();

    /// <summary>
    /// The pdf array is handed on as the same instance, since arrays are reference types. Nothing
    /// here checks its length or content, and the returned int is the inner client's result
    /// unchanged.
    /// </summary>
    public Task<int> ReportClaimReadAsync(Application.DTOs.Services.CreateClaimReadReportRequest report, byte[] pdf)
        => _innerClient.ReportClaimReadAsync(report, pdf);

    public Task SetClaimReadAnswersFromClaimAsync(int reportId, Application.DTOs.Services.ClaimReadAnswersFromClaimRequest answers) => _innerClient.SetClaimReadAnswersFromClaimAsync(reportId, answers);

    public Task UpdateClaimReadReportAsync(int reportId, Application.DTOs.Services.UpdateClaimReadReportRequest update)
        => _innerClient.UpdateClaimReadReportAsync(reportId, update);

    public Task<Application.DTOs.Services.ClaimReadReportDto> CheckClaimReadReportAsync(int reportId, Application.DTOs.Services.CheckClaimReadReportRequest check)
        => _innerClient.CheckClaimReadReportAsync(reportId, check);

    /// <summary>
    /// picture may be null and is forwarded as given. PictureSent comes from the inner client, so a
    /// caller sending an image should read it rather than assume the upload happened.
    /// </summary>
    public Task<(int Id, bool PictureSent)> SendFeedbackAsync(Application.DTOs.Management.SendFeedbackRequest feedback, byte[]? picture)
        => _innerClient.SendFeedbackAsync(feedback, picture);

    public Task<List<Application.DTOs.Management.FeedbackSentDto>> GetMyFeedbackAsync() => _innerClient.GetMyFeedbackAsync();

    /// <summary>
    /// The availability flag is fetched on each call and not cached, so it can change between this
    /// check and a following AskHelpAsync.
    /// </summary>
    public Task<bool> HelpAskAvailableAsync() => _innerClient.HelpAskAvailableAsync();

    /// <summary>
    /// The cancellation token is forwarded, so cancelling it acts on the inner request. When a
    /// caller omits it, default gives a token that never cancels.
    /// </summary>
    public Task<Application.Help.AskHelpAnswer> AskHelpAsync(Application.Help.AskHelpRequest request, CancellationToken cancellationToken = default)
        => _innerClient.AskHelpAsync(request, cancellationToken);

    public Task<List<Application.Help.HelpConversationDto>> GetMyHelpConversationsAsync() => _innerClient.GetMyHelpConversationsAsync();

    public Task RateHelpAnswerAsync(int conversationId, Application.Help.RateHelpRequest request) => _innerClient.RateHelpAnswerAsync(conversationId, request);


    public Task<List<Application.DTOs.Management.FeedbackReportDto>> GetFeedbackReportsAsync() => _innerClient.GetFeedbackReportsAsync();

    public Task<Application.DTOs.Management.FeedbackReportDto> GetFeedbackReportAsync(int reportId) => _innerClient.GetFeedbackReportAsync(reportId);

    public Task<Application.DTOs.Management.FeedbackReportDto> AnswerFeedbackAsync(int reportId, Application.DTOs.Management.AnswerFeedbackRequest answer)
        => _innerClient.AnswerFeedbackAsync(reportId, answer);

    /// <summary>
    /// Both filters are nullable and go through unchanged. With activitySince left out, null is
    /// passed on, and what null means is decided by the inner client.
    /// </summary>
    public Task<Application.DTOs.Management.FeedbackWatch> WatchFeedbackAsync(int? afterId, DateTime? activitySince = null) => _innerClient.WatchFeedbackAsync(afterId, activitySince);

    public Task<Application.DTOs.Management.FeedbackMineDto> GetMyFeedbackReportAsync(int reportId) => _innerClient.GetMyFeedbackReportAsync(reportId);

    public Task<Application.DTOs.Management.FeedbackMineDto> ChangeMyFeedbackAsync(int reportId, Application.DTOs.Management.ChangeFeedbackRequest change)
        => _innerClient.ChangeMyFeedbackAsync(reportId, change);

    /// <summary>
    /// Optional defaults such as stillHappening = false bind to the static type at the call site. A
    /// caller holding IRaldalioApiClient gets the interface's default, while one holding this class
    /// gets false, so keep the two in step when changing either.
    /// </summary>
    public Task<(int NoteId, bool PictureSent)> AddToMyFeedbackAsync(int reportId, Application.DTOs.Management.AddFeedbackNoteRequest note, byte[]? picture, bool stillHappening = false)
        => _innerClient.AddToMyFeedbackAsync(reportId, note, picture, stillHappening);

    public Task<Application.DTOs.Management.FeedbackMineDto> WithdrawMyFeedbackAsync(int reportId, Application.DTOs.Management.WithdrawFeedbackRequest withdraw)
        => _innerClient.WithdrawMyFeedbackAsync(reportId, withdraw);

    public Task<Application.DTOs.Management.FeedbackMineDto> SendMyFeedbackAgainAsync(int reportId) => _innerClient.SendMyFeedbackAgainAsync(reportId);
    /// <summary>
    /// The reportIds list is forwarded as the same instance, and cleared applies to all of them. An
    /// empty list still reaches the inner client because nothing here short-circuits it.
    /// </summary>
    public Task<int> ClearFeedbackAsync(IReadOnlyList<int> reportIds, bool cleared) => _innerClient.ClearFeedbackAsync(reportIds, cleared);

    public Task<Application.DTOs.Management.ImportFeedbackAnswersResult> ImportFeedbackAnswersAsync(Application.DTOs.Management.ImportFeedbackAnswersRequest request)
        => _innerClient.ImportFeedbackAnswersAsync(request);
    public Task<int> GetMyNewFeedbackAnswersAsync() => _innerClient.GetMyNewFeedbackAnswersAsync();

    public Task<bool> MayMarkFeedbackUrgentAsync() => _innerClient.MayMarkFeedbackUrgentAsync();

    public Task<int> MarkMyFeedbackSeenAsync() => _innerClient.MarkMyFeedbackSeenAsync();

    public Task<bool> MarkMyFeedbackReportSeenAsync(int id) => _innerClient.MarkMyFeedbackReportSeenAsync(id);

    public Task<List<Application.DTOs.Funding.InvoiceLineClaimDto>> GetInvoiceLineClaimsAsync(int lineId)
        => _innerClient.GetInvoiceLineClaimsAsync(lineId);

    public Task<Application.DTOs.Funding.InvoiceLineShiftsDto> GetInvoiceLineShiftsAsync(int lineId)
        => _innerClient.GetInvoiceLineShiftsAsync(lineId);

    /// <summary>
    /// The stream enum is forwarded as given, so a value cast from an undefined int reaches the
    /// inner client without a check here.
    /// </summary>
    public Task<Application.DTOs.Funding.InvoiceSetupDto> GetInvoiceSetupAsync(Core.Enums.InvoiceStream stream) => _innerClient.GetInvoiceSetupAsync(stream);

    /// <summary>
    /// exceptRunId and the nullable result both pass through untouched; this layer adds no meaning
    /// to null in either direction.
    /// </summary>
    public Task<Application.DTOs.Funding.InvoiceNumberClashDto?> CheckInvoiceNumberAsync(string number, int? exceptRunId)
        => _innerClient.CheckInvoiceNumberAsync(number, exceptRunId);

    /// <summary>
    /// Every invoice-run call from here on returns (Run, Error) straight from the inner client.
    /// None of them touches _cache, which matches no invoice data being cached in this class.
    /// </summary>
    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> GenerateInvoiceRunAsync(Application.DTOs.Funding.InvoiceGenerateRequest request)
        => _innerClient.GenerateInvoiceRunAsync(request);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> InvoiceRunAsync(int runId) => _innerClient.InvoiceRunAsync(runId);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> TopUpInvoiceRunAsync(int runId, Application.DTOs.Funding.InvoiceTopUpRequest request)
        => _innerClient.TopUpInvoiceRunAsync(runId, request);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> CatchUpInvoiceRunAsync(int runId, Application.DTOs.Funding.InvoiceCatchUpRequest request)
        => _innerClient.CatchUpInvoiceRunAsync(runId, request);

    public Task<string> DiscardInvoiceDraftAsync(int runId) => _innerClient.DiscardInvoiceDraftAsync(runId);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> ExcludeInvoiceLineAsync(int lineId, string? reason)
        => _innerClient.ExcludeInvoiceLineAsync(lineId, reason);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> BankInvoiceLineForTopUpAsync(int lineId, bool bank)
        => _innerClient.BankInvoiceLineForTopUpAsync(lineId, bank);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> AddInvoiceLineToInvoiceAsync(int lineId, bool add)
        => _innerClient.AddInvoiceLineToInvoiceAsync(lineId, add);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> MoveEndedServiceShiftsAsync(int alertId)
        => _innerClient.MoveEndedServiceShiftsAsync(alertId);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> WriteOffBankedHoursAsync(int lineId) => _innerClient.WriteOffBankedHoursAsync(lineId);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> PutBackInvoiceLineAsync(int lineId)
        => _innerClient.PutBackInvoiceLineAsync(lineId);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> WriteOffInvoiceLineAsync(int lineId)
        => _innerClient.WriteOffInvoiceLineAsync(lineId);

    public Task<List<Application.DTOs.Funding.InvoiceExportFileDto>> ExportInvoiceRunAsync(int runId) => _innerClient.ExportInvoiceRunAsync(runId);

    public Task<List<Application.DTOs.Funding.EglInvoiceDto>> GetEglInvoicesAsync(int runId) => _innerClient.GetEglInvoicesAsync(runId);

    /// <summary>
    /// Timesheet and Error arrive as the inner client set them; this layer does not treat a null
    /// Timesheet as a failure on its own.
    /// </summary>
    public Task<(Application.DTOs.Funding.InvoiceRunTimesheetDto? Timesheet, string? Error)> GetInvoiceRunTimesheetAsync(int runId)
        => _innerClient.GetInvoiceRunTimesheetAsync(runId);

    public Task<(Application.DTOs.Funding.FunderFilePreviewDto? Preview, string? Error)> PreviewFunderFileAsync(Application.DTOs.Funding.FunderFileRequest request)
        => _innerClient.PreviewFunderFileAsync(request);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> ApplyFunderFileAsync(Application.DTOs.Funding.FunderFileRequest request)
        => _innerClient.ApplyFunderFileAsync(request);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> SetInvoiceLineRouteAsync(int lineId, Core.Enums.RejectionRoute? route)
        => _innerClient.SetInvoiceLineRouteAsync(lineId, route);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> ReinvoiceRunAsync(int runId, Application.DTOs.Funding.InvoiceReinvoiceRequest request) => _innerClient.ReinvoiceRunAsync(runId, request);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> SetInvoiceLineDatesAsync(int lineId, Application.DTOs.Funding.InvoiceLineDatesRequest request)
        => _innerClient.SetInvoiceLineDatesAsync(lineId, request);

    public Task<(Application.DTOs.Funding.InvoiceRunDetailDto? Run, string? Error)> SetInvoiceLineAmountAsync(int lineId, Application.DTOs.Funding.InvoiceLineAmountRequest request) => _innerClient.SetInvoiceLineAmountAsync(lineId, request);

    public Task<List<Application.DTOs.Funding.GenerationReadyDto>> GetGenerationReadinessAsync() => _innerClient.GetGenerationReadinessAsync();

    /// <summary>
    /// kind goes through unchanged here and in CommitGenerationAsync, and neither the proposal nor
    /// the committed pass is stored between the two calls.
    /// </summary>
    public Task<Application.DTOs.Funding.GenerationProposalDto> ProposeGenerationAsync(Core.Enums.GenerationKind kind)
        => _innerClient.ProposeGenerationAsync(kind);

    /// <summary>
    /// commit defaults to null and is forwarded as null when omitted.
    /// </summary>
    public Task<(Application.DTOs.Funding.GenerationPassDto? Pass, string? Error)> CommitGenerationAsync(Core.Enums.GenerationKind kind, Application.DTOs.Funding.GenerationCommitRequest? commit = null)
        => _innerClient.CommitGenerationAsync(kind, commit);

    public Task<Application.DTOs.Funding.GenerationClaimDetailDto> GetSupportClaimDetailAsync(int serviceLineId)
        => _innerClient.GetSupportClaimDetailAsync(serviceLineId);

    public Task<Application.DTOs.Funding.GenerationClaimDetailDto> GetCommittedClaimDetailAsync(int generationLineId)
        => _innerClient.GetCommittedClaimDetailAsync(generationLineId);

    public Task<Application.DTOs.Funding.GenerationLineDto?> GetClaimRunLineAsync(int serviceClaimId)
        => _innerClient.GetClaimRunLineAsync(serviceClaimId);

    /// <summary>
    /// RecordDepositAsync, RefundDepositAsync and RecordDepositExitDecisionAsync return the inner
    /// client's string unchanged; this layer attaches no meaning to its content.
    /// </summary>
    public Task<string> RecordDepositAsync(int clientId, Application.DTOs.Funding.RecordDepositRequest request) => _innerClient.RecordDepositAsync(clientId, request);

    public Task<string> RefundDepositAsync(int clientId, Application.DTOs.Funding.RefundDepositRequest request) => _innerClient.RefundDepositAsync(clientId, request);

    public Task<string> RecordDepositExitDecisionAsync(int clientId, Application.DTOs.Funding.RecordDepositExitDecisionRequest request) => _innerClient.RecordDepositExitDecisionAsync(clientId, request);

    public Task<List<Application.DTOs.Services.ServiceClaimListDto>> GetAccrualClaimsForClientAsync(int clientId) => _innerClient.GetAccrualClaimsForClientAsync(clientId);

    /// <summary>
    /// Two overloads share this name. This one takes three arguments and the next adds exceptId.
    /// Each forwards to the inner overload with the same argument count, so C# overload resolution
    /// keeps the pairing.
    /// </summary>
    public Task<List<Application.DTOs.Services.ServiceClaimListDto>> FindSameInvoiceAsync(int clientId, int paymentInformationId, string reference)
        => _innerClient.FindSameInvoiceAsync(clientId, paymentInformationId, reference);
    public Task<List<Application.DTOs.Services.ServiceClaimListDto>> FindSameInvoiceAsync(int clientId, int paymentInformationId, string reference, int exceptId)
        => _innerClient.FindSameInvoiceAsync(clientId, paymentInformationId, reference, exceptId);
    public Task<int> CreateClaimAsync(Application.DTOs.Services.CreateServiceClaimRequest request) => _innerClient.CreateClaimAsync(request);

    public Task UpdateClaimAsync(int claimId, Application.DTOs.Services.UpdateServiceClaimRequest request) => _innerClient.UpdateClaimAsync(claimId, request);

    /// <summary>
    /// reason defaults to null and goes on as null when omitted. Deleting a claim evicts nothing
    /// here, since claim lists are not cached in this client.
    /// </summary>
    public Task DeleteClaimAsync(int claimId, string? reason = null) => _innerClient.DeleteClaimAsync(claimId, reason);
    public Task<List<Application.DTOs.Services.PaymentArrangementDto>> GetPaymentArrangementsAsync(int serviceClientId)
        => _innerClient.GetPaymentArrangementsAsync(serviceClientId);

    public Task<List<Application.DTOs.Services.PayeeSearchResultDto>> SearchPayeesAsync(int serviceClientId, string query)
        => _innerClient.SearchPayeesAsync(serviceClientId, query);

    public Task<Application.DTOs.Services.PayeeSearchResultDto?> GetPayeeAsync(int serviceClientId, int contractorId)
        => _innerClient.GetPayeeAsync(serviceClientId, contractorId);

    // ===== Funding management =====

    public Task<List<Application.DTOs.Funding.FundingAuthorisationRowDto>> GetFundingAuthorisationsAsync()
        => _innerClient.GetFundingAuthorisationsAsync();

    /// <summary>
    /// from and to both default to null and are forwarded unchanged, so an unbounded query and a
    /// bounded one reach the inner client in the same call shape.
    /// </summary>
    public Task<List<Application.DTOs.Funding.FundingClaimRowDto>> GetFundingClaimsAsync(DateTime? from = null, DateTime? to = null)
        => _innerClient.GetFundingClaimsAsync(from, to);

    public Task<List<Application.DTOs.Funding.FundingClaimRowDto>> GetFundingClaimRowsAsync(int claimId)
        => _innerClient.GetFundingClaimRowsAsync(claimId);

    public Task<List<Application.DTOs.Funding.FundingContractorDto>> GetFundingContractorsAsync()
        => _innerClient.GetFundingContractorsAsync();

    public Task<List<Application.DTOs.Funding.FundingClaimRowDto>> GetFundingContractorClaimsAsync(int contractorId)
        => _innerClient.GetFundingContractorClaimsAsync(contractorId);

    public Task<List<Application.DTOs.Funding.FundingClaimRowDto>> GetPaymentQueueAsync()
        => _innerClient.GetPaymentQueueAsync();

    // These calls change a ledger, so they delegate straight through and never cache.
    public Task<int> ConfirmClaimsAsync(Application.DTOs.Funding.ConfirmClaimsRequest request)
        => _innerClient.ConfirmClaimsAsync(request);

    public Task PayClaimInAdvanceAsync(int claimId, Application.DTOs.Funding.AdvanceClaimRequest request)
        => _innerClient.PayClaimInAdvanceAsync(claimId, request);

    public Task HoldClaimAsync(int claimId, Application.DTOs.Funding.HoldClaimRequest request)
        => _innerClient.HoldClaimAsync(claimId, request);

    public Task ReleaseClaimAsync(int claimId)
        => _innerClient.ReleaseClaimAsync(claimId);

    public Task ApplyCreditAsync(int creditId, int claimId)
        => _innerClient.ApplyCreditAsync(creditId, claimId);

    public Task RemoveCreditAsync(int creditId)
        => _innerClient.RemoveCreditAsync(creditId);

    public Task CorrectClaimAsync(int claimId, Application.DTOs.Funding.CorrectClaimRequest request)
        => _innerClient.CorrectClaimAsync(claimId, request);

    public Task DenyClaimAsync(int claimId, Application.DTOs.Funding.DenyClaimRequest request)
        => _innerClient.DenyClaimAsync(claimId, request);

    public Task SetClaimReviewRuleAsync(int paymentInformationId, Application.DTOs.Funding.SetClaimReviewRuleRequest request)
        => _innerClient.SetClaimReviewRuleAsync(paymentInformationId, request);

    /// <summary>
    /// Direct credit reads and the bank-file steps below all forward without caching, so each read
    /// returns whatever the inner client reports at that moment.
    /// </summary>
    public Task<Application.DTOs.Funding.DirectCreditPoolDto> GetDirectCreditPoolAsync()
        => _innerClient.GetDirectCreditPoolAsync();

    public Task<List<Application.DTOs.Funding.DirectCreditRowDto>> GetDirectCreditsAsync()
        => _innerClient.GetDirectCreditsAsync();

    public Task<Application.DTOs.Funding.DirectCreditRecordDto?> GetDirectCreditAsync(int id)
        => _innerClient.GetDirectCreditAsync(id);

    /// <summary>
    /// OpenDirectCreditAsync and UpdateDirectCreditAsync return the inner client's int as given;
    /// nothing here checks it.
    /// </summary>
    public Task<int> OpenDirectCreditAsync()
        => _innerClient.OpenDirectCreditAsync();

    public Task<int> UpdateDirectCreditAsync(int directCreditId)
        => _innerClient.UpdateDirectCreditAsync(directCreditId);

    public Task<Application.DTOs.Funding.BankFileDto> MakeBankFileAsync(int directCreditId)
        => _innerClient.MakeBankFileAsync(directCreditId);

    public Task RunDirectCreditAsync(int directCreditId, Application.DTOs.Funding.RunDirectCreditRequest run)
        => _innerClient.RunDirectCreditAsync(directCreditId, run);

    public Task CancelBankFileAsync(int directCreditId, Application.DTOs.Funding.CancelBankFileRequest cancel)
        => _innerClient.CancelBankFileAsync(directCreditId, cancel);

    public Task<List<Application.DTOs.Funding.FundingPaymentRowDto>> GetFundingPaymentInformationAsync()
        => _innerClient.GetFundingPaymentInformationAsync();

    /// <summary>
    /// Creating returns the inner client's int. The update, default-purpose, archive, review and
    /// finance calls that follow return a bare Task, so their only failure signal is an exception
    /// from the inner client's task.
    /// </summary>
    public Task<int> CreatePaymentArrangementAsync(int serviceClientId, Application.DTOs.Services.SavePaymentArrangementRequest request)
        => _innerClient.CreatePaymentArrangementAsync(serviceClientId, request);

    public Task UpdatePaymentArrangementAsync(int arrangementId, Application.DTOs.Services.SavePaymentArrangementRequest request)
        => _innerClient.UpdatePaymentArrangementAsync(arrangementId, request);

    public Task SetPaymentArrangementDefaultPurposeAsync(int arrangementId, Core.Enums.FundingPurpose purpose)
        => _innerClient.SetPaymentArrangementDefaultPurposeAsync(arrangementId, purpose);

    public Task SetPaymentArrangementArchivedAsync(int arrangementId, bool archived)
        => _innerClient.SetPaymentArrangementArchivedAsync(arrangementId, archived);

    public Task ReviewPaymentArrangementAsync(int arrangementId, Application.DTOs.Services.PaymentReviewRequest request)
        => _innerClient.ReviewPaymentArrangementAsync(arrangementId, request);

    public Task DecidePaymentFinanceAsync(int arrangementId, Application.DTOs.Services.FinanceDecisionRequest request)
        => _innerClient.DecidePaymentFinanceAsync(arrangementId, request);

    public Task<List<Application.DTOs.Services.PaymentReviewEventDto>> GetPaymentReviewHistoryAsync(int arrangementId)
        => _innerClient.GetPaymentReviewHistoryAsync(arrangementId);

    public Task CorrectPaymentArrangementAsync(int arrangementId, Application.DTOs.Services.PaymentCorrectionRequest request)
        => _innerClient.CorrectPaymentArrangementAsync(arrangementId, request);

    public Task CorrectPayeeContactAsync(int arrangementId, Application.DTOs.Services.PayeeContactCorrectionRequest request)
        => _innerClient.CorrectPayeeContactAsync(arrangementId, request);

    // Reviewing a claim changes the ledger -- the review commits. Pass straight through, never cache.
    public Task ReviewClaimAsync(int claimId, Application.DTOs.Services.ClaimReviewRequest request)
        => _innerClient.ReviewClaimAsync(claimId, request);

    // Crediting a claim passes straight through.
    public Task<int> CreditClaimAsync(int claimId, Application.DTOs.Services.CreditClaimRequest request)
        => _innerClient.CreditClaimAsync(claimId, request);

    public Task<Application.DTOs.Funding.ProviderRecordDto?> GetProviderRecordAsync()
        => _innerClient.GetProviderRecordAsync();

    public Task UpdateProviderLegalAsync(Application.DTOs.Funding.UpdateProviderLegalRequest request)
        => _innerClient.UpdateProviderLegalAsync(request);

    public Task<string> UpdateContractorIdentityAsync(int contractorId, Application.DTOs.Funding.UpdateContractorIdentityRequest request)
        => _innerClient.UpdateContractorIdentityAsync(contractorId, request);

    public Task<string> UpdateContractorContactAsync(int contractorId, Application.DTOs.Funding.UpdateContractorContactRequest request)
        => _innerClient.UpdateContractorContactAsync(contractorId, request);

    public Task UpdateProviderBankAsync(Application.DTOs.Funding.UpdateProviderBankRequest request)
        => _innerClient.UpdateProviderBankAsync(request);

    public Task UpdateProviderContactAsync(Application.DTOs.Funding.UpdateProviderContactRequest request)
        => _innerClient.UpdateProviderContactAsync(request);

    public Task<List<Application.DTOs.Funding.FundingReviewRowDto>> GetFundingReviewQueueAsync()
        => _innerClient.GetFundingReviewQueueAsync();

    /// <summary>
    /// Returns the inner client's list of QueueCheck values as given. Checks are not cached, so
    /// repeated checks of the same draft each reach the inner client.
    /// </summary>
    public Task<List<Core.Funding.QueueCheck>> CheckDraftClaimAsync(Application.DTOs.Funding.DraftClaimCheckRequest draft)
        => _innerClient.CheckDraftClaimAsync(draft);

    /// <summary>
    /// Cache-aside read: a hit returns the stored list, and a miss fetches from the inner client
    /// and stores the result under the shared key with TransactionalDataTTL. If the inner call
    /// throws, Set is never reached, so a failure leaves no entry and the next call tries again.
    /// </summary>
    public async Task<List<Application.DTOs.Teams.TeamListDto>> GetTeamsAsync()
    {
        // The key comes from CacheKeys, so anything that removes an entry by the same constant
        // affects this read.
        var cacheKey = CacheKeys.TeamsList;

        if (_cache.TryGet<List<Application.DTOs.Teams.TeamListDto>>(cacheKey, out var cached))
        {
            // The null-forgiving operator only silences the compiler. If a null list was ever
            // stored, a hit returns null to the caller.
            return cached!;
        }

        var teams = await _innerClient.GetTeamsAsync();
        // No lock is taken between the miss and Set, so two concurrent misses each call the inner
        // client and the later Set replaces the earlier entry.
        _cache.Set(cacheKey, teams, TransactionalDataTTL);
        return teams;
    }

    /// <summary>
    /// Same cache-aside pattern as GetTeamsAsync, but under a separate key, so the flat list and
    /// the tree are stored and expire independently. A fresh list does not imply a fresh tree.
    /// </summary>
    public async Task<List<Application.DTOs.Teams.TeamTreeDto>> GetTeamTreeAsync()
    {
        // This key is a string literal, not a CacheKeys member. It must stay distinct from
        // CacheKeys.TeamsList, or the two reads would share one entry holding different list
        // types.
        const string cacheKey = "Teams:Tree";

        if (_cache.TryGet<List<Application.DTOs.Teams.TeamTreeDto>>(cacheKey, out var cached))
        {
            return cached!;
        }

        // As above, a thrown exception skips Set and leaves the cache unchanged.
        var tree = await _innerClient.GetTeamTreeAsync();
        _cache.Set(cacheKey, tree, TransactionalDataTTL);
        return tree;
    }

    /// <summary>
    /// Per-user teams and team participation are not cached, so every call reaches the inner
    /// client; only the two whole-team reads above use _cache.
    /// </summary>
    public Task<List<Application.DTOs.Teams.TeamListDto>> GetUserTeamsAsync(int userId) => _innerClient.GetUserTeamsAsync(userId);
    public Task<Application.DTOs.Teams.TeamParticipationDto> GetTeamParticipationAsync(string team) => _innerClient.GetTeamParticipationAsync(team);
}
