/*
 * Wraps Raldalio API calls for training tidy-up, web push alerts, "what changed" notes, document
 * downloads and login. Most methods follow one path: CreateAuthenticatedRequest builds the
 * request, _httpClient.SendAsync sends it, and UnwrapApiResponseAsync or ValidateApiResponseAsync
 * turns the reply into a result or a failure carrying the given message. Downloads read the raw
 * bytes instead and throw ApiException on any non-success status. Login posts without that helper
 * and turns every failure into a LoginResponse rather than throwing. Only a successful login
 * writes the user name and ticket to _sessionStorage.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Raldalio.Application.Constants;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Community;
using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Notifications;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client.Offline;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.DTOs.Training;
using Raldalio.Application.DTOs.Updates;
using Raldalio.Client.Offline.Items;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Polly.CircuitBreaker;
using Polly.Timeout;

namespace Raldalio.Client;

/// <summary>
/// HTTP client for communicating with Raldalio API.
/// </summary>
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    /// <summary>
    /// Both tidy-up calls post the request body to their route, handing SendJsonAsync the text to
    /// use when the save fails.
    /// </summary>
    public Task<TrainingWriteResultDto> SaveTrainingTidyAsync(TrainingTidySaveRequest request)
        => SendJsonAsync<TrainingWriteResultDto>(HttpMethod.Post, "api/training/tidy", request, "Tidy up was not saved");
    public Task<TrainingTidyProviderResultDto> AddTrainingTidyProviderAsync(TrainingTidyProviderRequest request)
        => SendJsonAsync<TrainingTidyProviderResultDto>(HttpMethod.Post, "api/training/tidy/provider", request, "The courses were not added");
    public async Task<WebPushKeyDto?> GetWebPushKeyAsync()
    {
        // The data can be null, so callers must handle a reply with no key.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/me/web-push/key");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<WebPushKeyDto?>(response,
            "Raldalio could not say whether alerts can be turned on");
    }
    public async Task<WebPushResultDto?> SaveWebPushAsync(WebPushSubscriptionRequest subscription)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/me/web-push");
        request.Options.Set(HttpConfig.NoRetryOption, true);   // a transient failure here must surface, not quietly retry
        request.Content = JsonContent.Create(subscription, options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<WebPushResultDto?>(response,
            "Alerts on this phone were not turned on");
    }
    public async Task<bool> CheckWebPushAsync(string endpoint)
    {
        // The endpoint is sent in the body, wrapped in WebPushEndpointRequest, rather than in the
        // route.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/me/web-push/check");
        request.Content = JsonContent.Create(new WebPushEndpointRequest(endpoint), options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<bool>(response,
            "Raldalio could not say whether alerts are on for this phone");
    }
    public async Task ForgetWebPushAsync(string endpoint)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/me/web-push/forget");
        request.Options.Set(HttpConfig.NoRetryOption, true);
        request.Content = JsonContent.Create(new WebPushEndpointRequest(endpoint), options: _jsonOptions);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "Alerts on this phone were not turned off");
    }
    public async Task<WhatsNewDto?> GetWhatsNewAsync(string sheet)
    {
        // The route is built per sheet by ApiEndpoints.WhatsNew.For, so each sheet has its own
        // list.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.WhatsNew.For(sheet));
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<WhatsNewDto?>(response, "What changed did not load");
    }
    public async Task MarkWhatsNewSeenAsync(WhatsNewSeenRequest request)
    {
        var http = CreateAuthenticatedRequest(HttpMethod.Post, "api/whats-new/seen");
        http.Content = JsonContent.Create(request);
        var response = await _httpClient.SendAsync(http);
        // The bool payload is discarded; unwrapping here only raises the failure message when the
        // call did not succeed.
        await UnwrapApiResponseAsync<bool>(response, "What changed was not marked as read");
    }
    /// <summary>
    /// Forty-five seconds.
    /// </summary>
    private static readonly TimeSpan PollTimeout = TimeSpan.FromSeconds(45);
    /// <summary>
    /// Web defaults give camelCase names and case-insensitive matching when reading.
    /// </summary>
    private static readonly JsonSerializerOptions PasskeyJson = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Ten minutes; internal, so other classes in the assembly can read it.
    /// </summary>
    internal static readonly TimeSpan AbsentFor = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Static, so its entries are shared by every client instance; keys compare ignoring case, so
    /// "api/X" and "api/x" map to one entry.
    /// </summary>
    private static readonly ConcurrentDictionary<string, DateTime> AbsentRoutes = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Properties holding their default value (null, 0, false) are left out of the JSON written
    /// with these options.
    /// </summary>
    private static readonly JsonSerializerOptions AskJson = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingDefault
    };

    /// <summary>The server's settings as it reports them.</summary>
    private class ModulesResponseDto
    {
        /// <summary>
        /// Defaults are empty rather than null, so the properties hold a value even when the server
        /// omits them.
        /// </summary>
        public string TenantType { get; set; } = string.Empty;
        public string[] EnabledModules { get; set; } = Array.Empty<string>();
        public bool IsDemo { get; set; }
    }

    public async Task<(byte[] Bytes, string FileName, string ContentType)> DownloadDocumentAsync(Guid documentId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/documents/{documentId}/download");
        // File transfers get their own longer per-request timeout from HttpConfig instead of the
        // usual one.
        request.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        var response = await _httpClient.SendAsync(request);
        // The body is not read on failure; only the status code goes into the exception.
        if (!response.IsSuccessStatusCode)
            throw new ApiException("The file could not be downloaded.", null, response.StatusCode, false, null, null);
        var content = await response.Content.ReadAsByteArrayAsync();
        var disposition = response.Content.Headers.ContentDisposition;
        // Prefers the encoded filename* value, then the plain filename with quotes trimmed, then
        // the document id; e.g. filename="a b.pdf" with no filename* gives a b.pdf.
        var fileName = disposition?.FileNameStar ?? disposition?.FileName?.Trim('"') ?? documentId.ToString();
        // With no Content-Type header the bytes are labelled application/octet-stream.
        return (content, fileName, response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream");
    }

    public async Task<(byte[] Bytes, string FileName, string? ContentType)> DownloadFormDocumentAsync(int id, Guid documentId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/forms/{id}/documents/{documentId}");
        request.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
            throw new ApiException("The file could not be downloaded.", null, response.StatusCode, false, null, null);
        var disposition = response.Content.Headers.ContentDisposition;
        var content = await response.Content.ReadAsByteArrayAsync();
        // Same name fallback as DownloadDocumentAsync, so a missing header still yields the
        // document id as the file name.
        var fileName = disposition?.FileNameStar ?? disposition?.FileName?.Trim('"') ?? documentId.ToString();
        return (content, fileName, response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream");
    }

    public async Task<LoginResponse> LoginAsync(LoginRequest request)
    {
        try
        {
            // Login is posted with PostAsJsonAsync, not through CreateAuthenticatedRequest, since
            // no ticket exists yet.
            var response = await _httpClient.PostAsJsonAsync("api/auth/login", request);
            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<LoginResponse>(_jsonOptions);
                if (result?.Success == true)
                {
                    // In dev mode the email is stored as the user name instead of Username;
                    // nothing is stored unless Success is true.
                    _sessionStorage.SetUserName(request.DevMode ? request.Email : request.Username);
                    _sessionStorage.SetLoginTicket(result.Token);
                }
                // An empty success body becomes a failed response marked NotJudged.
                return result ?? new LoginResponse(false, null, null, null, "Empty response from server", null, false, false, false, null) { NotJudged = true };
            }

            LoginResponse? error = null;
            try
            {
                // A non-JSON error body throws JsonException, which is swallowed so the generic
                // message below is used instead.
                error = await response.Content.ReadFromJsonAsync<LoginResponse>(_jsonOptions);
            }
            catch (JsonException)
            {
            }
            // Any 5xx status counts as a server fault: 503 gives true, 401 gives false.
            var serverFault = (int)response.StatusCode >= 500;
            if (error is not null && !string.IsNullOrWhiteSpace(error.ErrorMessage))
                return error with { IsConnectionError = error.IsConnectionError | serverFault };
            // With no usable message, the text comes from the status code, and the result is
            // marked NotJudged.
            return new LoginResponse(false, null, null, null, ErrorMessages.ForHttpError(response.StatusCode), null, false, serverFault, false, null) { NotJudged = true };
        }
        catch (ConnectivityException ex)
        {
            // A timeout takes precedence over the connectivity kind. Only NotSent says that
            // nothing was sent.
            var message = ex.TimedOut
                ? "It did not answer in time. Try again in a moment."
                : ex.Kind == ConnectivityKind.NotSent
                    ? "Nothing was sent. Try again in a moment."
                    : "Try again in a moment.";
            // Like each catch branch below, this passes true where the non-success path passes
            // serverFault, and does not set NotJudged.
            return new LoginResponse(false, null, null, null, message, null, false, true, false, null);
        }
        catch (BrokenCircuitException)
        {
            // An open circuit breaker means the call was refused before it went out, reported with
            // the same text as a network failure.
            return new LoginResponse(false, null, null, null, "Unable to connect to the server. Please check your internet connection.", null, false, true, false, null);
        }
        catch (HttpRequestException)
        {
            return new LoginResponse(false, null, null, null, "Unable to connect to the server. Please check your internet connection.", null, false, true, false, null);
        }
        catch (TaskCanceledException)
        {
            // A cancellation, such as an HttpClient timeout, is reported as a slow server.
            return new LoginResponse(false, null, null, null, "The server took too long to respond. Please check your internet connection and try again.", null, false, true, false, null);
        }
        catch
        {
            // Any other exception is caught here too, so LoginAsync itself does not throw.
            return new LoginResponse(false, null, null, null, "An unexpected error occurred. Please try again.", null, false, true, false, null);
        }
    }
}
