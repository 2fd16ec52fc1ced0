/*
 * Declares the operations on form records for viewers, lists and single records. A record moves
 * through starting, saving and submitting, then deciding, replying, feedback, withdrawal,
 * cancellation and discard. Each step returns a FormMoveResultDto. The interface also covers
 * quizzes inside a form, follow-up actions, linked forms, and paying expense and cash-out records.
 * Only LinkRowsAsync has a default body.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Form records: starting, filling in, submitting and deciding them.
/// </summary>
public interface IFormRecordService
{
    Task<FormsViewerDto> GetViewerAsync();
    Task<List<FormListRowDto>> ListAsync();

    Task<List<FormOwedDto>> OwedAsync();

    Task<List<FormOwedDto>> FollowingAsync();

    Task<bool> ClearAsync(int id);

    Task<List<FormIssuableDto>> IssuableAsync(int id);

    Task<List<FormIssuableDto>> ReturnableAsync(int id);

    Task<List<FormListRowDto>> ClientFormsAsync(int clientId);

    Task<List<IncidentSummaryDto>> ClientIncidentsAsync(int clientId);

    Task<List<FormListRowDto>> StaffFormsAsync(int staffId);

    Task<List<FormListRowDto>> CriticalAsync();
    Task<FormRecordDto?> GetAsync(int id);

    /// <summary>
    /// Every state change from here returns a FormMoveResultDto, so callers read the outcome from
    /// that object.
    /// </summary>
    Task<FormMoveResultDto> StartAsync(StartFormRequest request);

    /// <summary>
    /// Saving and submitting take the same answers request, so a submit can carry the final answers
    /// with it.
    /// </summary>
    Task<FormMoveResultDto> SaveAsync(int id, SaveFormAnswersRequest request);

    Task<FormMoveResultDto> SubmitAsync(int id, SaveFormAnswersRequest request);
    Task<FormMoveResultDto> DecideAsync(int id, FormDecideRequest request);
    Task<FormMoveResultDto> ReplyAsync(int id, FormNoteRequest request);
    Task<FormMoveResultDto> FeedbackAsync(int id, FormNoteRequest request);
    Task<FormMoveResultDto> WithdrawAsync(int id, FormNoteRequest request);

    /// <summary>
    /// Pays a batch of records under one optional run label and returns an int, while
    /// PayCashOutAsync pays a single record and returns a bool.
    /// </summary>
    Task<int> PayExpensesAsync(IReadOnlyCollection<int> recordIds, string? runLabel);

    Task<List<PayrollExpenseDto>> ExpenseClaimsAsync();

    Task<bool> PayCashOutAsync(int recordId, string? runLabel);
    Task<FormMoveResultDto> RequestCancellationAsync(int id, FormNoteRequest request);
    Task<FormMoveResultDto> DecideCancellationAsync(int id, FormCancellationDecisionRequest request);
    Task<FormMoveResultDto> AddActionAsync(int id, AddFormActionRequest request);
    /// <summary>
    /// Takes an action id, not a form record id.
    /// </summary>
    Task<FormMoveResultDto> ActionDoneAsync(int actionId, FormNoteRequest request);
    Task<FormMoveResultDto> RaiseLinkedAsync(int id, RaiseLinkedFormRequest request);
    Task<FormMoveResultDto> DiscardAsync(int id);
    Task<FormMoveResultDto> LeftDraftAsync(int id);

    /// <summary>
    /// The string key picks a quiz within the record, and AcknowledgeQuizAsync uses the same key.
    /// </summary>
    Task<FormMoveResultDto> CheckQuizAsync(int id, string key, FormQuizCheckRequest request);

    Task<FormMoveResultDto> AcknowledgeQuizAsync(int id, string key);
    Task<FormMoveResultDto> TakeQuizAgainAsync(int id);

    /// <summary>
    /// Without an override this returns an empty list for any ids.
    /// </summary>
    public Task<List<FormListRowDto>> LinkRowsAsync(IReadOnlyCollection<int> ids) => Task.FromResult(new List<FormListRowDto>());
}
