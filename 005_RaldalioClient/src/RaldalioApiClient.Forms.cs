/*
 * Builds the HTTP calls for the forms area of the server and turns each reply into a DTO. The
 * calls cover opening the demo tenant, form records, form type designs, policies, quizzes, and the
 * sending of invitations and new-staff forms. Most public methods build a relative path, often
 * with Id or Key, and hand the HTTP method, path, optional body and a failure text to
 * SendJsonAsync. A few build the request themselves with CreateAuthenticatedRequest and send it
 * through _httpClient. They do this to read a 404 as null, to attach multipart content, or to set
 * per-request timeout and retry options. Text that goes into a path or query is passed through
 * Uri.EscapeDataString first, so keys and searches cannot split a segment or add parameters.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Core.Forms;

namespace Raldalio.Client;

public partial class RaldalioApiClient
{
    /// <summary>
    /// Opens Raldalio Demo for the signed-in account. The reply is the demo tenant.
    /// </summary>
    public async Task<TenantDto> OpenDemoAsync()
    {
        // Posts with no body. The tenant comes only from the reply.
        var req = CreateAuthenticatedRequest(HttpMethod.Post, "api/demo/open");
        var response = await _httpClient.SendAsync(req);
        // The response goes through the access check first, with its own message, before it is
        // unwrapped, so a refusal is reported in those words and not as a generic failure.
        await ThrowIfAccessRefusedAsync(response, "You cannot open Raldalio Demo from here.");

        // A null unwrap result is turned into an InvalidOperationException, so a caller that gets
        // a value back always gets a tenant, never null.
        return await UnwrapApiResponseAsync<TenantDto>(response, "Raldalio Demo could not be opened")
            ?? throw new InvalidOperationException("Raldalio Demo could not be opened.");
    }

    // ===== Forms =====

    public async Task<List<FormPersonChoiceDto>> GetFormPeopleAsync(int recordId, string fieldKey, string search)
    {
        // The invariant culture keeps the id's digits the same whatever culture the client runs
        // under. Escaping keeps the field key inside one path segment and the search inside one
        // query value. For example, a search of "a&b" is sent as "a%26b" and does not start a
        // second parameter.
        var path = string.Format(CultureInfo.InvariantCulture, "api/forms/{0}/people/{1}?search={2}",
            recordId, Uri.EscapeDataString(fieldKey), Uri.EscapeDataString(search));
        // The request is built and sent in one step. The response is not checked here before it is
        // unwrapped.
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, path));
        // A null result becomes an empty list, so callers can loop over it without a null check.
        return await UnwrapApiResponseAsync<List<FormPersonChoiceDto>>(response, "The search did not finish")
               ?? new List<FormPersonChoiceDto>();
    }

    /// <summary>
    /// Same pattern as GetFormPeopleAsync, but scoped only to the record, with no field key in the
    /// path.
    /// </summary>
    public async Task<List<FormPersonChoiceDto>> GetFormPeopleToAskAsync(int recordId, string search)
    {
        var path = string.Format(CultureInfo.InvariantCulture, "api/forms/{0}/people-to-ask?search={1}",
            recordId, Uri.EscapeDataString(search));
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, path));
        return await UnwrapApiResponseAsync<List<FormPersonChoiceDto>>(response, "The search did not finish")
               ?? new List<FormPersonChoiceDto>();
    }

    // A policy for a form field, or its file. A missing one reads as null rather
    // than an error.
    public Task<FormPolicyDto?> GetFormPolicyAsync(int recordId, string fieldKey) =>
        PolicyCallAsync<FormPolicyDto>("api/forms/{0}/policies/{1}", recordId, fieldKey, "Failed to read the policy");

    /// <summary>
    /// Shares PolicyCallAsync with GetFormPolicyAsync; only the path and the DTO type differ, so a
    /// missing file also comes back as null.
    /// </summary>
    public Task<FormPolicyFileDto?> GetFormPolicyFileAsync(int recordId, string fieldKey) =>
        PolicyCallAsync<FormPolicyFileDto>("api/forms/{0}/policies/{1}/file", recordId, fieldKey,
            "The policy's file did not open");

    /// <summary>
    /// The format must have {0} for the record id and {1} for the field key. T is limited to
    /// reference types so that null can stand for "not found".
    /// </summary>
    private async Task<T?> PolicyCallAsync<T>(string format, int recordId, string fieldKey, string failure)
        where T : class
    {
        // Only the field key is escaped; the int id needs none. For example, id 7 and key "bank/1"
        // give "api/forms/7/policies/bank%2F1".
        var path = string.Format(CultureInfo.InvariantCulture, format, recordId, Uri.EscapeDataString(fieldKey));
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, path));

        // The 404 is read before any unwrapping, so a missing policy never reaches the failure
        // handling with the failure text.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        // Every status other than 404 goes on to UnwrapApiResponseAsync with the caller's failure
        // text.
        return await UnwrapApiResponseAsync<T>(response, failure);
    }

    /// <summary>
    /// Key escapes the text and puts it in place of {0}. For example, Key("api/forms/types/{0}", "a
    /// b") gives "api/forms/types/a%20b". Id puts an int in place of {0} with no escaping.
    /// </summary>
    private static string Key(string format, string key) => string.Format(format, Uri.EscapeDataString(key));
    private static string Id(string format, int id) => string.Format(format, id);

    /// <summary>
    /// Like most methods below, this is a single SendJsonAsync call. A null body means no content
    /// is passed.
    /// </summary>
    public Task<FormsViewerDto?> GetFormsViewerAsync() =>
        SendJsonAsync<FormsViewerDto>(HttpMethod.Get, "api/forms/viewer", null,
            "Failed to read the Forms centre");

    /// <summary>
    /// The declared return type is a non-nullable list, unlike the other list readers here.
    /// </summary>
    public Task<List<FormListRowDto>> GetFormsAsync() =>
        SendJsonAsync<List<FormListRowDto>>(HttpMethod.Get, "api/forms", null,
            "Failed to read the forms");

    public Task<List<FormOwedDto>> GetFormsOwedAsync() =>
        SendJsonAsync<List<FormOwedDto>>(HttpMethod.Get, "api/forms/owed", null,
            "Failed to read what is waiting on you");

    public Task<List<FormListRowDto>> GetCriticalFormsAsync() =>
        SendJsonAsync<List<FormListRowDto>>(HttpMethod.Get, "api/forms/critical", null,
            "Failed to read the critical incidents");

    /// <summary>
    /// The client id is part of the path, not the query.
    /// </summary>
    public Task<List<FormListRowDto>> GetClientFormsAsync(int clientId) =>
        SendJsonAsync<List<FormListRowDto>>(HttpMethod.Get, Id("api/forms/client/{0}", clientId), null,
            "Failed to read the client's forms");

    public Task<List<FormListRowDto>> GetStaffFormsAsync(int staffId) =>
        SendJsonAsync<List<FormListRowDto>>(HttpMethod.Get, Id("api/forms/staff/{0}", staffId), null,
            "Failed to read the staff member's forms");

    public Task<FormRecordDto?> GetFormAsync(int id) =>
        SendJsonAsync<FormRecordDto>(HttpMethod.Get, Id("api/forms/{0}", id), null,
            "Failed to read the form");

    /// <summary>
    /// Starting a form posts to the collection path with the request as the body. Later moves on
    /// the same record use its id in the path.
    /// </summary>
    public Task<FormMoveResultDto?> StartFormAsync(StartFormRequest request) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, "api/forms", request,
            "The form was not started");

    /// <summary>
    /// Saving is a PUT to the answers path; submitting posts the same request type to the submit
    /// path.
    /// </summary>
    public Task<FormMoveResultDto?> SaveFormAnswersAsync(int id, SaveFormAnswersRequest request) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Put, Id("api/forms/{0}/answers", id), request,
            "The form was not saved");

    public Task<FormMoveResultDto?> SubmitFormAsync(int id, SaveFormAnswersRequest request) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/submit", id), request,
            "The form was not sent");

    /// <summary>
    /// Deciding has its own request type, unlike the note-only moves below.
    /// </summary>
    public Task<FormMoveResultDto?> DecideFormAsync(int id, FormDecideRequest request) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/decide", id), request,
            "The decision was not saved");

    /// <summary>
    /// Issuable and returnable share FormIssuableDto and differ only in their path.
    /// </summary>
    public Task<List<FormIssuableDto>?> GetFormIssuableAsync(int id) =>
        SendJsonAsync<List<FormIssuableDto>>(HttpMethod.Get, Id("api/forms/{0}/issuable", id), null,
            "Failed to read what is in store");

    public Task<List<FormIssuableDto>?> GetFormReturnableAsync(int id) =>
        SendJsonAsync<List<FormIssuableDto>>(HttpMethod.Get, Id("api/forms/{0}/returnable", id), null,
            "Failed to read what they hold");

    /// <summary>
    /// The result is read as a bool, not a move result.
    /// </summary>
    public Task<bool> ClearFormLineAsync(int id) =>
        SendJsonAsync<bool>(HttpMethod.Post, Id("api/forms/{0}/clear", id), null,
            "The line was not cleared");

    // Null when the server has no changes for the form.
    public async Task<FormChangeReviewDto?> GetFormChangesAsync(int id)
    {
        // Built by hand instead of through SendJsonAsync so that the status code can be read
        // before unwrapping.
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, Id("api/forms/{0}/changes", id)));
        // Only a 404 is mapped to null; any other status goes to UnwrapApiResponseAsync.
        if (response.StatusCode == HttpStatusCode.NotFound) return null;

        return await UnwrapApiResponseAsync<FormChangeReviewDto>(response, "The changes did not load");
    }

    /// <summary>
    /// The account text travels in a FormChangeBankRequest body, so it never appears in the URL.
    /// </summary>
    public Task<FormMoveResultDto?> CheckFormChangeBankAsync(int id, string account) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/changes/bank", id),
            new FormChangeBankRequest(account), "The bank account was not checked");

    /// <summary>
    /// The note may be null and is still wrapped in a FormNoteRequest. Reply, feedback and withdraw
    /// differ only in path and failure text.
    /// </summary>
    public Task<FormMoveResultDto?> ReplyFormAsync(int id, string? note) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/reply", id),
            new FormNoteRequest(note), "The answer was not sent");

    public Task<FormMoveResultDto?> FormFeedbackAsync(int id, string? note) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/feedback", id),
            new FormNoteRequest(note), "The feedback was not sent");

    public Task<FormMoveResultDto?> WithdrawFormAsync(int id, string? note) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/withdraw", id),
            new FormNoteRequest(note), "The form was not withdrawn");

    /// <summary>
    /// The reason uses the same FormNoteRequest shape as a note.
    /// </summary>
    public Task<FormMoveResultDto?> RequestFormCancellationAsync(int id, string? reason) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/cancellation", id),
            new FormNoteRequest(reason), "The cancellation was not requested");

    /// <summary>
    /// Approve and note go together in one FormCancellationDecisionRequest body.
    /// </summary>
    public Task<FormMoveResultDto?> DecideFormCancellationAsync(int id, bool approve, string? note) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/cancellation/decide", id),
            new FormCancellationDecisionRequest(approve, note), "The cancellation was not decided");

    public Task<FormMoveResultDto?> AddFormActionAsync(int id, AddFormActionRequest request) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/actions", id), request,
            "The action was not added");

    /// <summary>
    /// The id here is an action id, not a form id. The path sits under api/forms/actions.
    /// </summary>
    public Task<FormMoveResultDto?> FormActionDoneAsync(int actionId, string? note) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/actions/{0}/done", actionId),
            new FormNoteRequest(note), "The action was not marked done");

    /// <summary>
    /// The type key goes in the body, so it is not escaped.
    /// </summary>
    public Task<FormMoveResultDto?> RaiseLinkedFormAsync(int id, string typeKey) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/link", id),
            new RaiseLinkedFormRequest(typeKey), "The linked form was not started");

    /// <summary>
    /// Discarding a record is a DELETE on the record's own path.
    /// </summary>
    public Task<FormMoveResultDto?> DiscardFormAsync(int id) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Delete, Id("api/forms/{0}", id), null,
            "The draft was not discarded");

    public Task<FormMoveResultDto?> LeftFormDraftAsync(int id) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/left", id), null,
            "The draft was not left");

    /// <summary>
    /// The quiz key is escaped into the path with the invariant culture. The chosen keys travel in
    /// the body as a list.
    /// </summary>
    public Task<FormMoveResultDto?> CheckFormQuizAsync(int id, string key, List<string> keys) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/forms/{0}/quiz/{1}/check", id, Uri.EscapeDataString(key)),
            new FormQuizCheckRequest(keys), "The answer was not checked");

    /// <summary>
    /// Acknowledging sends no body; the quiz key in the path is all the request carries.
    /// </summary>
    public Task<FormMoveResultDto?> AcknowledgeFormQuizAsync(int id, string key) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/forms/{0}/quiz/{1}/acknowledge", id, Uri.EscapeDataString(key)),
            null, "The reading was not acknowledged");

    public Task<FormMoveResultDto?> TakeFormQuizAgainAsync(int id) =>
        SendJsonAsync<FormMoveResultDto>(HttpMethod.Post, Id("api/forms/{0}/quiz/again", id), null,
            "The quiz was not started again");

    public Task<List<FormTypeSummaryDto>?> GetFormTypesAsync() =>
        SendJsonAsync<List<FormTypeSummaryDto>>(HttpMethod.Get, "api/forms/types", null, "Failed to read the form types");

    /// <summary>
    /// Form types are addressed by a string key through Key, not by an int id.
    /// </summary>
    public Task<FormDesignDto?> GetFormDesignAsync(string key) =>
        SendJsonAsync<FormDesignDto>(HttpMethod.Get, Key("api/forms/types/{0}", key), null, "Failed to read the form design");

    /// <summary>
    /// Every optional argument defaults to null or false and is passed as-is into
    /// CreateFormTypeRequest. A call with only a name sends that name with every other field empty.
    /// </summary>
    public Task<FormSaveResultDto?> CreateFormTypeAsync(
        string name, NewSurveyRequest? survey = null, string? copyOf = null, FormClientRule? client = null,
        string? startingDesign = null, bool practice = false) =>
        SendJsonAsync<FormSaveResultDto>(HttpMethod.Post, "api/forms/types",
            new CreateFormTypeRequest(name, survey, copyOf, client, startingDesign, practice),
            "The form type was not created");

    /// <summary>
    /// Deleting a type and discarding its draft are both DELETEs. They differ only by the /draft
    /// suffix.
    /// </summary>
    public Task<FormSaveResultDto?> DeleteFormTypeAsync(string key) =>
        SendJsonAsync<FormSaveResultDto>(HttpMethod.Delete, Key("api/forms/types/{0}", key), null,
            "The form was not deleted");

    public Task<FormSaveResultDto?> SaveFormDraftAsync(string key, SaveFormDraftRequest request) =>
        SendJsonAsync<FormSaveResultDto>(HttpMethod.Put, Key("api/forms/types/{0}/draft", key), request,
            "The draft was not saved");

    public Task<FormSaveResultDto?> DiscardFormDraftAsync(string key) =>
        SendJsonAsync<FormSaveResultDto>(HttpMethod.Delete, Key("api/forms/types/{0}/draft", key), null,
            "The draft was not discarded");

    /// <summary>
    /// The restore is a POST with no body.
    /// </summary>
    public Task<FormSaveResultDto?> RestoreShippedFormAsync(string key) =>
        SendJsonAsync<FormSaveResultDto>(HttpMethod.Post, Key("api/forms/types/{0}/restore-shipped", key), null,
            "The shipped design was not put back");

    /// <summary>
    /// The query is added only when confirmed is true. The default call posts to
    /// "api/forms/types/k/publish", and a confirmed one to
    /// "api/forms/types/k/publish?confirmed=true".
    /// </summary>
    public Task<FormSaveResultDto?> PublishFormAsync(string key, bool confirmed = false) =>
        SendJsonAsync<FormSaveResultDto>(HttpMethod.Post,
            Key("api/forms/types/{0}/publish", key) + (confirmed ? "?confirmed=true" : ""),
            null, "The form was not published");

    /// <summary>
    /// The days value is written into the query by string interpolation. For example, 30 gives
    /// "api/forms/history?days=30".
    /// </summary>
    public Task<List<FormHistoryRowDto>?> GetFormsHistoryAsync(int days) =>
        SendJsonAsync<List<FormHistoryRowDto>>(HttpMethod.Get, $"{"api/forms/history"}?days={days}", null, "Failed to read the forms history");

    public async Task<FormMoveResultDto?> UploadFormDocumentAsync(
        int id, string fieldKey, string fileName, string? contentType, byte[] bytes)
    {
        // The field key goes into the query as an escaped value. The file itself goes in the
        // multipart body.
        var req = CreateAuthenticatedRequest(HttpMethod.Post,
            Id("api/forms/{0}/documents", id) + "?field=" + Uri.EscapeDataString(fieldKey));
        var content = new MultipartFormDataContent();
        var file = new ByteArrayContent(bytes);
        // The content type is set on the file part only. A null or whitespace content type falls
        // back to application/octet-stream.
        file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(
            string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
        // The part is added under the name in MailFileField, with the given file name.
        content.Add(file, MailFileField, fileName);
        req.Content = content;

        // These options are attached to this request only: a timeout of FileTransferTimeoutSeconds
        // and the no-retry flag. They must be set before SendAsync.
        req.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        req.Options.Set(HttpConfig.NoRetryOption, true);

        // Sent directly instead of through SendJsonAsync, so that the multipart content and the
        // options above reach the request.
        var response = await _httpClient.SendAsync(req);
        return await UnwrapApiResponseAsync<FormMoveResultDto>(response, "The file was not added");
    }

    public Task<FormsSendingStateDto?> GetFormsSendingStateAsync() =>
        SendJsonAsync<FormsSendingStateDto>(HttpMethod.Get, "api/forms/sending", null,
            "Failed to read whether sending is on");

    /// <summary>
    /// Sending is switched with a PUT on the same path that the GET reads. The reply is the state
    /// after the change.
    /// </summary>
    public Task<FormsSendingStateDto?> SetFormsSendingAsync(bool on) =>
        SendJsonAsync<FormsSendingStateDto>(HttpMethod.Put, "api/forms/sending",
            new SetFormsSendingRequest(on), "Sending was not changed");

    public Task<List<NewStaffRowDto>?> GetNewStaffAsync() =>
        SendJsonAsync<List<NewStaffRowDto>>(HttpMethod.Get, "api/forms/sending/new-staff", null,
            "Failed to read the new staff");

    /// <summary>
    /// Preview and send take the same InviteRequest and post to sibling paths.
    /// </summary>
    public Task<InvitePreviewDto?> PreviewInviteAsync(InviteRequest request) =>
        SendJsonAsync<InvitePreviewDto>(HttpMethod.Post, "api/forms/sending/preview", request,
            "The messages could not be shown");

    public async Task<InviteResultDto?> SendInviteAsync(InviteRequest request)
    {
        var attachments = request.Attachments;
        // A null or empty attachment list takes the plain SendJsonAsync route. Only a request with
        // at least one attachment is built by hand.
        if (attachments == null || attachments.Count == 0)
            return await SendJsonAsync<InviteResultDto>(HttpMethod.Post, "api/forms/sending", request,
                "Nothing was sent");

        // With attachments the request gets a longer timeout and is not retried.
        var req = CreateAuthenticatedRequest(HttpMethod.Post, "api/forms/sending");
        // The whole request, attachments included, is written as JSON content.
        req.Content = JsonContent.Create(request);

        req.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        req.Options.Set(HttpConfig.NoRetryOption, true);

        var response = await _httpClient.SendAsync(req);
        // Both routes use the same path and the same failure text, so callers see one behaviour
        // apart from the request options.
        return await UnwrapApiResponseAsync<InviteResultDto>(response, "Nothing was sent");
    }

    /// <summary>
    /// Complaint forms use their own request type and paths under sending/complaint.
    /// </summary>
    public Task<InvitePreviewDto?> PreviewComplaintFormAsync(ComplaintInviteRequest request) =>
        SendJsonAsync<InvitePreviewDto>(HttpMethod.Post, "api/forms/sending/complaint/preview", request,
            "The messages could not be shown");

    public Task<InviteResultDto?> SendComplaintFormAsync(ComplaintInviteRequest request) =>
        SendJsonAsync<InviteResultDto>(HttpMethod.Post, "api/forms/sending/complaint", request,
            "Nothing was sent");

    /// <summary>
    /// This preview is a GET keyed by an invitation id, not a POST with a request body.
    /// </summary>
    public Task<InvitePreviewDto?> PreviewInviteAgainAsync(int invitationId) =>
        SendJsonAsync<InvitePreviewDto>(HttpMethod.Get, Id("api/forms/sending/{0}/preview", invitationId), null,
            "The messages could not be shown");

    public Task<InviteResultDto?> SendInviteAgainAsync(int invitationId) =>
        SendJsonAsync<InviteResultDto>(HttpMethod.Post, Id("api/forms/sending/{0}/again", invitationId), null,
            "Nothing was sent");

    /// <summary>
    /// Revoke, resend and the later new-staff steps are all keyed by the invitation id in the path.
    /// </summary>
    public Task<InviteResultDto?> RevokeInviteAsync(int invitationId) =>
        SendJsonAsync<InviteResultDto>(HttpMethod.Post, Id("api/forms/sending/{0}/revoke", invitationId), null,
            "The link was not cancelled");

    public Task<List<SentMessageDto>?> GetInviteMessagesAsync(int invitationId) =>
        SendJsonAsync<List<SentMessageDto>>(HttpMethod.Get, Id("api/forms/sending/{0}/messages", invitationId), null,
            "Failed to read the messages sent");

    /// <summary>
    /// Both keys are escaped on their own, so each stays within its segment.
    /// </summary>
    public Task<FormSaveResultDto?> ApproveFormTemplateAsync(string key, string templateKey) =>
        SendJsonAsync<FormSaveResultDto>(HttpMethod.Post,
            $"api/forms/types/{Uri.EscapeDataString(key)}/templates/{Uri.EscapeDataString(templateKey)}/approve",
            null, "The message was not approved");

    public Task<NewStaffReviewDto?> GetNewStaffReviewAsync(int invitationId) =>
        SendJsonAsync<NewStaffReviewDto>(HttpMethod.Get,
            Id("api/forms/sending/{0}/review", invitationId), null,
            "Failed to read what they sent");

    /// <summary>
    /// As with CheckFormChangeBankAsync, the account travels in the body, here as a
    /// CheckBankRequest.
    /// </summary>
    public Task<InviteResultDto?> CheckNewStaffBankAsync(int invitationId, string account) =>
        SendJsonAsync<InviteResultDto>(HttpMethod.Post,
            Id("api/forms/sending/{0}/bank", invitationId), new CheckBankRequest(account),
            "The bank account was not checked");

    /// <summary>
    /// The query is added only when notTheSame is true; otherwise the path has no query.
    /// </summary>
    public Task<InviteResultDto?> CreateStaffFromFormAsync(int invitationId, bool notTheSame = false) =>
        SendJsonAsync<InviteResultDto>(HttpMethod.Post,
            Id("api/forms/sending/{0}/create", invitationId) + (notTheSame ? "?notTheSame=true" : ""), null,
            "The staff record was not created");

    /// <summary>
    /// The ApplyNewStaffRequest body is sent as given.
    /// </summary>
    public Task<InviteResultDto?> ApplyNewStaffAsync(int invitationId, ApplyNewStaffRequest request) =>
        SendJsonAsync<InviteResultDto>(HttpMethod.Post,
            Id("api/forms/sending/{0}/apply", invitationId), request,
            "The changes were not applied");

    public Task<InviteResultDto?> NotHiredAsync(int invitationId) =>
        SendJsonAsync<InviteResultDto>(HttpMethod.Post,
            Id("api/forms/sending/{0}/not-hired", invitationId), null,
            "The form was not closed");

    /// <summary>
    /// A null name or email is replaced with an empty string before escaping, because
    /// Uri.EscapeDataString throws on null. Both parameters are always present in the query.
    /// </summary>
    public Task<List<PendingPayrollFormDto>?> FindPendingPayrollFormsAsync(string name, string email) =>
        SendJsonAsync<List<PendingPayrollFormDto>>(HttpMethod.Get,
            $"{"api/forms/sending/pending"}?name={Uri.EscapeDataString(name ?? "")}&email={Uri.EscapeDataString(email ?? "")}",
            null, "Failed to look for a payroll form");

    /// <summary>
    /// Reads the values by invitation id with a GET and no body.
    /// </summary>
    public Task<PayrollFormValuesDto?> GetPayrollFormValuesAsync(int invitationId) =>
        SendJsonAsync<PayrollFormValuesDto>(HttpMethod.Get, Id("api/forms/sending/{0}/values", invitationId), null,
            "Failed to read their payroll form");
}
