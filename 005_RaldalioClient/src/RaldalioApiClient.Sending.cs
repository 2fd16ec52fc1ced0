using System.Globalization;
using System.Net;
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.Replay;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Client.Offline.Reading;

namespace Raldalio.Client;

/// <summary>The shapes the client's own calls share with the service.</summary>
public static class ApiClientBase
{
    /// <summary>What starting a long job answers: the id its progress is read under.</summary>
    public sealed class PollableAssistStart
    {
        public string Id { get; set; } = string.Empty;
    }
}

// The sending helpers behind the assist jobs, the reads that may come from the offline copy, and
// the held changes sent again under their own keys.
public partial class RaldalioApiClient
{
    /// <summary>A request that starts a long job: sent once, since a repeat would start it twice.</summary>
    private HttpRequestMessage StartAssist(HttpMethod method, string path, object? body)
    {
        var message = CreateAuthenticatedRequest(method, path);
        if (body is not null) message.Content = JsonContent.Create(body, body.GetType(), options: _jsonOptions);
        message.Options.Set(HttpConfig.NoRetryOption, true);
        return message;
    }

    private async Task<T> SendAssistAsync<T>(HttpRequestMessage message, string failure)
    {
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<T>(response, failure);
    }

    /// <summary>Watching stops at a poll that came back and is done.</summary>
    private static Func<TPoll?, bool> StopWatching<TPoll>(Func<TPoll, bool> done)
        => poll => poll is not null && done(poll);

    /// <summary>
    /// Reads a started job every <see cref="HttpConfig.AssistPollSeconds"/> until it is done, for
    /// at most <see cref="HttpConfig.AssistTimeoutSeconds"/>. A miss on the way (the connection, a
    /// throttle, a gateway) is passed over up to <see cref="MaxPollMisses"/> times in a row; any
    /// other failure ends the watch.
    /// </summary>
    private async Task<TPoll> PollStartedAssistAsync<TPoll>(string path, Func<TPoll?, bool> stop, string failure)
    {
        var until = DateTime.UtcNow.AddSeconds(HttpConfig.AssistTimeoutSeconds);
        var misses = 0;
        while (DateTime.UtcNow < until)
        {
            await Task.Delay(TimeSpan.FromSeconds(HttpConfig.AssistPollSeconds));
            try
            {
                var message = CreateAuthenticatedRequest(HttpMethod.Get, path);
                // The watch itself asks again; the pipeline does not.
                message.Options.Set(HttpConfig.NoRetryOption, true);
                var poll = await UnwrapApiResponseAsync<TPoll>(await _httpClient.SendAsync(message), failure);
                misses = 0;
                if (stop(poll)) return poll;
            }
            catch (Exception ex) when (IsMissOnTheWay(ex) && ++misses <= MaxPollMisses)
            {
                // Passed over: the next poll asks again.
            }
        }
        throw new ApiException(failure, null, HttpStatusCode.RequestTimeout);
    }

    /// <summary>
    /// Sends a read that the offline copy may answer, and hands back the envelope as it came.
    /// Where <paramref name="allowStale"/> is false, an answer from the copy is refused.
    /// </summary>
    private async Task<ApiResponse<T>> SendCachedAsync<T>(
        HttpMethod method, string url, object? body, string failure,
        bool allowStale = true, CancellationToken cancellationToken = default)
    {
        var message = CreateAuthenticatedRequest(method, url);
        if (body is not null) message.Content = JsonContent.Create(body, body.GetType(), options: _jsonOptions);
        var response = await _httpClient.SendAsync(message, cancellationToken).ConfigureAwait(false);
        if (!allowStale && CopyProvenanceMarks.IsCopyAnswer(response))
            throw new ConnectivityException(ConnectivityKind.NeedsConnection, isRead: true);

        ApiResponse<T>? envelope = null;
        try
        {
            envelope = await response.Content.ReadFromJsonAsync<ApiResponse<T>>(_jsonOptions, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is System.Text.Json.JsonException or NotSupportedException)
        {
            // Not the envelope - the failure below says so.
        }
        if (!response.IsSuccessStatusCode || envelope is null || !envelope.IsSuccess)
            throw BuildApiException(response, envelope?.Message, envelope?.CorrelationId, failure, envelope?.ErrorCode, envelope?.Module);
        return CopyProvenanceMarks.MarkIfCopyAnswer(response, envelope);
    }

    /// <summary>
    /// Sends one held change under its key and the session it was written in, once, and says what
    /// became of it. Losing the server is an ending, not a throw.
    /// </summary>
    private async Task<HeldSendAnswer> SendHeldAsync<T>(
        Guid sessionId, string key, Guid itemId, string writerVersion, int schemaVersion,
        DateTime writtenAtUtc, DateTime? seenUtc, string path, HttpContent content,
        Func<T?, bool> landed, string failure, CancellationToken cancellationToken, Guid? keptOn)
    {
        var message = new HttpRequestMessage(HttpMethod.Post, path) { Content = content };
        message.Headers.Add("X-Session-Id", sessionId.ToString());
        message.Headers.TryAddWithoutValidation(ReplayHeaders.IdempotencyKey, key);
        message.Headers.TryAddWithoutValidation(ReplayHeaders.Replay, System.Text.Json.JsonSerializer.Serialize(
            new { itemId, writerVersion, schemaVersion }, _jsonOptions));
        message.Headers.TryAddWithoutValidation(ReplayHeaders.DeviceTime,
            Instant(writtenAtUtc) + (seenUtc is { } seen ? "; seen=" + Instant(seen) : ""));
        if (keptOn is { } phone) message.Headers.TryAddWithoutValidation(ReplayHeaders.KeptOn, phone.ToString("D"));
        // The key makes a repeat safe, but the outbox decides when to send again, not the pipeline.
        message.Options.Set(HttpConfig.NoRetryOption, true);

        HttpResponseMessage response;
        try
        {
            response = await _httpClient.SendAsync(message, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (HeldLost(ex) is { } ending)
        {
            return HeldSendAnswer.Lost(ending);
        }

        using (response)
        {
            var body = await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
            var envelope = HeldEnvelope<T>(body);
            var status = (int)response.StatusCode;
            var serverUtc = response.Headers.Date?.UtcDateTime;
            if (response.IsSuccessStatusCode && envelope is { IsSuccess: true } && landed(envelope.Data))
                return HeldSendAnswer.Answer(status, serverUtc: serverUtc);
            return HeldSendAnswer.Answer(status,
                IsReadOnlyView(body) ? ReadOnlyViewError : envelope?.ErrorCode,
                envelope?.Message ?? failure,
                envelope?.CorrelationId,
                serverUtc,
                RetryAfter(response),
                envelope?.Module);
        }
    }

    private static string Instant(DateTime utc)
        => DateTime.SpecifyKind(utc, DateTimeKind.Utc).ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
}
