using System.Globalization;
using System.Net.Http;

namespace Raldalio.Client.Offline.Reading;

/// <summary>A request matched against the offline route table.</summary>
/// <param name="Template">The path with its identifier spelled <c>{0}</c>, exactly as the table
/// names it.</param>
/// <param name="Read">What to read.</param>
/// <param name="Id">The identifier the url names, or <see langword="null"/> when the route takes
/// none.</param>
public readonly record struct OfflineRouteMatch(string Template, OfflineCopyRead Read, int? Id);

/// <summary>
/// The allowlist of routes the offline copy answers, and the matching of a request against it.
/// </summary>
public static class OfflineRouteTable
{
    private const string IdPlaceholder = "{0}";

    /// <summary>The route a request answers to, or nothing when no copy read answers it.
    /// <list type="bullet"><item>The method must be GET.</item>
    /// <item>The route, in <see cref="RouteTemplate"/>'s spelling, must be in the
    /// allowlist.</item><item>Only the people list may carry a query string.</item>
    /// <item>The identifier, where there is one, must be a whole positive number.</item></list>
    /// </summary>
    /// <param name="request">The request to classify.</param>
    /// <param name="match">The route and what was asked of it, when there is one.</param>
    public static bool TryMatch(HttpRequestMessage request, out OfflineRouteMatch match)
    {
        ArgumentNullException.ThrowIfNull(request);
        match = default;

        // Only GET is answered; every other method goes to the server.
        if (request.Method != HttpMethod.Get
            || request.RequestUri is not { } uri)
        {
            return false;
        }

        var template = RouteTemplate.For(uri);
        // Ordinal lookup: a path differing only in case falls through.
        if (!Routes.TryGetValue(template, out var read))
        {
            return false;
        }

        // Only the people list reads a query string; any other route that carries one falls
        // through to the server.
        if (read != OfflineCopyRead.People && QueryOf(uri).Length > 0)
        {
            return false;
        }

        int? id = null;
        const string placeholder = IdPlaceholder;
        // The template's segments are searched for the placeholder, so a route without one leaves
        // the id null.
        var idAt = Array.IndexOf(template.Split('/'), placeholder);

        if (idAt >= 0)
        {
            // The identifier sits at the same position among the url's api segments as the
            // placeholder does in the template.
            var segments = RouteTemplate.ApiSegments(uri);
            // NumberStyles.None rejects signs, spaces and separators; zero and values past int
            // range fail too, so the route falls through.
            if (idAt >= segments.Length
                || !int.TryParse(segments[idAt], NumberStyles.None, CultureInfo.InvariantCulture, out var parsed)
                || parsed <= 0)
            {
                return false;
            }

            id = parsed;
        }

        match = new(template, read, id);
        return true;
    }

    /// <summary>The url's query string after its first <c>?</c> and before any fragment, trimmed,
    /// or empty when there is none.</summary>
    public static string QueryOf(Uri uri)
    {
        ArgumentNullException.ThrowIfNull(uri);

        // A relative uri has no Query property to read, so its original text is searched instead.
        var text = uri.IsAbsoluteUri ? uri.Query : uri.OriginalString;
        var start = text.IndexOf('?');
        if (start < 0)
        {
            return string.Empty;
        }

        // The fragment is searched only from the "?" onward, so a "#" before it does not cut the
        // query.
        var end = text.IndexOf('#', start);
        return text[(start + 1)..(end < 0 ? text.Length : end)].Trim();
    }

    /// <summary>Each path the copy answers, with its identifier spelled <c>{0}</c>, and the read
    /// it answers with.</summary>
    public static IReadOnlyDictionary<string, OfflineCopyRead> Routes { get; } =
        new Dictionary<string, OfflineCopyRead>(StringComparer.Ordinal)
        {
            ["api/users/{0}"] = OfflineCopyRead.Person,
            ["api/users/{0}/record-access"] = OfflineCopyRead.RecordAccess,
            ["api/users/{0}/notes"] = OfflineCopyRead.Notes,
            ["api/users/{0}/meeting-places"] = OfflineCopyRead.MeetingPlaces,
            ["api/clients/{0}/plan"] = OfflineCopyRead.Plan,
            ["api/users"] = OfflineCopyRead.People,
            ["api/users/me/permissions"] = OfflineCopyRead.Permissions,
            ["api/regions"] = OfflineCopyRead.Regions,
            ["api/languages"] = OfflineCopyRead.Languages,
            ["api/ethnicities"] = OfflineCopyRead.Ethnicities,
            ["api/roles/names"] = OfflineCopyRead.Positions,
            ["api/disabilities"] = OfflineCopyRead.Disabilities,
            ["api/userpreferences"] = OfflineCopyRead.Look,
            ["api/tenant-settings"] = OfflineCopyRead.LockMinutes,
        };
}
