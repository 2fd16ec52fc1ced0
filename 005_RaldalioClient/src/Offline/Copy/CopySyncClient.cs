using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Core;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline.Copy;

/// <summary>How to store a device copy.</summary>
public sealed record CopyStoreOptions(string ClientVersion)
{
    /// <summary>Unversioned: the client version is <c>0.0.0</c>.</summary>
    public static CopyStoreOptions Unversioned { get; } = new("0.0.0");

    /// <summary>The writer version: present and well formed, elsewhere <c>0.0.0</c>.</summary>
    public string WriterVersion => IsWriter(ClientVersion) ? ClientVersion : "0.0.0";

    /// <summary>
    /// A version counts only if it is 1 to 64 characters of ASCII letters, digits, '_', '-', '.' or
    /// '+'; for example "1.2.0-beta+7" passes, "1.2 beta" does not.
    /// </summary>
    private static bool IsWriter(string? writer) =>
        !string.IsNullOrEmpty(writer) && writer.Length <= 64 &&
        writer.All(c => c is (>= 'A' and <= 'Z') or (>= 'a' and <= 'z') or (>= '0' and <= '9') or '_' or '-' or '.' or '+');
}

/// <summary>How one verb ended.</summary>
/// <remarks><see cref="CopyCallEnding.Off"/> is the body-less 404: the server has no copy route.</remarks>
public sealed record CopyCall<T>(
    CopyCallEnding Ending,
    T? Value,
    int? Status = null,
    string? Code = null,
    TimeSpan? RetryAfter = null)
{
    /// <summary>True when the server answered a typed copy body at 200.</summary>
    public bool Answered => Ending == CopyCallEnding.Answered;
}

/// <summary>A single-use, signed copy object, with the server's own request bytes.</summary>
/// <remarks>The nonce and signature cover <paramref name="Body"/>; the client must POST these bytes
/// or the server is proving the wrong bytes.</remarks>
public sealed record SignedCopyBody(byte[] Body, DeviceRequest Request, byte[] Signature);

/// <summary>
/// Where a device sends its copy half. Carried per request so it can never be swapped under an
/// in-flight call.
/// </summary>
public sealed record CopySyncRoutes(
    Func<Guid, string> Challenge,
    Func<Guid, string> Sync,
    Func<Guid, string> Ack)
{
    /// <summary>The computer seam: the device sealing routes.</summary>
    public static CopySyncRoutes Computer { get; } = new(
        DeviceRoutes.Challenge,
        DeviceRoutes.Sync,
        DeviceRoutes.SyncAck);

    /// <summary>The phone seam: the verbs under the phone sign-in routes.</summary>
    public static CopySyncRoutes Phone { get; } = new(
        PhoneSignInRoutes.Challenge,
        PhoneSignInRoutes.CopySync,
        PhoneSignInRoutes.CopyAck);
}

/// <summary>
/// Posts the sealing envelope and reads the answer. The <see cref="JsonSerializerOptions"/> live
/// in one place and nowhere else, because disagreeing with the server about signed bytes is not a
/// cosmetic bug.
/// </summary>
public sealed class CopySyncClient : ICopySyncClient
{
    /// <summary>The media type the body accepted.</summary>
    public const string JsonMediaType = "application/json";

    /// <summary>The time one page may take.</summary>
    public static readonly TimeSpan PageLimit = TimeSpan.FromSeconds(60);

    private ReturnGate? _gate;
    private readonly HttpClient _http;
    private readonly ISessionStorage _session;
    private readonly TimeProvider _clock;

    /// <summary>Uses the computer routes unless given the phone's.</summary>
    public CopySyncClient(HttpClient http, ISessionStorage session, TimeProvider? clock = null, CopySyncRoutes? routes = null, ReturnGate? gate = null)
    {
        _gate = gate;
        // With no routes given, the computer routes are used; the choice is fixed for the client's
        // lifetime.
        Routes = routes ?? CopySyncRoutes.Computer;
        _http = http ?? throw new ArgumentNullException(nameof(http));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _clock = clock ?? TimeProvider.System;
    }

    /// <inheritdoc />
    public CopySyncRoutes Routes { get; }

    /// <inheritdoc />
    public Task<CopyCall<DeviceChallengeResponse>> ChallengeAsync(Guid deviceId, CancellationToken cancellationToken = default) =>
        SendAsync<DeviceChallengeResponse>(() => new HttpRequestMessage(HttpMethod.Get, Routes.Challenge(deviceId)), cancellationToken);

    /// <inheritdoc />
    public Task<CopyCall<CopySyncResponse>> SyncAsync(Guid deviceId, SignedCopyBody body, CancellationToken cancellationToken = default) =>
        SendAsync<CopySyncResponse>(() => Signed(Routes.Sync(deviceId), body), cancellationToken);

    /// <inheritdoc />
    public Task<CopyCall<CopyAckResponse>> AckAsync(Guid deviceId, SignedCopyBody body, CancellationToken cancellationToken = default) =>
        SendAsync<CopyAckResponse>(() => Signed(Routes.Ack(deviceId), body), cancellationToken);

    /// <inheritdoc />
    public Task<CopyCall<JsonElement>> CapabilitiesAsync(CancellationToken cancellationToken = default) =>
        SendAsync<JsonElement>(() => new HttpRequestMessage(HttpMethod.Get, "api/offline/capabilities"), cancellationToken);

    private static HttpRequestMessage Signed(string path, SignedCopyBody body)
    {
        ArgumentNullException.ThrowIfNull(body);

        // The server's bytes are posted exactly as given; reserializing would change what the
        // nonce and signature cover.
        var request = new HttpRequestMessage(HttpMethod.Post, path)
        {
            Content = new ByteArrayContent(body.Body),
        };
        request.Content.Headers.ContentType = new MediaTypeHeaderValue(JsonMediaType);
        // Headers go in unvalidated so the nonce, signed-at text and Base64 signature reach the
        // server byte for byte as formatted.
        request.Headers.TryAddWithoutValidation("X-Raldalio-Device-Nonce", body.Request.Nonce);
        request.Headers.TryAddWithoutValidation("X-Raldalio-Device-Signed-At", DeviceRequest.FormatTime(body.Request.TimeUtc));
        request.Headers.TryAddWithoutValidation("X-Raldalio-Device-Signature", Convert.ToBase64String(body.Signature));
        return request;
    }

    private async Task<CopyCall<T>> SendAsync<T>(Func<HttpRequestMessage> create, CancellationToken cancellationToken)
    {
        // A copy page waits its turn behind other wire traffic; no gate, no change.
        if (_gate is not null && !await _gate.WaitForTurnAsync(ReturnTurn.Background, cancellationToken).ConfigureAwait(false))
        {
            // A refused turn is reported as TransportFailed; no request is built or sent.
            return new CopyCall<T>(CopyCallEnding.TransportFailed, default);
        }

        // The limit runs on the injected clock, so a fake TimeProvider can trip the 60-second page
        // limit in tests without waiting.
        using var limit = new CancellationTokenSource(PageLimit, _clock);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, limit.Token);

        // The request is created inside the send so each call owns and disposes a fresh message,
        // including the signed content.
        using var request = create();

        // A signed copy request is sent once and never retried by the pipeline.
        request.Options.Set(HttpConfig.ProbeOption, true);
        request.Options.Set(HttpConfig.NoRetryOption, true);

        // The session id is read per call, so a session set after construction is still sent.
        if (_session.SessionId is { } session)
        {
            request.Headers.TryAddWithoutValidation("X-Session-Id", session.ToString());
        }

        try
        {
            using var response = await _http.SendAsync(request, HttpCompletionOption.ResponseContentRead, linked.Token).ConfigureAwait(false);
            // The body is read as raw bytes before any parsing, so Read can tell a body-less 404
            // (length 0) apart from one that carries an envelope.
            var body = await response.Content.ReadAsByteArrayAsync(linked.Token).ConfigureAwait(false);
            return Read<T>(response, body);
        }
        catch (OperationCanceledException) when (limit.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            return new CopyCall<T>(CopyCallEnding.TimedOut, default);
        }
        catch (HttpRequestException)
        {
            return new CopyCall<T>(CopyCallEnding.TransportFailed, default);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            return new CopyCall<T>(CopyCallEnding.TransportFailed, default);
        }
    }

    /// <summary>Turns an answered response into a call answer. Internal so tests can drive it without a socket.</summary>
    internal static CopyCall<T> Read<T>(HttpResponseMessage response, byte[] body)
    {
        var status = (int)response.StatusCode;
        // Only the delta form of Retry-After is kept; a date form yields null.
        var retryAfter = response.Headers.RetryAfter?.Delta;

        if (response.StatusCode == HttpStatusCode.OK)
        {
            try
            {
                var envelope = OfflineCopyJson.Deserialize<ApiResponse<T>>(body);
                // A 200 counts as Answered only when the envelope says IsSuccess and Data is
                // non-null; a success flag with null data is a ServerFault.
                return envelope is { IsSuccess: true, Data: { } data }
                    ? new CopyCall<T>(CopyCallEnding.Answered, data, status)
                    : new CopyCall<T>(CopyCallEnding.ServerFault, default, status);
            }
            catch (JsonException)
            {
                return new CopyCall<T>(CopyCallEnding.ServerFault, default, status);
            }
        }

        // A body-less 404 is "this server has no copy route", not "there is no copy". The
        // classification lives only here, because nowhere else sees a response.
        if (response.StatusCode == HttpStatusCode.NotFound && body.Length == 0)
        {
            return new CopyCall<T>(CopyCallEnding.Off, default, status);
        }

        var code = Code(body);

        // A 404 with a body but no error code is a server fault, not an endpoint absence.
        if (response.StatusCode == HttpStatusCode.NotFound && code is null)
        {
            return new CopyCall<T>(CopyCallEnding.ServerFault, default, status, null, retryAfter);
        }

        // Any other status below 500, including 3xx and non-OK 2xx, is Refused; 500 and above is
        // ServerFault. Both keep the error code and Retry-After delta.
        return status >= 500
            ? new CopyCall<T>(CopyCallEnding.ServerFault, default, status, code, retryAfter)
            : new CopyCall<T>(CopyCallEnding.Refused, default, status, code, retryAfter);
    }

    private static string? Code(byte[] body)
    {
        if (body.Length == 0)
        {
            return null;
        }

        try
        {
            var envelope = OfflineCopyJson.Deserialize<ApiResponse>(body);
            // A blank or whitespace ErrorCode is treated as no code, so it cannot turn a 404 into
            // Refused.
            return string.IsNullOrWhiteSpace(envelope?.ErrorCode) ? null : envelope!.ErrorCode;
        }
        catch (JsonException)
        {
            // An unparseable error body yields no code rather than throwing, so classification
            // still rests on the status alone.
            return null;
        }
    }
}
