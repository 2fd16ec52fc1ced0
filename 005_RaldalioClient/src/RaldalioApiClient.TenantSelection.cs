/*
 * Two members of the API client: one downloads a file through the authenticated request helper,
 * the other exchanges a signed-in user for a tenant-scoped session. The download throws an
 * exception built from any readable JSON error body. Tenant selection catches every exception and
 * reports each failure as a SelectTenantResponse. When selection succeeds with a session id, it
 * records the organisation answer and stores the session, user and tenant in session storage.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Search;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, Raldalio.Client.Offline.Items.IReceiptVerifier, Raldalio.Client.Offline.Items.IHeldNoteSender, Raldalio.Client.Offline.Items.IHeldJournalSender
{
    private async Task<(byte[] Content, string FileName)> DownloadFileAsync(string url, string failure)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
        {
            ApiResponse<object>? error = null;
            // Parsing the error body is best-effort; if it fails, message, correlation id and
            // error code stay null and the exception still reflects the status.
            try
            {
                error = await response.Content.ReadFromJsonAsync<ApiResponse<object>>(_jsonOptions);
            }
            catch
            {
            }

            throw BuildApiException(response, error?.Message, error?.CorrelationId, failure, error?.ErrorCode, null);
        }

        // The file name comes from the filename* form, then the plain filename with quotes
        // trimmed, then a fixed default.
        var fileName = response.Content.Headers.ContentDisposition?.FileNameStar
            ?? response.Content.Headers.ContentDisposition?.FileName?.Trim('"')
            ?? "Pay run.csv";
        var content = await response.Content.ReadAsByteArrayAsync();
        return (content, fileName);
    }

    public async Task<SelectTenantResponse> SelectTenantAsync(Guid userAccountId, SelectTenantRequest request)
    {
        try
        {
            // The body uses JsonContent's default options, while _jsonOptions is used only for
            // reading replies.
            var httpRequest = new HttpRequestMessage(HttpMethod.Post, "api/auth/select-tenant")
            {
                Content = JsonContent.Create(request)
            };
            httpRequest.Headers.Add("X-User-Id", userAccountId.ToString());

            // The login ticket and session id headers are sent only when storage holds them.
            var loginTicket = _sessionStorage.LoginTicket;
            if (!string.IsNullOrEmpty(loginTicket))
            {
                httpRequest.Headers.Add("X-Login-Token", loginTicket);
            }

            if (_sessionStorage.SessionId is Guid sessionId)
            {
                httpRequest.Headers.Add("X-Session-Id", sessionId.ToString());
            }

            var response = await _httpClient.SendAsync(httpRequest);

            if (response.IsSuccessStatusCode)
            {
                var result = await response.Content.ReadFromJsonAsync<SelectTenantResponse>(_jsonOptions);
                // Storage is updated only when a session id comes back; a success reply without
                // one is returned with storage untouched.
                if (result is not null && result.SessionId.HasValue)
                {
                    KnownOrganisations.Answered(request.TenantId, result.RealOrganisation);
                    _sessionStorage.SetSession(result.SessionId.Value, userAccountId, null, request.TenantId);
                }

                // A body that deserializes to null becomes a failed response instead of a null
                // result.
                return result ?? new SelectTenantResponse(false, null, null, "Empty response from server", null, null, false, null, false, null, null, null, null);
            }

            // A failure body is read as SelectTenantResponse when possible; malformed JSON falls
            // back to a generic message for the status code.
            SelectTenantResponse? error = null;
            try
            {
                error = await response.Content.ReadFromJsonAsync<SelectTenantResponse>(_jsonOptions);
            }
            catch (JsonException)
            {
            }

            // Only 5xx statuses set IsConnectionError, so 503 sets it while 401 or 404 leave it
            // false, overriding whatever the body said.
            var isServerError = (int)response.StatusCode >= 500;
            var failed = error ?? new SelectTenantResponse(false, null, null, ErrorMessages.ForHttpError(response.StatusCode), null, null, false, null, false, null, null, null, null);
            return failed with { IsConnectionError = isServerError };
        }
        catch (ConnectivityException ex)
        {
            // The connectivity exception's own clause is kept and extended with a retry hint.
            return new SelectTenantResponse(false, null, null, ex.Clause + ". Try again in a moment.", null, null, false, null, true, null, null, null, null);
        }
        catch (HttpRequestException)
        {
            return new SelectTenantResponse(false, null, null, "Unable to connect to the server. Please check your internet connection.", null, null, false, null, true, null, null, null, null);
        }
        catch (TaskCanceledException)
        {
            // A cancelled task is reported as a slow server.
            return new SelectTenantResponse(false, null, null, "The server took too long to respond. Please check your internet connection and try again.", null, null, false, null, true, null, null, null, null);
        }
        catch
        {
            // Anything else ends here, including a JSON error while reading a success body, since
            // that read sits outside the inner try.
            return new SelectTenantResponse(false, null, null, "An unexpected error occurred. Please try again.", null, null, false, null, true, null, null, null, null);
        }
    }
}
