using System.Text.Json;

namespace Raldalio.Core;

// The one place what a push NOTICE is to say of itself is written, and what a push PAYLOAD may
// be. The service worker shows what it was SENT.
public sealed record WebPushNotice(string Title, string Body, string Tag, string Route);

/// <summary>
/// Titles and texts never carry content of their own; what arrived is only named by kind.
/// </summary>
public static class WebPushRules
{
    // A notice about something that arrived.
    public const string NotificationTitle = "You have a new notification";
    /// <summary>
    /// Shared by both notification titles, the message one included.
    /// </summary>
    public const string NotificationText = "Open Raldalio to read it";

    public const string ToDoListTitle = "New work in your To do list";
    public const string ToDoListText = "Open Raldalio to see what is waiting";

    public const string HereTitle = "Someone is here for supervision";
    public const string HereText = "Open Raldalio to start the supervision";

    public const string UrgentTitle = "Urgent: check your To do list";
    public const string UrgentText = "Someone has not checked in, or a Must do routine was missed. Open Raldalio to follow it up.";

    // A message's text is arbitrary, so the push never shows it: a lock screen is read by
    // whoever is holding it.
    public static string MessageTitle => "A new message in Eltera";

    public const string BroadcastTitle = "New broadcast";
    public const string BroadcastText = "Open Raldalio to read it";

    public const string NotificationsTag = "notifications";

    public const string ToDoListTag = "to-do-list";

    public const string BroadcastsTag = "broadcasts";

    public const string NotificationsRoute = "/notifications";
    public const string ToDoListRoute = "/to-do-list";

    // A page the worker opens, rather than the route directly: one open window to raise beats the
    // same page repeating in a strip of tabs for every push still unanswered.
    public const string OpenPath = "/alerts/open";

    /// <summary>
    /// Length caps for stored subscription fields; IsEndpoint, IsKey and BrowserOf apply them.
    /// </summary>
    public const int MaxEndpoint = 1024;
    public const int MaxP256dh = 128;
    public const int MaxAuth = 64;
    public const int MaxBrowser = 64;

    /// <summary>
    /// Null for a missing or unknown "w"; the caller sends nothing for it.
    /// </summary>
    public static WebPushNotice? NoticeFor(IReadOnlyDictionary<string, string> data)
    {
        // "w" is what kind of wake this is. Production reads it the same way inside the
        // service worker; keep the two in step.
        if (!data.TryGetValue("w", out var kind))
            return null;

        // A missing "r" or "a" leaves null, and a blank route falls back to the kind's default
        // route.
        data.TryGetValue("r", out var route);
        data.TryGetValue("a", out var art);
        // The route is used as given here; IsLocalRoute is a separate check, so a caller wanting
        // it must apply it.
        route = string.IsNullOrWhiteSpace(route) ? null : route;

        // A broadcast ignores any route sent and always opens the notifications page.
        return kind switch
        {
            "n" => art == "nm"
                ? new(MessageTitle, NotificationText, NotificationsTag, route ?? NotificationsRoute)
                : new(NotificationTitle, NotificationText, NotificationsTag, route ?? NotificationsRoute),

            "i" => art == "sh"
                ? new(HereTitle, HereText, ToDoListTag, route ?? ToDoListRoute)
                : art == "ur"
                    ? new(UrgentTitle, UrgentText, ToDoListTag, route ?? ToDoListRoute)
                    : new(ToDoListTitle, ToDoListText, ToDoListTag, route ?? ToDoListRoute),

            "b" => new(BroadcastTitle, BroadcastText, BroadcastsTag, NotificationsRoute),

            _ => null,
        };
    }

    // The address the OS opens: the route is carried escaped in a query parameter, so a route of
    // its own cannot survive as something for the window to act on.
    public static string OpenUrl(string route) => OpenPath + "?r=" + Uri.EscapeDataString(route);

    // What the phone reads.
    public static string Payload(WebPushNotice notice) => JsonSerializer.Serialize(new Dictionary<string, string>
    {
        ["title"] = notice.Title,
        ["body"] = notice.Body,
        ["tag"] = notice.Tag,
        ["url"] = OpenUrl(notice.Route),
    });

    // A collapse key is an arbitrary client string once it has left the browser; the topic the
    // push service files a message under must be drawn from the RFC's own alphabet, so anything
    // else gets no topic rather than a refused push.
    public static string? TopicOf(string? collapse) =>
        collapse is { Length: > 0 and <= 32 } && collapse.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' || c is '_')
            ? collapse
            : null;

    // The worker may open one of the client's own views and nothing else. A scheme would turn a
    // row another tenant could write into somewhere the OS is happy to visit, and a
    // protocol-relative "//host" is a scheme wearing a slash's clothing.
    public static bool IsLocalRoute(string? route) =>
        route is { Length: > 0 and <= 2048 }
        && route[0] is '/'
        && !route.StartsWith("//", StringComparison.Ordinal)
        && !route.Contains('\\')
        && !route.Any(char.IsControl)
        && !route.Contains("://", StringComparison.Ordinal);

    // The push services an endpoint may point at.
    public static readonly IReadOnlyList<string> PushHosts =
    [
        "fcm.googleapis.com",
        "android.googleapis.com",
        "push.apple.com",
        "push.services.mozilla.com",
        "notify.windows.com",
    ];

    // Whether a subscription's endpoint is an https address at one of PushHosts, on the default
    // port and with no user info.
    public static bool IsEndpoint(string? endpoint)
    {
        // A length cap and rejection of whitespace or control characters come before parsing, so
        // Uri.TryCreate never trims or tidies an input that would otherwise be stored as typed.
        if (endpoint is not { Length: > 0 and <= MaxEndpoint } || endpoint.Any(c => char.IsWhiteSpace(c) || char.IsControl(c)))
            return false;
        // Only https is accepted, even at a listed host.
        if (!Uri.TryCreate(endpoint, UriKind.Absolute, out var uri) || uri.Scheme != Uri.UriSchemeHttps)
            return false;
        // A non-default port or user info would point the same host name at something else.
        if (!uri.IsDefaultPort || !string.IsNullOrEmpty(uri.UserInfo))
            return false;

        // IdnHost gives the punycode form, so a look-alike Unicode name cannot compare equal to a
        // listed host.
        var host = uri.IdnHost.ToLowerInvariant();
        // Exact host or a subdomain after a dot, so "evilfcm.googleapis.com.example" and
        // "xfcm.googleapis.com" both fail.
        return PushHosts.Any(h => host == h || host.EndsWith("." + h, StringComparison.Ordinal));
    }

    // What the browser hands over, and what the push server asks for back. These travel inside a
    // JSON body and are stored and indexed, so they are held to letters, digits, '-', '=' and '_'.
    public static bool IsKey(string? key, int max) =>
        key is { Length: > 0 } && key.Length <= max
        && key.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '=' or '_');

    // What sits in a saved device's list so a person can tell two devices of their own apart. A
    // ready-made phrase rather than the raw string, such as "Firefox on Android", a browser's own
    // version deliberately left out.
    public static string BrowserOf(string? userAgent)
    {
        // A null agent gives "A browser on a device".
        var ua = userAgent ?? "";

        // iPhone and iPad come before Mac because their agents also say "Mac OS X".
        var os = ua.Contains("iPhone", StringComparison.Ordinal) ? "iPhone"
            : ua.Contains("iPad", StringComparison.Ordinal) ? "iPad"
            : ua.Contains("Android", StringComparison.Ordinal) ? "Android"
            : ua.Contains("Windows", StringComparison.Ordinal) ? "Windows"
            : ua.Contains("Mac OS X", StringComparison.Ordinal)
                || ua.Contains("Macintosh", StringComparison.Ordinal) ? "Mac"
            : ua.Contains("Linux", StringComparison.Ordinal) ? "Linux"
            : "a device";

        // Order is load-bearing: every Android browser says "Safari" and "Chrome", every Edge
        // says "Chrome", and Chrome-on-iOS says "Safari" - a test for those before these names
        // them would be right for nobody. One missed wording is not an error either way: the
        // default produces "A browser on X", and the list is the only place that is read.
        var app = ua.Contains("SamsungBrowser", StringComparison.Ordinal) ? "Samsung Internet"
            : ua.Contains("EdgA/", StringComparison.Ordinal)
                || ua.Contains("EdgiOS/", StringComparison.Ordinal)
                || ua.Contains("Edg/", StringComparison.Ordinal) ? "Edge"
            : ua.Contains("OPR/", StringComparison.Ordinal)
                || ua.Contains("OPT/", StringComparison.Ordinal) ? "Opera"
            : ua.Contains("Firefox/", StringComparison.Ordinal)
                || ua.Contains("FxiOS/", StringComparison.Ordinal) ? "Firefox"
            : ua.Contains("CriOS/", StringComparison.Ordinal)
                || ua.Contains("Chrome/", StringComparison.Ordinal) ? "Chrome"
            : ua.Contains("Safari/", StringComparison.Ordinal) || os is "iPhone" or "iPad" ? "Safari"
            : "A browser";

        // Cut to MaxBrowser so the saved row always fits its column.
        var device = $"{app} on {os}";
        // The column's own length, and no more.
        return device.Length <= MaxBrowser ? device : device[..MaxBrowser];
    }
}
