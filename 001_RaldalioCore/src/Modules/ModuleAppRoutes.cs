using System.Collections.Frozen;

namespace Raldalio.Core.Modules;

/// <summary>
/// The routes no module has claimed, each with the
/// reason it stays open to an application whatever its switch says.
/// </summary>
public static class ModuleAppRoutes
{
    /// <summary>How a route's segment stands in for whatever the URL carries.</summary>
    public const string Id = "{id}";

    /// <summary>Every route still open, with why.</summary>
    public static readonly IReadOnlyList<AppRouteStillOpen> StillOpen =
    [
        new("POST", "api/auth/login",
            "The sign-in itself: the app is refused at select-tenant, which comes next."),
        new("POST", "api/auth/change-password",
            "A password that must be changed is changed at sign-in, before any organisation opens."),
        new("POST", "api/auth/select-tenant", "Select-tenant refuses the app itself (403 MODULE_OFF_APP), in the answer the app's sign-in reads."),
        new("POST", "api/auth/phone/select-tenant", "The phone's select-tenant, which refuses the phone the same way."),

        new("POST", "api/auth/logout", "Signing out ends the session."),
        new("GET", "api/auth/validate", "The session check reads only the session."),

        new("GET", "api/auth/phone/{id}/challenge",
            "The one-use nonce the phone signs its two removals below with."),

        new("POST", "api/auth/phone/{id}/remove", "Remove this phone: it only takes the phone away."),
        new("POST", "api/auth/phone/{id}/biometric/remove",
            "Turns fingerprint or face sign-in off for the phone: it only takes away."),


        new("POST", "api/pharmacy-app/sign-out",
            "Ends the pharmacist's sitting, so the next person at the counter is not signed in as them."),
        new("POST", "api/agency-signins/end",
            "Ends the agency person's sitting at the terminal's sign-out, so the record shows when they left."),
    ];

    /// <summary>Whether a request to this method and path is unclaimed (25m).</summary>
    public static bool IsStillOpen(string? method, string? path)
    {
        // A missing method or path matches nothing, so an empty request is never treated as open.
        if (string.IsNullOrEmpty(method) || string.IsNullOrEmpty(path))
        {
            return false;
        }

        // Leading and trailing slashes are dropped so "/api/auth/logout/" splits into the same
        // three segments as the template.
        string[] segments = path.Trim('/').Split('/');
        foreach (AppRouteStillOpen open in StillOpen)
        {
            // Methods compare without case, so "post" finds a "POST" entry.
            if (open.Method.Equals(method, StringComparison.OrdinalIgnoreCase)
                && Matches(open.Template, segments))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Whether a template names a path: equal shape, an id wherever it says {id}.</summary>
    private static bool Matches(string template, string[] segments)
    {
        // Templates are held without a leading slash, so they split straight into segments.
        string[] parts = template.Split('/');
        // A different segment count never matches: "api/auth/phone/{id}/remove" is five segments
        // and a four-segment path fails here.
        if (parts.Length != segments.Length)
        {
            return false;
        }

        for (int i = 0; i < parts.Length; i++)
        {
            // An {id} segment matches only text Guid.TryParse accepts, so
            // "api/auth/phone/abc/remove" is not open; any other segment must be equal, case
            // aside.
            bool match = parts[i] == Id
                ? Guid.TryParse(segments[i], out _)
                : parts[i].Equals(segments[i], StringComparison.OrdinalIgnoreCase);
            if (!match)
            {
                return false;
            }
        }

        return true;
    }
}
