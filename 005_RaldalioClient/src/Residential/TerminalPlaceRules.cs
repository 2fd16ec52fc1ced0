namespace Raldalio.Client.Residential;

/// <summary>What the Terminal will open on someone's say-so — a clicked link, a pasted Web Address.
/// The Terminal is the one place the check lands that opens the profile's home, which accepts
/// any free text and stores it; so a person's launcher must answer that text the way the site it
/// stands in for would. Pure: the session, the place and the place's surface are
/// the caller's.</summary>
public static class TerminalPlaceRules
{
    private const string SupervisionPrefix = "/appointments/supervision/";

    /// <summary>What the profile hands over per party: its identity, its tab, its operation —
    /// the same keys <c>SiteTerminalSurface.ProfileTabs</c> reads off the Web Address.</summary>
    public static readonly IReadOnlySet<string> ProfileTabs =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "dashboard", "information", "roster", "taxis", "health", "medications",
            "onboarding", "plan", "hr", "training", "forms", "notes", "documents", "history",
        };

    /// <summary>One Shift's address with nothing in it yet — the party's name continues from
    /// the slash, so the prefix has to end on one. Opaque past that slash;
    /// the Admin Portal's own parse is the authority for the rest.</summary>
    private static readonly string OneShiftPrefix =
        Client.Appointments.AttendanceFlow.AttendRoute("", "").Split('&')[0];

    /// <summary>Whether <paramref name="route"/> is a place the Terminal will take you to —
    /// the landings and lists parties answer to, plus the person they announce only with a page
    /// attached (the bare id is the banked Terminal's own profile address back). The rooms a
    /// profile hands over are gated the same way one hop down: a room the Admin Portal
    /// will not open from here would land on a blank page, so it is refused here too — where it is
    /// known — and answered where it is not. This is the one place Residential's paths are known, so the one
    /// place a bounce can be refused; the Admin Portal's own parse remains the source of truth behind
    /// it and is not weakened.</summary>
    public static bool Opens(string? route)
    {
        // The path is judged without its query string and outer slashes; the query is kept apart
        // only for the "tab" lookup.
        if (string.IsNullOrWhiteSpace(route)) return false;
        var mark = route.IndexOf('?');
        var path = (mark < 0 ? route : route[..mark]).Trim('/');
        var query = mark < 0 ? string.Empty : route[(mark + 1)..];
        var seg = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // One Shift's address carries the reason on its question string and the party's ids on
        // the way in — so it is a place once it names one, whatever the ids are.
        if (seg.Length == 0) return false;
        // Slashes are added on both sides so the prefix test matches the bare path too; a
        // supervision address opens only with exactly one segment after the prefix.
        if (("/" + path + "/").StartsWith(SupervisionPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return seg.Length == 3;
        }

        // Compared against the raw route, not the trimmed path, because the prefix is built from
        // the attendance route itself; it opens only when something follows the prefix.
        if (route.StartsWith(OneShiftPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return route.Length > OneShiftPrefix.Length;
        }

        switch (seg[0].ToLowerInvariant())
        {
            case "to-do-list":
            case "forms":
                return seg.Length == 1;
            case "policies":
                // A single policy opens only by a numeric id.
                return seg.Length == 1 || (seg.Length == 2 && int.TryParse(seg[1], out _));
            case "residential":
            case "houses":
                return true;
            case "people":
                // A people address needs a numeric id; the bare id with nothing after it is
                // refused.
                if (seg.Length < 2 || !int.TryParse(seg[1], out _)) return false; // a bare id is the banked back-hop
                if (seg.Length > 2)                                               // someone's room
                    return seg[2].Equals("assessment", StringComparison.OrdinalIgnoreCase);
                // No tab is the bare id and is refused; a named tab must be one of ProfileTabs,
                // compared without regard to case.
                var tab = Value(query, "tab"); // their page — unbound if not one the profile carries
                return tab is not null && ProfileTabs.Contains(tab);
            default:
                // Any first segment not listed here is refused.
                return false;
        }
    }

    /// <summary>The first value of a named key in a raw query string — the Admin Portal's own
    /// reading of a Web Address (Uri.UnescapeDataString), and nothing more: this opens only what
    /// the Terminal carries anyway.</summary>
    private static string? Value(string query, string name) =>
        query.Split('&', StringSplitOptions.RemoveEmptyEntries)
            .Select(pair => pair.Split('=', 2))
            .Where(kv => kv.Length == 2 && kv[0].Equals(name, StringComparison.OrdinalIgnoreCase))
            .Select(kv => Uri.UnescapeDataString(kv[1]))
            .FirstOrDefault();
}
