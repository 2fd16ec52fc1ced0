/*
 * Turns each agreement, impersonation, dashboard and demo call into an HTTP request against a
 * relative API route, sends it through the shared _httpClient and maps the reply to a DTO or an
 * exception. Every request is built by CreateAuthenticatedRequest, which adds the session header
 * when a session exists. Most replies go through UnwrapApiResponseAsync or
 * ValidateApiResponseAsync. Both read the ApiResponse envelope and, on failure, call
 * BuildApiException, which also passes 5xx faults to ReportServerFault. The impersonation and
 * dashboard methods read their bodies directly instead, so their failures carry no envelope
 * message and are never filed as server faults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Serilog;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Application.DTOs.Demo;
using Raldalio.Application.DTOs.Impersonation;
using Raldalio.Client.Offline.Items;
using Raldalio.Client.Offline.Reading;

namespace Raldalio.Client
{
    /// <summary>
    /// HTTP client for Raldalio API communication
    /// </summary>
    public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
    {
        // GetAgreementClausesAsync, GetAgreementClauseAsync, CreateAgreementClauseAsync, SaveAgreementClauseAsync, SetAgreementClauseArchivedAsync
        // Support Agreements (Computable Documents) - the clause library.
        public async Task<List<Raldalio.Application.DTOs.Agreements.SaClauseListDto>> GetAgreementClausesAsync(bool archived = false)
        {
            // The flag is written as a lowercase literal because bool.ToString() would give "True"
            // or "False".
            var url = "api/agreements/clauses?archived=" + (archived ? "true" : "false");
            var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            var response = await _httpClient.SendAsync(request);
            // UnwrapApiResponseAsync throws on any failed status, unreadable body or missing Data,
            // so a caller gets either the server's list or an ApiException.
            return await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Agreements.SaClauseListDto>>(response, "Failed to retrieve the clause library")
                ?? new List<Raldalio.Application.DTOs.Agreements.SaClauseListDto>();
        }

        /// <summary>Returns null when the clause is not found. Pass "previewClientId" to have the preview personalised - SA-C.</summary>
        public async Task<Raldalio.Application.DTOs.Agreements.SaClauseDetailDto?> GetAgreementClauseAsync(int clauseId, int? previewClientId = null)
        {
            // For clauseId 12 and previewClientId 7 the route becomes
            // "api/agreements/clauses/12?previewClientId=7"; without a preview client the query
            // string is left off.
            var url = "api/agreements/clauses/" + clauseId;
            if (previewClientId != null)
            {
                url += "?previewClientId=" + previewClientId.Value;
            }
            var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            var response = await _httpClient.SendAsync(request);
            // The 404 test must come before unwrapping, because UnwrapApiResponseAsync would turn
            // a 404 into an ApiException rather than null.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Agreements.SaClauseDetailDto>(response, "Failed to retrieve the clause");
        }

        /// <summary>
        /// Returns the int carried in the envelope's Data. For a value type the null test in
        /// UnwrapApiResponseAsync cannot trip, so only the status and IsSuccess decide whether this
        /// throws.
        /// </summary>
        public async Task<int> CreateAgreementClauseAsync(Raldalio.Application.DTOs.Agreements.SaClauseSaveRequest saveRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/agreements/clauses");
            // JsonContent.Create without options serializes with the web defaults, not with
            // _jsonOptions, which is used only for reading replies.
            request.Content = JsonContent.Create(saveRequest);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<int>(response, "Failed to create the clause");
        }

        public async Task SaveAgreementClauseAsync(int clauseId, Raldalio.Application.DTOs.Agreements.SaClauseSaveRequest saveRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/agreements/clauses/" + clauseId);
            request.Content = JsonContent.Create(saveRequest);
            var response = await _httpClient.SendAsync(request);
            // ValidateApiResponseAsync is used because no data is expected back; a success status
            // with an empty body still counts as saved.
            await ValidateApiResponseAsync(response, "Failed to save the clause");
        }

        public async Task SetAgreementClauseArchivedAsync(int clauseId, bool archived)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/agreements/clauses/" + clauseId + "/archived");
            // The anonymous object serializes as {"archived":true} or {"archived":false}, the same
            // route and body shape for archiving and restoring.
            request.Content = JsonContent.Create(new { archived });
            var response = await _httpClient.SendAsync(request);
            await ValidateApiResponseAsync(response, "Failed to archive the clause");
        }

        // GetAgreementPlaceholdersAsync
        // Support Agreements (Computable Documents) - the placeholder catalogue; a preview client resolves the chosen recipient's data.
        public async Task<List<Raldalio.Application.DTOs.Agreements.SaPlaceholderDto>> GetAgreementPlaceholdersAsync(int? previewClientId = null)
        {
            var url = "api/agreements/placeholders";
            if (previewClientId != null)
            {
                // Same query pattern as GetAgreementClauseAsync: for previewClientId 7 the route
                // is "api/agreements/placeholders?previewClientId=7".
                url += "?previewClientId=" + previewClientId.Value;
            }
            var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Agreements.SaPlaceholderDto>>(response, "Failed to retrieve the placeholders")
                ?? new List<Raldalio.Application.DTOs.Agreements.SaPlaceholderDto>();
        }

        // GetAgreementSubmissionsAsync, GetAgreementSubmissionAsync, SendAgreementToNascAsync, ReopenAgreementSubmissionAsync
        // Support Agreements (Computable Documents) - the agreements list on the sponsor side.
        public async Task<List<Raldalio.Application.DTOs.Agreements.SaSubmissionRowDto>> GetAgreementSubmissionsAsync(bool unsentOnly = false)
        {
            // Lowercase literal for the same reason as the clause library query; false asks for
            // every submission, true only for those not yet sent.
            var url = "api/agreements/submissions?unsentOnly=" + (unsentOnly ? "true" : "false");
            var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Agreements.SaSubmissionRowDto>>(response, "Failed to retrieve the signed agreements")
                ?? new List<Raldalio.Application.DTOs.Agreements.SaSubmissionRowDto>();
        }

        public async Task<Raldalio.Application.DTOs.Agreements.SaSubmissionDetailDto?> GetAgreementSubmissionAsync(int documentId)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/agreements/submissions/" + documentId);
            var response = await _httpClient.SendAsync(request);
            // A missing document comes back as null rather than an exception, matching
            // GetAgreementClauseAsync.
            if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Agreements.SaSubmissionDetailDto>(response, "Failed to retrieve the agreement");
        }

        public async Task<Raldalio.Application.DTOs.Agreements.SaSendResultDto> SendAgreementToNascAsync(
            int documentId, Raldalio.Application.DTOs.Agreements.SaSendRequest sendRequest)
        {
            // For documentId 40 the route is "api/agreements/submissions/40/send"; the outcome is
            // read from the envelope as SaSendResultDto.
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/agreements/submissions/" + documentId + "/send");
            request.Content = JsonContent.Create(sendRequest);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Agreements.SaSendResultDto>(response, "Failed to send the agreement");
        }

        public async Task ReopenAgreementSubmissionAsync(int documentId)
        {
            // The reopen POST carries no body; the document id in the route is the whole request.
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/agreements/submissions/" + documentId + "/reopen");
            var response = await _httpClient.SendAsync(request);
            await ValidateApiResponseAsync(response, "Failed to put the agreement back on the list");
        }

        // GetAgreementMailWordingAsync, SaveAgreementMailWordingAsync
        // Support Agreements (Computable Documents) - this partner's email wording.
        public async Task<Raldalio.Application.DTOs.Agreements.SaMailWordingDto> GetAgreementMailWordingAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/agreements/mail-wording");
            var response = await _httpClient.SendAsync(request);
            // Unlike the list getters there is no empty fallback here, so a missing wording ends
            // in an ApiException from UnwrapApiResponseAsync.
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Agreements.SaMailWordingDto>(response, "Failed to retrieve the email wording");
        }

        public async Task<Raldalio.Application.DTOs.Agreements.SaMailWordingDto> SaveAgreementMailWordingAsync(
            Raldalio.Application.DTOs.Agreements.SaMailWordingRequest wordingRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/agreements/mail-wording");
            request.Content = JsonContent.Create(wordingRequest);
            var response = await _httpClient.SendAsync(request);
            // The reply carries the wording as the server stored it, which callers can show in
            // place of what they sent.
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Agreements.SaMailWordingDto>(response, "Failed to save the email wording");
        }

        // SuggestClauseWordingAsync, SuggestClauseNameAsync
        // Support Agreements (Computable Documents) - Raldalio Assist: a model writes the text, so the request is marked as one that asks Claude.
        public async Task<Raldalio.Application.DTOs.Agreements.SaClauseAssistResult> SuggestClauseWordingAsync(
            Raldalio.Application.DTOs.Agreements.SaClauseAssistRequest assistRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/agreements/assist/clause");
            request.Content = JsonContent.Create(assistRequest);
            // AsksClaude runs after the body is set and before SendAsync, so the mark is on the
            // request when it leaves.
            AsksClaude(request);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Agreements.SaClauseAssistResult>(response, "Raldalio could not suggest wording just now");
        }

        public async Task<Raldalio.Application.DTOs.Agreements.SaClauseNameResult> SuggestClauseNameAsync(
            Raldalio.Application.DTOs.Agreements.SaClauseNameRequest nameRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/agreements/assist/name");
            request.Content = JsonContent.Create(nameRequest);
            // Same order as SuggestClauseWordingAsync; the fallback message is only used when the
            // server gives none of its own.
            AsksClaude(request);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Agreements.SaClauseNameResult>(response, "Raldalio could not suggest a name just now");
        }

        // Implementation of IRaldalioApiClient: Extended Impersonation methods
        // GetImpersonatableRolesAsync, StartRoleImpersonationAsync, StopRoleImpersonationAsync, GetRoleImpersonationStatusAsync

        public async Task<List<ImpersonatableRoleDto>> GetImpersonatableRolesAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/impersonation/available-roles");
            var response = await _httpClient.SendAsync(request);
            // EnsureSuccessStatusCode throws HttpRequestException on a non-2xx status, so a
            // refusal here surfaces as that and not as an ApiException.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<List<ImpersonatableRoleDto>>(_jsonOptions) ?? new();
        }

        public async Task<StartRoleImpersonationResponse> StartRoleImpersonationAsync(StartRoleImpersonationRequest request)
        {
            var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/impersonation/role/start");
            httpRequest.Content = JsonContent.Create(request);
            var response = await _httpClient.SendAsync(httpRequest);
            // There is no status check before reading, so an error reply whose body has the same
            // shape is returned as the answer. A body that reads as null becomes a failed response
            // holding "No response from server".
            return await response.Content.ReadFromJsonAsync<StartRoleImpersonationResponse>(_jsonOptions)
                ?? new StartRoleImpersonationResponse(false, null, null, null, "No response from server");
        }

        public async Task<StopImpersonationResponse> StopRoleImpersonationAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/impersonation/role/stop");
            var response = await _httpClient.SendAsync(request);
            // Same approach as the start call: the server's own stop reply is returned whatever
            // the status, with a synthetic failure only for a null body.
            return await response.Content.ReadFromJsonAsync<StopImpersonationResponse>(_jsonOptions)
                ?? new StopImpersonationResponse(false, "No response from server");
        }

        public async Task<RoleImpersonationStatusResponse> GetRoleImpersonationStatusAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/impersonation/role/status");
            var response = await _httpClient.SendAsync(request);
            // The status read does check the status first, so a failed request throws instead of
            // reporting "not impersonating".
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<RoleImpersonationStatusResponse>(_jsonOptions)
                ?? new RoleImpersonationStatusResponse(false, null, null, null);
        }

        public async Task<List<ImpersonatableUserDto>> GetImpersonatableUsersAsync(int? roleId = null)
        {
            // For roleId 3 the route is "api/impersonation/available-users?roleId=3"; a null
            // roleId sends no filter at all.
            var url = roleId.HasValue
                ? $"api/impersonation/available-users?roleId={roleId}"
                : "api/impersonation/available-users";

            var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            var response = await _httpClient.SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<List<ImpersonatableUserDto>>(_jsonOptions) ?? new();
        }

        public async Task<StartImpersonationResponse> StartImpersonationAsync(StartImpersonationRequest request)
        {
            var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/impersonation/start");
            httpRequest.Content = JsonContent.Create(request);
            var response = await _httpClient.SendAsync(httpRequest);
            // Mirrors the role start call against the user route; the fallback response fills the
            // extra trailing field with false.
            return await response.Content.ReadFromJsonAsync<StartImpersonationResponse>(_jsonOptions)
                ?? new StartImpersonationResponse(false, null, null, null, "No response from server", false);
        }

        public async Task<StopImpersonationResponse> StopImpersonationAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/impersonation/stop");
            var response = await _httpClient.SendAsync(request);
            // Like StopRoleImpersonationAsync but on the user route; both build the same
            // StopImpersonationResponse fallback.
            return await response.Content.ReadFromJsonAsync<StopImpersonationResponse>(_jsonOptions)
                ?? new StopImpersonationResponse(false, "No response from server");
        }

        public async Task<ImpersonationStatusResponse> GetImpersonationStatusAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/impersonation/status");
            var response = await _httpClient.SendAsync(request);
            // Throws on a failed status just like the role status call, so callers see an
            // exception and not a default status.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<ImpersonationStatusResponse>(_jsonOptions)
                ?? new ImpersonationStatusResponse(false, null, null, null);
        }

        // Helper methods for impersonation support
        /// <summary>
        /// Creates an HTTP request with X-Session-Id header from SessionStorage
        /// Required for maintaining authentication across requests, especially with chunked file uploads
        /// </summary>
        private HttpRequestMessage CreateAuthenticatedRequest(HttpMethod method, string url)
        {
            // The url is relative, so it is resolved against the HttpClient's BaseAddress when
            // sent.
            var request = new HttpRequestMessage(method, url);

            // Add X-Session-Id header from SessionStorage (populated after login)
            if (_sessionStorage.SessionId.HasValue)
            {
                request.Headers.Add("X-Session-Id", _sessionStorage.SessionId.Value.ToString());
            }

            // When SessionId has no value the request goes out without the header, and the server
            // decides how to treat it.
            return request;
        }

        /// <summary>
        /// Unwraps ApiResponse&lt;T&gt; and returns Data or throws ApiException.
        /// Captures CorrelationId from API response for error tracking.
        /// </summary>
        private async Task<T> UnwrapApiResponseAsync<T>(HttpResponseMessage response, string errorMessage)
        {
            // Stays null when the body is missing or not JSON, and the checks below treat that as
            // a failure.
            ApiResponse<T>? apiResponse = null;

            try
            {
                // The body is read before the status is checked so that an error reply's Message,
                // CorrelationId, ErrorCode and Module can feed the exception.
                apiResponse = await response.Content.ReadFromJsonAsync<ApiResponse<T>>(_jsonOptions);
            }
            catch
            {
                // Content wasn't JSON - fall through to error handling
            }

            // Any one of four conditions fails the call: a non-2xx status, no envelope, IsSuccess
            // false, or null Data. A 200 whose envelope says IsSuccess false therefore still
            // throws.
            if (!response.IsSuccessStatusCode || apiResponse == null || !apiResponse.IsSuccess || apiResponse.Data == null)
            {
                throw BuildApiException(response, apiResponse?.Message, apiResponse?.CorrelationId, errorMessage,
                    apiResponse?.ErrorCode, apiResponse?.Module);
            }

            // The data is passed through CopyProvenanceMarks.MarkIfCopyAnswer together with the
            // response before it reaches the caller.
            return CopyProvenanceMarks.MarkIfCopyAnswer(response, apiResponse.Data);
        }

        /// <summary>
        /// Validates ApiResponse (non-generic version for DELETE/POST/PUT operations).
        /// </summary>
        private async Task ValidateApiResponseAsync(HttpResponseMessage response, string errorMessage)
        {
            ApiResponse? apiResponse = null;

            try
            {
                // Uses the non-generic envelope since these replies are not expected to carry
                // data.
                apiResponse = await response.Content.ReadFromJsonAsync<ApiResponse>(_jsonOptions);
            }
            catch
            {
                // Content wasn't JSON - fall through to error handling
            }

            // A success status without a readable body is accepted
            if (!response.IsSuccessStatusCode || (apiResponse != null && !apiResponse.IsSuccess))
            {
                // An envelope that reads but reports IsSuccess false still throws, even under a
                // success status.
                throw BuildApiException(response, apiResponse?.Message, apiResponse?.CorrelationId, errorMessage,
                    apiResponse?.ErrorCode, apiResponse?.Module);
            }
        }

        /// <summary>
        /// Builds an ApiException with CorrelationId extracted from API response body or X-Correlation-Id header.
        /// </summary>
        private ApiException BuildApiException(HttpResponseMessage response, string? apiMessage, string? apiCorrelationId, string fallbackMessage, string? errorCode = null, string? module = null)
        {
            // Prefer CorrelationId from API response body
            var correlationId = !string.IsNullOrWhiteSpace(apiCorrelationId)
                ? apiCorrelationId
                : (response.Headers.TryGetValues("X-Correlation-Id", out var values) ? values.FirstOrDefault() : null);

            // Is this a client error (4xx status code)?
            bool hasMessage = !string.IsNullOrWhiteSpace(apiMessage);
            // The server's message wins when it has any non-blank text; otherwise the caller's
            // fixed message is shown.
            var message = hasMessage ? apiMessage! : fallbackMessage;
            // Only a 4xx that came with a server message counts as a client error. A 409 with
            // "Name in use" gives true; a 400 with an empty body gives false and shows the
            // fallback text.
            bool isClientError = hasMessage && (int)response.StatusCode >= 400 && (int)response.StatusCode < 500;

            // The status code is kept on the exception so callers can branch on it.
            var exception = new ApiException(message, correlationId, response.StatusCode, isClientError, errorCode, null) { Module = module };
            // Reporting happens as part of building, so every exception made here is checked for
            // filing before it is thrown.
            ReportServerFault(response, exception);
            return exception;
        }

        /// <summary>
        /// Sends a 5xx to the diagnostics table, once. A 4xx is the server refusing on purpose with its reason and is told to
        /// the user and stops there. Nor is the filing done when the crash reporter itself is the thing that failed, as that
        /// would trip straight back into this one.
        /// </summary>
        private void ReportServerFault(HttpResponseMessage response, ApiException exception)
        {
            try
            {
                // Anything below 500 returns at once, including the 4xx refusals that
                // BuildApiException marks as client errors.
                if ((int)response.StatusCode < 500) return;
                // A module that is switched off is not a failure: the server is refusing on purpose.
                if (exception.IsModuleOff) return;

                // AbsolutePath leaves out the query string, so
                // "api/agreements/clauses/12?previewClientId=7" is filed as
                // "/api/agreements/clauses/12".
                var path = response.RequestMessage?.RequestUri?.AbsolutePath;
                // The test is a case-insensitive substring match, so any route containing
                // "crashreports" is skipped.
                if (path != null && path.Contains("crashreports", StringComparison.OrdinalIgnoreCase)) return;

                // The label pairs verb and path, for example "PUT /api/agreements/clauses/12".
                // When no request message is attached it falls back to "?" and "(unknown
                // endpoint)".
                var method = response.RequestMessage?.Method.Method ?? "?";
                // With no diagnostics service the null-conditional call does nothing and the fault
                // is only thrown.
                _diagnostics?.ReportApiFailure(exception, $"{method} {path ?? "(unknown endpoint)"}");
            }
            catch
            {
                // Best effort: never let the filing of a fault become a fault of its own
            }
        }

        /// <summary>
        /// Extracts error message from API response body, with fallback to default message
        /// </summary>
        private async Task<string> ExtractErrorMessageAsync(HttpResponseMessage response, string fallbackMessage)
        {
            // Used by the dashboard writes, which build their ApiException directly and so never
            // reach BuildApiException or ReportServerFault.
            try
            {
                // Read raw JSON first
                var rawJson = await response.Content.ReadAsStringAsync();

                // Deserialize to ApiResponse
                var apiResponse = System.Text.Json.JsonSerializer.Deserialize<ApiResponse>(rawJson, _jsonOptions);

                // Only a null Message falls through; any non-null Message is logged at warning
                // level and returned.
                if (apiResponse?.Message != null)
                {
                    Log.Warning("[API] {StatusCode} - {ErrorMessage}", (int)response.StatusCode, apiResponse.Message);
                    return apiResponse.Message;
                }
                else
                {
                    // The raw body is logged so a reply that is not an envelope can still be
                    // inspected.
                    Log.Warning("[API] {StatusCode} - Unparsed response: {Content}", (int)response.StatusCode, rawJson);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "[API] Failed to parse error response");
            }

            // Reached both when the envelope had no message and when reading or parsing failed.
            return fallbackMessage;
        }
        // GetMyDashboardAsync, GetViewedDashboardAsync, SetMyDashboardAsync, ResetMyDashboardAsync
        // The workbench dashboard's own tabs and boxes, per operator. A 204 or 404 surfaces as null.
        public Task<Raldalio.Core.Dashboards.DashboardTabs?> GetMyDashboardAsync()
        {
            // Both dashboard reads share ReadDashboardAsync and differ only in the route.
            return ReadDashboardAsync("api/me/dashboard");
        }

        /// <summary>The dashboard currently being viewed, read-only.</summary>
        public Task<Raldalio.Core.Dashboards.DashboardTabs?> GetViewedDashboardAsync()
        {
            // Reads the dashboard the operator is viewing, which may not be their own, from a
            // separate route.
            return ReadDashboardAsync("api/me/dashboard/viewed");
        }

        private async Task<Raldalio.Core.Dashboards.DashboardTabs?> ReadDashboardAsync(string route)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, route);
            var response = await _httpClient.SendAsync(request);
            // 204 is a success code with no body, so it is turned into null here before the
            // success check and before any read is tried.
            if (response.StatusCode == System.Net.HttpStatusCode.NoContent
                || response.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                return null;
            }
            if (!response.IsSuccessStatusCode)
            {
                // This exception is built directly, with no correlation id and no fault report,
                // whatever the status.
                throw new ApiException("Your dashboard could not be read", null, response.StatusCode, false, null, null);
            }
            // The body is the bare DashboardTabs object, not an ApiResponse envelope, and may
            // itself read as null.
            return await response.Content.ReadFromJsonAsync<Raldalio.Core.Dashboards.DashboardTabs>(_jsonOptions);
        }

        public async Task<Raldalio.Core.Dashboards.DashboardTabs> SetMyDashboardAsync(Raldalio.Core.Dashboards.DashboardTabs tabs)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/me/dashboard");
            request.Content = JsonContent.Create(tabs);
            var response = await _httpClient.SendAsync(request);
            // A failed save reads the server's message through ExtractErrorMessageAsync; this path
            // never files a server fault.
            if (!response.IsSuccessStatusCode)
            {
                var message = await ExtractErrorMessageAsync(response, "Your dashboard was not saved");
                throw new ApiException(message, null, response.StatusCode, false, null, null);
            }
            // If the body reads as null, the tabs that were sent are returned, so callers always
            // get a DashboardTabs.
            return await response.Content.ReadFromJsonAsync<Raldalio.Core.Dashboards.DashboardTabs>(_jsonOptions) ?? tabs;
        }

        public async Task ResetMyDashboardAsync()
        {
            // DELETE on the operator's own route removes their saved tabs; what they see
            // afterwards is for the server to decide.
            var request = CreateAuthenticatedRequest(HttpMethod.Delete, "api/me/dashboard");
            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                var message = await ExtractErrorMessageAsync(response, "Your dashboard was not put back");
                throw new ApiException(message, null, response.StatusCode, false, null, null);
            }
        }

        // Support Technical Administrator: the default dashboards per target - the target list and the save and removal of one target's default tabs.
        public async Task<List<Raldalio.Application.DTOs.Dashboard.DashboardDefaultTargetDto>> GetDashboardDefaultsAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/dashboard-defaults");
            var response = await _httpClient.SendAsync(request);
            // These admin calls use the envelope, unlike the operator's own dashboard, so their
            // failures carry server messages and 5xx faults are filed.
            return await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Dashboard.DashboardDefaultTargetDto>>(
                response, "The default dashboards could not be read");
        }

        public async Task<Raldalio.Core.Dashboards.DashboardTabs> SetDashboardDefaultAsync(
            string target, Raldalio.Core.Dashboards.DashboardTabs tabs)
        {
            // The target is escaped as one path segment: "team lead" becomes "team%20lead", and a
            // "/" becomes "%2F" so it cannot split the route.
            var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/dashboard-defaults/" + Uri.EscapeDataString(target));
            request.Content = JsonContent.Create(tabs);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Core.Dashboards.DashboardTabs>(
                response, "The default dashboard was not saved");
        }

        public async Task RemoveDashboardDefaultAsync(string target)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Delete, "api/dashboard-defaults/" + Uri.EscapeDataString(target));
            var response = await _httpClient.SendAsync(request);
            // The bool data is thrown away; the call exists for its throw on a failed status,
            // IsSuccess false or a missing envelope.
            await UnwrapApiResponseAsync<bool>(response, "The default dashboard was not taken away");
        }

        public async Task<List<DemoOutboxMessageDto>> GetDemoOutboxAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/demo/outbox");
            var response = await _httpClient.SendAsync(request);
            // The access check runs before unwrapping, so a refusal gets this permission message
            // rather than the generic read failure.
            await ThrowIfAccessRefusedAsync(response, "You do not have permission to read the demo outbox.");
            return await UnwrapApiResponseAsync<List<DemoOutboxMessageDto>>(response, "Failed to read the demo outbox")
                ?? new List<DemoOutboxMessageDto>();
        }

        public async Task<List<DemoScenarioDto>> GetDemoScenariosAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/demo/scenarios");
            var response = await _httpClient.SendAsync(request);
            // Same order as the outbox: access check first, then the envelope.
            await ThrowIfAccessRefusedAsync(response, "You do not have permission to read the demo scenarios.");
            return await UnwrapApiResponseAsync<List<DemoScenarioDto>>(response, "Failed to read the demo scenarios")
                ?? new List<DemoScenarioDto>();
        }

        // GetDemoRolesAsync
        // Support Demo - the demo's roles, the source for viewing the demo as its people.
        public async Task<List<DemoRoleDto>> GetDemoRolesAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/demo/roles");
            var response = await _httpClient.SendAsync(request);
            // Same access check order as the other demo reads, with a message suited to viewing
            // the demo as its roles.
            await ThrowIfAccessRefusedAsync(response, "You do not have permission to view the demo as its people.");
            return await UnwrapApiResponseAsync<List<DemoRoleDto>>(response, "Failed to read the demo roles")
                ?? new List<DemoRoleDto>();
        }
    }
}
