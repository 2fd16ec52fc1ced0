/*
 * Reports on held changes. VerifyReceiptsAsync posts keys to the replay endpoint and folds every
 * ending into a ReceiptsVerifyRead: not reached, unknown, answered, drift missed or retired, so a
 * lost connection or a bad body does not throw. The note and journal senders check that each add
 * carries its own key, then pass SendHeldAsync the route, the content and a rule for telling a
 * real result. HeldEnvelope, IsReadOnlyView, RetryAfter and HeldLost read answer bodies, headers
 * and exceptions for these paths.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text.Json;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Client.Offline.Items;

namespace Raldalio.Client;

// Held changes: asking the server what became of keys already sent, and
// resending held adds under their own keys.
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient,
    Raldalio.Client.Offline.Items.IReceiptVerifier,
    Raldalio.Client.Offline.Items.IHeldNoteSender, Raldalio.Client.Offline.Items.IHeldJournalSender
{

    // ---------- replay cache ----------

    /// <inheritdoc />
    public async Task<ReceiptsVerifyRead> VerifyReceiptsAsync(
        IReadOnlyList<string> keys, Guid sessionId,
        CancellationToken cancellationToken = default)
    {
        // Null keys throw before any request is built; an empty list is still sent.
        ArgumentNullException.ThrowIfNull(keys);

        var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/replay/verify");
        // The keys are wrapped in a ReceiptsVerifyRequest and serialized with _jsonOptions.
        using var content = JsonContent.Create(new ReceiptsVerifyRequest(keys), options: _jsonOptions);
        request.Content = content;

        HttpResponseMessage response;
        try
        {
            // Only the send is guarded. An exception that HeldLost maps to null is not caught and
            // escapes to the caller.
            response = await _httpClient.SendAsync(request, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (HeldLost(ex) is { } ending)
        {
            // NotSent becomes NotReached because the server never saw the ask. Any other ending
            // becomes Unknown, and the exception text is kept as the message.
            return new ReceiptsVerifyRead
            {
                Status = ending == HeldSendEnding.NotSent ? VerifyReceiptsStatus.NotReached : VerifyReceiptsStatus.Unknown,
                Message = ex.Message,
            };
        }

        // Disposes the response on every return path below.
        using (response)
        {
            if (response.IsSuccessStatusCode)
            {
                // The server's Date header is preferred, so ReadUtc is on the server clock; the
                // local time is used only when the header is absent.
                var date = response.Headers.Date ?? DateTimeOffset.UtcNow;
                // The body is read to bytes first, so a parse failure can be caught below and not
                // leak out of the read.
                var body = await response.Content.ReadAsByteArrayAsync(cancellationToken)
                    .ConfigureAwait(false);
                try
                {
                    // A missing Data gives an empty verdict map, so an answered read never has
                    // null Statuses.
                    var answer = new ReceiptsVerifyRead
                    {
                        Status = VerifyReceiptsStatus.Answered,
                        Statuses = System.Text.Json.JsonSerializer
                            .Deserialize<ApiResponse<Dictionary<string, ReceiptVerdictDto>>>(body, _jsonOptions)?.Data
                            ?? new Dictionary<string, ReceiptVerdictDto>(),
                    };
                    // Without a session there is nothing to check for drift, so the read time is
                    // set at once.
                    if (sessionId == Guid.Empty)
                    {
                        answer.ReadUtc = date.ToUniversalTime();
                    }
                    else
                    {
                        // Only the first X-Version value is used. It is passed on as the text
                        // "X-Version=" followed by that value.
                        var versions = response.Headers.TryGetValues("X-Version", out var tags)
                            ? tags.FirstOrDefault() : null;
                        // Evaluate gets the drift, dropped and snapshot headers plus the version
                        // text; a non-null result is the message that describes the drift.
                        var drift = Raldalio.Application.Replay.SessionDrift.Evaluate(
                            Raldalio.Application.Replay.ReplayHeaders.Header(
                                response.Headers, Raldalio.Application.Replay.ReplayHeaders.Drift),
                            Raldalio.Application.Replay.ReplayHeaders.Header(
                                response.Headers, Raldalio.Application.Replay.ReplayHeaders.Dropped),
                            Raldalio.Application.Replay.ReplayHeaders.Header(
                                response.Headers, Raldalio.Application.Replay.ReplayHeaders.Snapshot),
                            versions is null ? null : $"X-Version={versions}");
                        if (drift is not null)
                        {
                            // A drifted answer keeps its parsed verdicts but leaves ReadUtc unset.
                            answer.Status = VerifyReceiptsStatus.DriftMissed;
                            answer.Message = drift;
                            return answer;
                        }
                        answer.ReadUtc = date.ToUniversalTime();
                    }
                    return answer;
                }
                catch (Exception ex) when (ex is System.Text.Json.JsonException or NotSupportedException)
                {
                    // A success body that cannot be decoded gives Unknown, and no verdicts are
                    // kept.
                    return new ReceiptsVerifyRead
                    {
                        Status = VerifyReceiptsStatus.Unknown,
                        Message = Messages.Delivery.AnswerFailed(),
                    };
                }
            }

            // These defaults stand when the error body cannot be read: not retired, and no notice.
            string? retiredWindow = null;
            string message;
            var retired = false;
            try
            {
                var problem = await response.Content.ReadFromJsonAsync<ApiResponse<object>>(_jsonOptions,
                    cancellationToken).ConfigureAwait(false);
                // The message is the envelope's Error if present, else the problem title, else the
                // generic text, and it is trimmed.
                message = (problem!.Error ?? problem.Problem?.Title
                    ?? Messages.Delivery.AnswerMissed()).Trim();
                // Retired needs all three at once: status 410, the retired problem type and a
                // Retired retry outcome. A bare 410 stays Unknown.
                retired = (int)response.StatusCode == 410 && problem.Problem is
                {
                    Type: "https://raldalio.example/problem/replay-window-retired",
                    RetryOutcome: Raldalio.Application.Replay.ReplayRetryOutcome.Retired,
                };
                // The notice depends only on RetiredAt and the 410, not on retired. A 410 with
                // RetiredAt but another problem type returns Unknown with the notice as its
                // message.
                if (problem.Problem?.RetiredAt is { } retiredAt
                    && (int)response.StatusCode == 410)
                {
                    // The round-trip "O" form is handed to FriendlyTime.Split, and only its second
                    // part is used in the notice.
                    var (_, formatted) = Raldalio.Application.Common.FriendlyTime.Split(
                        retiredAt.ToString("O", CultureInfo.InvariantCulture));
                    retiredWindow = Messages.Settings.ReplayRetiredNoticeOne(formatted);
                }
            }
            catch (Exception ex) when (ex is System.Text.Json.JsonException or NotSupportedException or HttpRequestException)
            {
                message = Messages.Delivery.AnswerMissed();
            }
            return new ReceiptsVerifyRead
            {
                Status = retired ? VerifyReceiptsStatus.Retired : VerifyReceiptsStatus.Unknown,
                Message = retiredWindow ?? message,
            };
        }
    }

    /// <inheritdoc />
    public Task<HeldSendAnswer> SendHeldNoteAddAsync(HeldNoteSend send,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(send);
        ArgumentNullException.ThrowIfNull(send.Request);
        // The key must pass ReplayHeaders.IsKey; otherwise nothing is sent and an
        // ArgumentException is thrown.
        var key = send.Request.IdempotencyKey;
        if (!Raldalio.Application.Replay.ReplayHeaders.IsKey(key))
        {
            throw new ArgumentException(
                "A held note add is sent under its own key.", nameof(send));
        }
        // The add counts as done only when the answer holds a note with a positive Id.
        return SendHeldAsync<Raldalio.Application.DTOs.Notes.PersonNoteDto>(
            send.SessionId, key, send.ItemId,
            send.WriterVersion, send.SchemaVersion, send.WrittenAtUtc, send.SeenUtc,
            string.Format(CultureInfo.InvariantCulture, "api/users/{0}/notes", send.SubjectId),
            JsonContent.Create(send.Request),
            note => note is not null && note.Id > 0,
            "The held note was not added", cancellationToken,
            send.KeptOn);
    }

    /// <inheritdoc />
    public Task<HeldSendAnswer> SendHeldJournalAddAsync(HeldJournalSend send,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(send);
        ArgumentNullException.ThrowIfNull(send.Request);
        // An empty request id would give every entry the same key, so it is refused before
        // sending.
        if (send.Request.RequestId == Guid.Empty)
        {
            throw new ArgumentException(
                "A held journal entry is sent under its own request id.", nameof(send));
        }
        // The request id is the key the entry is sent under.
        return SendHeldAsync<Raldalio.Application.DTOs.Plan.JournalWriteResultDto>(
            send.SessionId, send.Request.RequestId.ToString("D"), send.ItemId,
            send.WriterVersion, send.SchemaVersion, send.WrittenAtUtc, send.SeenUtc,
            string.Format(CultureInfo.InvariantCulture,
                "api/clients/{0}/plan/journals", send.ClientId),
            JsonContent.Create(send.Request),
            entry => entry is not null && entry.JournalId > 0,
            "The held journal entry was not added", cancellationToken,
            send.KeptOn);
    }

    // The envelope of a held send's answer, or null when the body is empty or
    // cannot be read.
    private ApiResponse<T>? HeldEnvelope<T>(byte[] body)
    {
        try
        {
            // An empty body gives null without parsing.
            return body.Length == 0
                ? null
                : JsonSerializer.Deserialize<ApiResponse<T>>(body, _jsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException)
        {
            // A body in the wrong shape also gives null, so callers treat it like no envelope.
            return null;
        }
    }

    // Whether the answer is the refusal given to a read-only view.
    private static bool IsReadOnlyView(byte[] body)
    {
        // An empty body cannot be the read-only refusal.
        if (body.Length == 0)
        {
            return false;
        }
        try
        {
            using var document = JsonDocument.Parse(body);
            // True only for a root object whose "error" is a string equal to ReadOnlyViewError,
            // compared ordinally.
            return document.RootElement.ValueKind == JsonValueKind.Object
                && document.RootElement.TryGetProperty("error", out var error)
                && error.ValueKind == JsonValueKind.String
                && error.ValueEquals(ReadOnlyViewError);
        }
        catch (JsonException)
        {
            // A body that is not JSON is not the refusal.
            return false;
        }
    }

    // The wait a Retry-After header asks for, never negative; null when there
    // is none.
    private static TimeSpan? RetryAfter(HttpResponseMessage response)
    {
        var retryAfter = response.Headers.RetryAfter;
        // A delta is used as given, clamped so a negative value becomes zero.
        if (retryAfter?.Delta is { } delta)
        {
            return delta < TimeSpan.Zero ? TimeSpan.Zero : delta;
        }
        if (retryAfter?.Date is { } until)
        {
            // The wait is measured against the server's Date header, so a skewed local clock does
            // not change it. With Date at 12:00:00 and Retry-After at 12:00:30, the wait is 30
            // seconds.
            var now = response.Headers.Date ?? DateTimeOffset.UtcNow;
            // A time already passed gives zero, not a negative wait.
            return until > now ? until - now : TimeSpan.Zero;
        }
        // Null means the header gave no wait, which is different from a wait of zero.
        return null;
    }

    // How a send that threw ended: never sent, or sent with no known outcome.
    // Null when the exception is not one of losing the server.
    private static HeldSendEnding? HeldLost(Exception ex) => ex switch
    {
        ConnectivityException { Kind: ConnectivityKind.OutcomeUnknown } => HeldSendEnding.OutcomeUnknown,
        ConnectivityException => HeldSendEnding.NotSent,
        Polly.CircuitBreaker.BrokenCircuitException => HeldSendEnding.NotSent,
        HttpRequestException requestFailure => SendRules.NeverSent(requestFailure)
            ? HeldSendEnding.NotSent
            : HeldSendEnding.OutcomeUnknown,
        OperationCanceledException => HeldSendEnding.OutcomeUnknown,
        _ => null,
    };
}
