using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline;

/// <summary>
/// The client side of the device routes — the same sober shape as the
/// invitation client: an abandoned attempt becomes a <i>verdict</i> by budget, a refusal a
/// typed <see cref="DeviceCall{T}"/>, and the endpoints an older server never
/// registered are told apart from a refusal by <b>how</b> a reply is dressed rather than by
/// what an endpoint is called (<see cref="ConnectivityHandler"/>). One bounded buffered
/// read to an explicit ceiling — an answer is a few hundred bytes, never a file.
/// </summary>
public sealed class OfflineDeviceClient : IOfflineDeviceClient
{
    /// <summary>The ceiling one answer may reach, in bytes (its own bounded read).</summary>
    public const int MaximumAnswer = 64 * 1024;

    private readonly HttpClient _http;
    private readonly TimeProvider _clock;

    public OfflineDeviceClient(HttpClient http, TimeProvider? clock = null)
    {
        _http = http;
        _clock = clock ?? TimeProvider.System;
    }

    public Task<DeviceCall<EnrolDeviceResponse>> EnrolAsync(ReadOnlyMemory<byte> body,
        Guid sessionId, TimeSpan budget, CancellationToken cancellationToken = default)
        => SendAsync<EnrolDeviceResponse>(HttpMethod.Post, "api/offline/devices", body,
            signature: null, sessionId, budget, cancellationToken);

    public Task<DeviceCall<DeviceChallengeResponse>> ChallengeAsync(Guid deviceId,
        TimeSpan budget, CancellationToken cancellationToken = default)
        => SendAsync<DeviceChallengeResponse>(HttpMethod.Get, DeviceRoutes.Challenge(deviceId),
            body: null, signature: null, sessionId: null, budget, cancellationToken);

    public Task<DeviceCall<DeviceCheckResponse>> CheckAsync(Guid deviceId, ReadOnlyMemory<byte> body,
        DeviceRequestSignature signature, Guid? sessionId, TimeSpan budget,
        CancellationToken cancellationToken = default)
        => SendAsync<DeviceCheckResponse>(HttpMethod.Post, DeviceRoutes.Check(deviceId), body,
            signature ?? throw new ArgumentNullException(nameof(signature)), sessionId, budget,
            cancellationToken);

    public Task<DeviceCall<PinKeyReplacedResponse>> ReplacePinKeyAsync(Guid deviceId,
        ReadOnlyMemory<byte> body, DeviceRequestSignature signature, Guid sessionId,
        TimeSpan budget, CancellationToken cancellationToken = default)
        => SendAsync<PinKeyReplacedResponse>(HttpMethod.Post, DeviceRoutes.PinKey(deviceId), body,
            signature ?? throw new ArgumentNullException(nameof(signature)), sessionId, budget,
            cancellationToken);

    private async Task<DeviceCall<T>> SendAsync<T>(HttpMethod method, string path,
        ReadOnlyMemory<byte>? body, DeviceRequestSignature? signature, Guid? sessionId,
        TimeSpan budget, CancellationToken cancellationToken) where T : class
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A zero or negative budget ends the call before any request is built, as "no answer yet"
        // rather than an error; a CancellationTokenSource would otherwise fire at once or reject a
        // negative span.
        if (budget <= TimeSpan.Zero) return DeviceCall<T>.NotComplete;

        // The ceiling is the caller's own bound, not the service's deadline — a slow answer
        // met there is a verdict, not a failure.
        using var limit = new CancellationTokenSource(budget, _clock);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, limit.Token);

        using var request = new HttpRequestMessage(method, path);
        // Marks the request as a probe for the handlers on the way out, so they may treat it
        // differently from an ordinary call.
        request.Options.Set(HttpConfig.ProbeOption, true);
        if (sessionId is { } id) request.Headers.Add("X-Session-Id", id.ToString());
        // Carrying the signature is the device's act: it has to travel
        // unchanged, whichever handler dressed the request on the way up — and the client
        // neither computes nor knows it.
        if (signature is not null)
        {
            request.Headers.Add("X-Raldalio-Device-Nonce", signature.Nonce);
            request.Headers.Add("X-Raldalio-Device-Signed-At", signature.SignedAt);
            request.Headers.Add("X-Raldalio-Device-Signature", signature.Signature);
        }
        if (body is { } content)
        {
            request.Content = new ReadOnlyMemoryContent(content);
            request.Content.Headers.ContentType =
                new System.Net.Http.Headers.MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
        }

        try
        {
            byte[] answer;
            int status;
            // ResponseHeadersRead lets the gateway check and the status run before any body is
            // pulled, and the linked token bounds both the headers and the later read by the same
            // budget.
            using (var response = await _http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead,
                       linked.Token).ConfigureAwait(false))
            {
                status = (int)response.StatusCode;
                // The device has no login redirect to fail quietly on:
                // the guard says a gateway page "consented" and requests carry no token, so
                // only the dressing separates the answer from the older world. A wrongly
                // served 200 is no answer — it must not be taken as one at any layer above.
                if (ConnectivityHandler.IsGatewayPage(response))
                    return DeviceCall<T>.NotComplete;

                // The body is read only after the gateway check, so a gateway page is never
                // buffered or parsed.
                answer = await ReadAsync(response, linked.Token).ConfigureAwait(false);

                if (status is >= 200 and < 300)
                {
                    var envelope = Envelope<T>(answer);
                    // A 2xx with IsSuccess false, no data, or an unreadable body is still
                    // Answered, carrying whatever code and message the envelope had, or none.
                    return envelope is { IsSuccess: true, Data: { } data }
                        ? new DeviceCall<T>(DeviceCallEnding.Answered, status, data, null, null)
                        : new DeviceCall<T>(DeviceCallEnding.Answered, status, null, envelope?.ErrorCode,
                            envelope?.Message);
                }

                var refusal = Refusal(answer);
                // An envelope carrying ROUTE_NOT_FOUND is a registered route meeting no
                // record — a refusal with a body. Only an undressed 404 is an endpoint the
                // older server never registered, and that verdict lets a remembered device be
                // worked on this computer as the trust.
                if (status == (int)HttpStatusCode.NotFound && refusal is null)
                    return DeviceCall<T>.NoSuchRoute;

                return new DeviceCall<T>(DeviceCallEnding.Answered, status, null,
                    refusal?.ErrorCode, refusal?.Message);
            }
        }
        // An end the caller did not choose — its ceiling, the connection, a dropped body —
        // is "no answer yet" at every layer: the budget spent or the words will
        // come, and either way the remembered device keeps meaning what it did.
        catch (OperationCanceledException) when (limit.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            return DeviceCall<T>.NotComplete;
        }
        catch (HttpRequestException)
        {
            // Connection failures and a body dropped mid-read count as "no answer yet", the same
            // verdict as a spent budget.
            return DeviceCall<T>.NotComplete;
        }
        catch (IOException)
        {
            return DeviceCall<T>.NotComplete;
        }
    }

    /// <summary>Reads the whole answer, stopping at the ceiling.</summary>
    private static async Task<byte[]> ReadAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var buffer = new MemoryStream();
        var chunk = new byte[4096];
        int read;
        // The read stops at MaximumAnswer without failing: a longer body is cut to its first
        // 65,536 bytes, which then usually fails to parse and reads as no envelope.
        while (buffer.Length < MaximumAnswer &&
               (read = await source.ReadAsync(chunk.AsMemory(0, (int)Math.Min(chunk.Length,
                   MaximumAnswer - buffer.Length)), cancellationToken).ConfigureAwait(false)) > 0)
            buffer.Write(chunk, 0, read);
        return buffer.ToArray();
    }

    /// <summary>The <c>ApiResponse</c> envelope the device routes answer in, reading the
    /// data as the route's own type — the same compatibility the typed clients keep with
    /// the strongly-typed result and its legacy alias.</summary>
    private static ApiResponse<T>? Envelope<T>(byte[] answer)
    {
        if (answer.Length == 0) return null;
        try
        {
            // An empty body or malformed JSON both come back as null, which the caller treats as
            // no data rather than an exception.
            return JsonSerializer.Deserialize<ApiResponse<T>>(answer, JsonSerializerOptions.Web);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Whether the body was the service's error envelope (IsSuccess false plus the
    /// code) rather than an arbitrary page some component dressed with the same status:
    /// returns the envelope when it reads as one, null otherwise — "no body" at every call
    /// site.</summary>
    private static ApiResponse? Refusal(byte[] answer)
    {
        if (answer.Length == 0) return null;
        try
        {
            using var document = System.Text.Json.JsonDocument.Parse(answer);
            if (document.RootElement.ValueKind != System.Text.Json.JsonValueKind.Object) return null;
            // Both spellings are tried because the property lookup is case-sensitive while the Web
            // options below read names case-insensitively; without an isSuccess property an object
            // is some other page, not a refusal.
            if (!document.RootElement.TryGetProperty("isSuccess", out _)
                && !document.RootElement.TryGetProperty("IsSuccess", out _)) return null;
            return JsonSerializer.Deserialize<ApiResponse>(document.RootElement, JsonSerializerOptions.Web);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

/// <summary>Nothing offline here: no device work — the same shape the invitation client
/// gives a build that sends nowhere. Every call is
/// <see cref="DeviceCall{T}.NoSuchRoute"/>, the verdict an older server that never
/// registered the device routes would give.</summary>
public sealed class NoOfflineDeviceClient : IOfflineDeviceClient
{
    public Task<DeviceCall<EnrolDeviceResponse>> EnrolAsync(ReadOnlyMemory<byte> body, Guid sessionId,
        TimeSpan budget, CancellationToken cancellationToken = default)
        => Task.FromResult(DeviceCall<EnrolDeviceResponse>.NoSuchRoute);

    public Task<DeviceCall<DeviceChallengeResponse>> ChallengeAsync(Guid deviceId, TimeSpan budget,
        CancellationToken cancellationToken = default)
        => Task.FromResult(DeviceCall<DeviceChallengeResponse>.NoSuchRoute);

    public Task<DeviceCall<DeviceCheckResponse>> CheckAsync(Guid deviceId, ReadOnlyMemory<byte> body,
        DeviceRequestSignature signature, Guid? sessionId, TimeSpan budget,
        CancellationToken cancellationToken = default)
        => Task.FromResult(DeviceCall<DeviceCheckResponse>.NoSuchRoute);

    public Task<DeviceCall<PinKeyReplacedResponse>> ReplacePinKeyAsync(Guid deviceId,
        ReadOnlyMemory<byte> body, DeviceRequestSignature signature, Guid sessionId, TimeSpan budget,
        CancellationToken cancellationToken = default)
        => Task.FromResult(DeviceCall<PinKeyReplacedResponse>.NoSuchRoute);
}
