using System.Net.Http.Json;
using System.Text.Json;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Management;

namespace Raldalio.Client;

public partial class RaldalioApiClient
{
    /// <summary>
    /// <paramref name="sources"/> takes the version tags one at a time; with none given no source filter is sent.
    /// </summary>
    public async Task<List<CrashReportDto>> GetCrashReportsAsync(
        bool unreviewedOnly = false,
        int page = 1,
        int pageSize = 100,
        IReadOnlyList<string>? sources = null)
    {
        // The bool is lowered to "true" or "false", since ToString would give "True". For example,
        // a first page of 100 unreviewed reports becomes unreviewedOnly=true&page=1&pageSize=100.
        var path = $"api/crashreports?unreviewedOnly={unreviewedOnly.ToString().ToLowerInvariant()}&page={page}&pageSize={pageSize}";
        if (sources is not null && sources.Count > 0)
        {
            // All the tags go as one comma-joined value, escaped together; the commas become %2C.
            // A tag that itself holds a comma would therefore be split on the server.
            path += "&sources=" + Uri.EscapeDataString(string.Join(',', sources));
        }

        var request = CreateAuthenticatedRequest(HttpMethod.Get, path);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<CrashReportDto>>(response, "Failed to retrieve crash reports") ?? new List<CrashReportDto>();
    }

    /// <summary>What the platform owner's source dropdown offers, read from what has actually arrived on this server.</summary>
    public async Task<List<CrashSourceCount>> GetCrashSourceCountsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/crashreports/sources");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<CrashSourceCount>>(response, "Failed to retrieve the failure sources") ?? new List<CrashSourceCount>();
    }

    public async Task<SpeedReading> GetSpeedReadingAsync(int days = 7)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/speed?days={days}");
        var response = await _httpClient.SendAsync(request);
        // An empty answer becomes an empty reading for the same span of days, so the tile still
        // knows the window it covers.
        return await UnwrapApiResponseAsync<SpeedReading>(response, "Failed to retrieve the speed readings") ?? SpeedReading.Empty(days);
    }

    /// <summary>
    /// The state of this server and its database at this moment. No argument, because the figure is not bounded
    /// by a span.
    /// </summary>
    public async Task<NowReading?> GetNowReadingAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/faults/now");
        var response = await _httpClient.SendAsync(request);
        // This can return null with no placeholder, unlike the speed reading, so callers must
        // handle a missing reading.
        return await UnwrapApiResponseAsync<NowReading>(response, "Failed to retrieve the server's current reading");
    }

    public async Task<ScreenLoadReading> GetScreenLoadsAsync(int days = 7, string? app = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/screen-loads?days={days}{AppQuery(app)}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ScreenLoadReading>(response, "Failed to retrieve the screen loads");
    }

    /// <summary>
    /// A null or blank app sends no filter at all. Otherwise the name is trimmed and escaped, so "
    /// Desk " becomes "&amp;app=Desk".
    /// </summary>
    private static string AppQuery(string? app)
        => string.IsNullOrWhiteSpace(app) ? string.Empty : "&app=" + Uri.EscapeDataString(app.Trim());

    public async Task<EditorTrailReading> GetEditorTrailsAsync(int days = 7, string? app = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/editor-trails?days={days}{AppQuery(app)}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<EditorTrailReading>(response, "Failed to retrieve the editor trails");
    }

    public async Task<FeedbackOpenReading> GetFeedbackOpensAsync(int days = 7, string? app = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/feedback-opens?days={days}{AppQuery(app)}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<FeedbackOpenReading>(response, "Failed to retrieve the Send feedback counts");
    }

    public async Task<SittingHealthReading> GetSittingHealthAsync(int days = 7, string? app = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/sitting-health?days={days}{AppQuery(app)}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<SittingHealthReading>(response, "Failed to retrieve the sitting readings");
    }

    public async Task<ConnectionReading> GetConnectionsAsync(int days = 7, string? app = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/connections?days={days}{AppQuery(app)}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ConnectionReading>(response, "Failed to retrieve the connection counts");
    }

    public async Task<SpeedMonthReading> GetSpeedMonthsAsync(int months = 24, string? app = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/speed-months?months={months}{AppQuery(app)}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<SpeedMonthReading>(response, "Failed to retrieve the monthly summary");
    }

    public async Task<UiSignalReading> GetUiSignalsAsync(int days = 7, string? app = null)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/ui-signals?days={days}{AppQuery(app)}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<UiSignalReading>(response, "Failed to retrieve the friction counts");
    }

    /// <summary>
    /// The freezes and the lag, one tile for both. Named for what the device feels rather than for what the
    /// server calls it.
    /// </summary>
    public async Task<ScreenLagReading> GetScreenLagsAsync(int days = 7, string? app = null)
    {
        // The route is responsiveness, not screen-lags; keep it as it is if the method name
        // changes.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/responsiveness?days={days}{AppQuery(app)}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ScreenLagReading>(response, "Failed to retrieve the freezes and lag");
    }

    public async Task<RequestSpeedReading> GetRequestSpeedAsync(int days = 7)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/requests?days={days}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<RequestSpeedReading>(response, "Failed to retrieve the request timings");
    }

    public async Task<SlowQueryReading> GetSlowQueriesAsync(int days = 7)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/queries?days={days}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<SlowQueryReading>(response, "Failed to retrieve the slow queries");
    }

    public async Task<StallQueue> GetStallsAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/faults/stalls");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<StallQueue>(response, "Failed to retrieve the stalls");
    }

    /// <summary>
    /// Null when there is no stall under the id: the server answers a miss with 404 and a body saying so.
    /// </summary>
    public async Task<StallRecord?> GetStallAsync(long id)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/faults/stalls/{id}");
        var response = await _httpClient.SendAsync(request);
        // Only a 404 that carries the server's failure body means "no such stall". Any other 404
        // falls through to the unwrap, which treats it as a failure.
        if (await IsRecordNotFoundAsync(response))
        {
            return null;
        }
        return await UnwrapApiResponseAsync<StallRecord>(response, "Failed to retrieve the stall");
    }

    /// <summary>
    /// False when there was no stall to review. The caller has to be able to tell "done" from "was not there", because
    /// a list that keeps showing a stall it was told it reviewed sends people after one that is already handled.
    /// </summary>
    public async Task<bool> MarkStallReviewedAsync(long id)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/faults/stalls/{id}/review");
        var response = await _httpClient.SendAsync(request);
        // A genuine miss returns false here instead of throwing, so the caller can tell "not
        // there" apart from "done".
        if (await IsRecordNotFoundAsync(response))
        {
            return false;
        }
        return await UnwrapApiResponseAsync<bool>(response, "Failed to mark the stall reviewed");
    }

    public async Task<WritesReading?> GetWritesReadingAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/faults/writes");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<WritesReading>(response, "Failed to retrieve the writes reading");
    }

    /// <summary>
    /// Tells a 404 that carries the server's own failure body — the one that means the record is not there — from one
    /// without a readable body. The body is buffered so the caller can still read the content after this looked at it.
    /// </summary>
    private async Task<bool> IsRecordNotFoundAsync(HttpResponseMessage response)
    {
        if (response.StatusCode != System.Net.HttpStatusCode.NotFound)
        {
            return false;
        }
        // Buffering lets this read the body and still leave it readable for the unwrap that runs
        // after it.
        await response.Content.LoadIntoBufferAsync();
        try
        {
            var body = await response.Content.ReadFromJsonAsync<ApiResponse>(_jsonOptions);
            // All three must hold: the body parsed, it reports a failure, and it gives a message.
            // Otherwise the 404 is not taken as an absent record.
            return body is not null && !body.IsSuccess && !string.IsNullOrWhiteSpace(body.Message);
        }
        catch
        {
            // No readable body at all — a gateway's own 404 — which is not a record being absent.
            return false;
        }
    }

    public async Task<CrashReportDto?> FindCrashReportByReferenceAsync(string reference)
    {
        // The reference is trimmed before it is escaped, so pasted whitespace does not end up in
        // the path. A null reference throws here, before any request is sent.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/crashreports/by-reference/{Uri.EscapeDataString(reference.Trim())}");
        var response = await _httpClient.SendAsync(request);

        // 404 is an ordinary answer here, not a fault: the caller handles null, so it must stay null.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }

        return await UnwrapApiResponseAsync<CrashReportDto>(response, "Failed to look up the fault by its reference");
    }

    public async Task<FaultIssueQueue> GetFaultIssuesAsync(
        int days = 30,
        IReadOnlyList<string>? sources = null,
        int limit = 100)
    {
        var path = $"api/faults/issues?days={days}&limit={limit}";
        if (sources is not null && sources.Count > 0)
        {
            path += "&sources=" + Uri.EscapeDataString(string.Join(',', sources));
        }

        var request = CreateAuthenticatedRequest(HttpMethod.Get, path);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<FaultIssueQueue>(response, "Failed to retrieve the issues")
               ?? FaultIssueQueue.Empty(days);
    }

    /// <summary>
    /// No <paramref name="afterId"/> means "tell me the newest id you know", which lets a screen open on its view and wait
    /// for the NEXT fault rather than replaying the last one.
    /// </summary>
    public async Task<FaultWatch> WatchFaultsAsync(int? afterId)
    {
        // No afterId is sent when it is null; the server then answers with the newest id it knows.
        var path = afterId is { } id ? $"api/faults/watch?afterId={id}" : "api/faults/watch";

        var request = CreateAuthenticatedRequest(HttpMethod.Get, path);
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<FaultWatch>(response, "Failed to read what has arrived");
    }

    /// <summary>
    /// Signature-wide: the review carries an issue's signature and the whole group is marked, so one click closes
    /// every recurrence of a fault. Returns how many reports the change reached.
    /// </summary>
    public async Task<int> ReviewFaultIssueAsync(FaultIssueReview review)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/faults/issues/review");
        // These bodies are serialized without _jsonOptions, so the default System.Text.Json naming
        // applies rather than the client's own options.
        request.Content = JsonContent.Create(review);

        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<int>(response, "The issue's reports could not be marked reviewed");
    }

    /// <summary>
    /// Closes every fault still waiting, not only the ones on the screen, narrowed the way the request says.
    /// </summary>
    public async Task<int> ReviewAllFaultsAsync(FaultReviewAll review)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/faults/review-all");
        request.Content = JsonContent.Create(review);

        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<int>(response, "The faults could not be marked reviewed");
    }

    /// <summary>
    /// Deletes only the faults people have already closed.
    /// </summary>
    public async Task<int> DeleteReviewedFaultsAsync(FaultDeleteReviewed deleteRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/faults/delete-reviewed");
        request.Content = JsonContent.Create(deleteRequest);

        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<int>(response, "The reviewed faults could not be deleted");
    }

    /// <summary>Names the version repaired; empty FixedIn clears the mark back to "still open everywhere".</summary>
    public async Task<int> SetFaultIssueFixAsync(FaultIssueFix fix)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/faults/issues/fixed");
        request.Content = JsonContent.Create(fix);

        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<int>(response, "The fixed-in version could not be recorded");
    }

    public async Task<CrashReportDto?> GetCrashReportAsync(int id)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/crashreports/{id}");
        var response = await _httpClient.SendAsync(request);

        // 404 is an ordinary answer here, not a fault: null, not a throw, so the caller's "that is all there is" is
        // what the reader sees.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            return null;
        }

        return await UnwrapApiResponseAsync<CrashReportDto>(response, "Failed to open that report");
    }

    public async Task SubmitCrashReportAsync(SubmitCrashReportRequest request)
    {
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/crashreports");
        // The request variable here is the DTO; httpRequest is the message that gets sent.
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(httpRequest);
        if (!response.IsSuccessStatusCode)
        {
            // Only the status code is logged, so the report's content never reaches the log.
            Serilog.Log.Debug("[API] Crash report POST returned {StatusCode}", (int)response.StatusCode);
            var status = response.StatusCode;
            // The refusal code is read before the throw, so a caller can tell, for example, a rate
            // limit apart from other refusals.
            var refusalCode = await RefusalCodeAsync(response);
            throw new ApiException(
                "Raldalio did not take the report.",
                null,
                status,
                false,
                refusalCode,
                null);
        }
    }

    /// <summary>
    /// Pulls a stable refusal code out of a response body without assuming the body is our envelope. A 429 may arrive
    /// from a reverse proxy with no JSON at all, and a JSON body may use <c>ErrorCode</c>, <c>errorCode</c> or
    /// <c>error</c>. Returns null rather than a guess when none of those is present.
    /// </summary>
    private static async Task<string?> RefusalCodeAsync(HttpResponseMessage response)
    {
        try
        {
            var body = await response.Content.ReadAsStringAsync();
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            // The keys are tried in order, and a match ignores case, so ErrorCode and errorCode
            // both count. The first non-empty string wins, and error is tried only when no
            // errorCode is found.
            foreach (var key in new[] { "errorCode", "error" })
            {
                foreach (var property in doc.RootElement.EnumerateObject())
                {
                    if (string.Equals(property.Name, key, StringComparison.OrdinalIgnoreCase)
                        && property.Value.ValueKind == JsonValueKind.String)
                    {
                        var value = property.Value.GetString();
                        if (!string.IsNullOrEmpty(value))
                        {
                            return value;
                        }
                    }
                }
            }
        }
        catch
        {
            // A body that is not JSON is the normal case for a proxy. No code is reported and the caller falls back to
            // its status-code message.
        }

        // A body that parsed but held none of these keys as a non-empty string also ends here with
        // null.
        return null;
    }

    public async Task<PlatformCrashQueue> GetPlatformCrashQueueAsync(bool unreviewedOnly = false, int perTenantLimit = 200)
    {
        var path = $"api/platform/crash-queue?unreviewedOnly={unreviewedOnly.ToString().ToLowerInvariant()}&perTenantLimit={perTenantLimit}";
        var request = CreateAuthenticatedRequest(HttpMethod.Get, path);
        var response = await _httpClient.SendAsync(request);
        // An empty answer becomes an empty queue with a count of 0 and the flag set to false, so
        // the screen can show it without a null check.
        return await UnwrapApiResponseAsync<PlatformCrashQueue>(response, "Failed to retrieve the failure queue") ?? new PlatformCrashQueue(new List<CrashReportDto>(), 0, new List<string>(), false);
    }
}
