using System.Net.Http;

namespace Raldalio.Client;

/// <summary>
/// The rules the handlers apply to a request: whether it reads or changes, whether it
/// may be repeated, whether it is a probe, a continuation or the way back, and whether
/// it may be sent while the host is not connected. Reads and repeat safety come from
/// the request's <see cref="HttpRequestMessage.Method"/> and from options set in its
/// <see cref="HttpRequestMessage.Options"/>; the way back and the maintenance status
/// check come from its route.
/// </summary>
public static class SendRules
{
    /// <summary>
    /// Whether the request changes nothing. An option stated by the sender overrides
    /// the method; otherwise <c>GET</c>, <c>HEAD</c> and <c>OPTIONS</c> are reads.
    /// </summary>
    public static bool IsRead(HttpRequestMessage request) =>
        request.Options.TryGetValue(HttpConfig.ChangesNothingOption, out var stated)
            ? stated
            : request.Method == HttpMethod.Get || request.Method == HttpMethod.Head || request.Method == HttpMethod.Options;

    /// <summary>
    /// Whether the request may go out twice: a read, or a change the sender stated
    /// safe to repeat.
    /// </summary>
    public static bool SafeToRepeat(HttpRequestMessage request) =>
        IsRead(request) || request.Options.TryGetValue(HttpConfig.SafeToRepeatOption, out var safe) && safe;

    /// <summary>
    /// Whether an exception says the connection could not be opened at all,
    /// so the request never left the machine. Anything else (the server aborting,
    /// a peer dying mid-stream) may already have run.
    /// </summary>
    public static bool NeverSent(HttpRequestException ex) =>
        ex.HttpRequestError is HttpRequestError.NameResolutionError or HttpRequestError.ConnectionError
            or HttpRequestError.SecureConnectionError or HttpRequestError.ProxyTunnelError;

    /// <summary>
    /// Whether the request is watched in flight: it carries the standard thirty-second
    /// time limit of <see cref="RequestTimeoutHandler"/> and is not a probe.
    /// </summary>
    public static bool IsWatched(HttpRequestMessage request) =>
        RequestTimeoutHandler.For(request) == TimeSpan.FromSeconds(30) && !IsProbe(request);

    /// <summary>
    /// Whether the request exists to find out the host's state, as marked by the
    /// probe option.
    /// </summary>
    public static bool IsProbe(HttpRequestMessage request) =>
        request.Options.TryGetValue(HttpConfig.ProbeOption, out var probe) && probe;

    /// <summary>
    /// Whether the request continues something already explained: sent inside a
    /// <see cref="Continuation"/> window, or marked by the continuation option.
    /// </summary>
    public static bool IsContinuation(HttpRequestMessage request) =>
        Continuation.IsActive
        || request.Options.TryGetValue(HttpConfig.ContinuationOption, out var continuation) && continuation;

    /// <summary>
    /// Whether the request is the way back: sign-in and its steps, the version and
    /// health checks, and the offline device challenge and check.
    /// </summary>
    public static bool IsWayBack(HttpRequestMessage request) => IsWayBack(request.RequestUri);

    /// <inheritdoc cref="IsWayBack(HttpRequestMessage)" />
    public static bool IsWayBack(Uri? uri)
    {
        // A relative-path request without a URI is never the way back, so in a sitting it may be
        // answered from the copy.
        if (uri is null)
            return false;

        // Segments are compared case-insensitively throughout, so API/Auth/Login matches
        // api/auth/login.
        var api = RouteTemplate.ApiSegments(uri);
        if (api.Length < 2 || !api[0].Equals("api", StringComparison.OrdinalIgnoreCase))
            return false;

        // Each branch fixes the segment count exactly, so a deeper path under a way-back route,
        // such as api/health/db, is not the way back.
        return api[1].ToLowerInvariant() switch
        {
            // Sign in and its steps, and the phone's sign-in routes.
            "auth" => api.Length == 3 && api[2].ToLowerInvariant()
                          is "login" or "select-tenant" or "validate" or "logout" or "change-password"
                          || IsPhoneWayBack(api),
            "version" => true,
            "health" or "connectivity" => api.Length == 2,
            // The device's challenge and check of trust.
            "offline" when api.Length == 5 && api[2].Equals("devices", StringComparison.OrdinalIgnoreCase)
                           && Guid.TryParse(api[3], out _)
                           => api[4].ToLowerInvariant() is "challenge" or "check",
            _ => false,
        };
    }

    /// <summary>
    /// The phone's sign-in routes: tenant selection, and a device's challenge and sign-in.
    /// </summary>
    private static bool IsPhoneWayBack(string[] segments)
    {
        if (segments.Length < 4 || !segments[2].Equals("phone", StringComparison.OrdinalIgnoreCase))
            return false;

        // Four segments means api/auth/phone/select-tenant; five carries a device Guid and an
        // action.
        if (segments.Length == 4)
            return segments[3].Equals("select-tenant", StringComparison.OrdinalIgnoreCase);

        return segments.Length == 5 && Guid.TryParse(segments[3], out _)
            && segments[4].ToLowerInvariant() is "challenge" or "sign-in";
    }

    /// <summary>
    /// Whether the request asks for the maintenance window status
    /// (<c>GET api/maintenance/status</c>).
    /// </summary>
    public static bool IsMaintenanceStatus(HttpRequestMessage request)
    {
        // Only GET counts, so a POST to the same route is treated like any other request.
        if (request.Method != HttpMethod.Get || request.RequestUri is not { } uri)
            return false;

        var api = RouteTemplate.ApiSegments(uri);
        return api.Length == 3
            && api[0].Equals("api", StringComparison.OrdinalIgnoreCase)
            && api[1].Equals("maintenance", StringComparison.OrdinalIgnoreCase)
            && api[2].Equals("status", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Whether the request may be sent while the host is marked unreachable: the way
    /// back, a probe, or a continuation.
    /// </summary>
    public static bool MaySendWhileNotConnected(HttpRequestMessage request) =>
        IsWayBack(request) || IsProbe(request) || IsContinuation(request);
}

/// <summary>
/// Receives what the HTTP pipeline has to say about connectivity: requests starting
/// and ending in flight, their outcomes, and the circuit opening.
/// </summary>
public interface IConnectivityObserver
{
    /// <summary>Whether requests that need a connection should fail fast without being sent.</summary>
    bool FailsFast { get; }

    /// <summary>A watched request was handed to the server.</summary>
    void Started(RequestFlight flight);

    /// <summary>Said when <see cref="Started"/> was said, once the request has ended.</summary>
    void Ended(RequestFlight flight);

    /// <summary>What a request ended in; never a probe.</summary>
    void Observe(RequestOutcome outcome);

    /// <summary>The circuit breaker opened, by a request that ended as given.</summary>
    void CircuitOpened(RequestEnding openedBy);

    /// <summary>
    /// Whether a maintenance window has been announced, so the maintenance status check
    /// is still sent while <see cref="FailsFast"/> holds.
    /// </summary>
    bool HardWindowSaid => false;
}

/// <summary>
/// A request at the moment it was handed to the server. Its route is parsed lazily,
/// only when asked for.
/// </summary>
public sealed class RequestFlight
{
    private readonly Lazy<string> _route;

    /// <summary>
    /// The URI is captured, not parsed, so an observer that never reads Route never pays for
    /// parsing.
    /// </summary>
    public RequestFlight(Uri? requestUri) => _route = new Lazy<string>(() => RouteTemplate.For(requestUri));

    /// <summary>For callers that already hold the route and have no <see cref="HttpRequestMessage"/>.</summary>
    public RequestFlight(string route) => _route = new Lazy<string>(route);

    /// <summary>The request's route template.</summary>
    public string Route => _route.Value;
}

/// <summary>
/// A request that has ended, and what it ended in. The request itself is taken apart here so an
/// observer never touches the message, which the caller goes on to own; the route and the
/// way-back test are computed lazily.
/// </summary>
public sealed class RequestOutcome
{
    /// <summary>The header a request's session id is carried in.</summary>
    public const string SessionHeader = "X-Session-Id";

    private readonly Lazy<string> _route;
    private readonly Lazy<bool> _wayBack;

    /// <summary>For callers that already hold a route and have no <see cref="HttpRequestMessage"/>.</summary>
    public RequestOutcome(RequestEnding ending, string route, bool isRead = true, bool watched = true,
        bool carriedSession = true, int? statusCode = null, ConnectivityException? failure = null,
        bool neverSent = false, bool wayBack = false)
        : this(ending, new Lazy<string>(route), isRead, watched, carriedSession, statusCode, failure, neverSent, new Lazy<bool>(() => wayBack))
    {
    }

    public static RequestOutcome From(HttpRequestMessage request, RequestEnding ending,
        int? statusCode = null, ConnectivityException? failure = null, bool neverSent = false)
    {
        var uri = request.RequestUri;
        // The URI is copied out so the lazy route never touches the message, which the caller may
        // dispose.
        return new RequestOutcome(ending, new Lazy<string>(() => RouteTemplate.For(uri)),
            isRead: SendRules.IsRead(request), watched: SendRules.IsWatched(request),
            carriedSession: request.Headers.Contains(SessionHeader), statusCode, failure, neverSent,
            wayBack: new Lazy<bool>(() => SendRules.IsWayBack(uri)));
    }

    private RequestOutcome(RequestEnding ending, Lazy<string> route, bool isRead, bool watched,
        bool carriedSession, int? statusCode, ConnectivityException? failure, bool neverSent,
        Lazy<bool> wayBack)
    {
        Ending = ending;
        _route = route;
        IsRead = isRead;
        Watched = watched;
        CarriedSession = carriedSession;
        StatusCode = statusCode;
        Failure = failure;
        NeverSent = neverSent;
        _wayBack = wayBack;
    }

    /// <summary>How the request ended.</summary>
    public RequestEnding Ending { get; }

    /// <summary>The request's route template.</summary>
    public string Route => _route.Value;

    /// <summary>Whether the request reads, by the same criterion <see cref="SendRules.IsRead"/> uses.</summary>
    public bool IsRead { get; }

    /// <summary>Whether the request was watched in flight, per <see cref="SendRules.IsWatched"/>.</summary>
    public bool Watched { get; }

    /// <summary>Whether the request carried the <see cref="SessionHeader"/>.</summary>
    public bool CarriedSession { get; }

    /// <summary>The status code the server answered with, where there was one; <see langword="null"/> otherwise.</summary>
    public int? StatusCode { get; }

    /// <summary>The exception the request ended in, where it failed; <see langword="null"/> otherwise.</summary>
    public ConnectivityException? Failure { get; }

    /// <summary>For <see cref="RequestEnding.TransportFailed"/>: whether the failure was that the connection could not be opened at all, a request that never left the machine.</summary>
    public bool NeverSent { get; }

    /// <inheritdoc cref="SendRules.IsWayBack(HttpRequestMessage)" />
    public bool WayBack => _wayBack.Value;

    /// <summary>When the maintenance window ends, when
    /// <see cref="Ending"/> is <see cref="RequestEnding.Maintenance"/> and the server said
    /// one; <see langword="null"/> otherwise.</summary>
    public DateTime? MaintenanceEndsUtc { get; init; }

    /// <summary>
    /// The outcome of a request refused for maintenance, with the refusal's status code
    /// and the time the window ends.
    /// </summary>
    public static RequestOutcome Maintenance(HttpRequestMessage request, DateTime? endsUtc, ConnectivityException failure,
        int statusCode = 503)
    {
        var uri = request.RequestUri;
        return new RequestOutcome(RequestEnding.Maintenance, new Lazy<string>(() => RouteTemplate.For(uri)),
            isRead: SendRules.IsRead(request), watched: SendRules.IsWatched(request),
            carriedSession: request.Headers.Contains(SessionHeader), statusCode, failure, neverSent: false,
            wayBack: new Lazy<bool>(() => SendRules.IsWayBack(uri)))
        {
            // The only place MaintenanceEndsUtc is set inside this class; From leaves it null.
            MaintenanceEndsUtc = endsUtc,
        };
    }
}
