/*
 * Turns a relative URI into the screen label shown on the Operations board. Split pulls out the
 * path and the first "tab" query value. Name matches the first path segment and builds the label
 * from Section, which adds a humanised tab, or Place, which adds the leading word segments.
 * FromRelativeUri then cuts the result to MaxLength. The class keeps no state, so the same URI
 * always gives the same label.
 */
using System.Globalization;
using System.Text;

namespace EvtaRel.UI.Services;

/// Turns a route into the words the admin Operations board shows for it. The board
/// names the screen, not the address: "People list" rather than "/people", and
/// "Profile" rather than "/people/104".
///
/// Adding a page: add one arm here. An unknown route is never an error; it reads as
/// "Unknown screen" and is worth adding.
public static class ScreenNames
{
    public const string Unknown = "Unknown screen";

    /// The longest a name can be.
    public const int MaxLength = 100;

    /// Takes a relative URI; only its path and its "tab" query parameter count.
    public static string FromRelativeUri(string? relativeUri)
    {
        // Only null or blank input reads as Unknown. A bare "/" goes on to Name with no segments
        // and reads as "Start".
        if (string.IsNullOrWhiteSpace(relativeUri)) return Unknown;
        var (path, tab) = Split(relativeUri);
        // RemoveEmptyEntries makes doubled or trailing slashes harmless, so "people//104/" still
        // gives ["people", "104"].
        var name = Name(path.Split('/', StringSplitOptions.RemoveEmptyEntries), tab);
        return name.Length > MaxLength ? name[..MaxLength] : name;
    }

    private static string Name(string[] segments, string? tab)
    {
        if (segments.Length == 0) return "Start";

        // Arms are tried top-down, so each guarded arm for people, appointments and residential
        // must come before its bare fallback. Only the first segment is lower-cased, and later
        // segments are tested with Is or IsRecordId. Example: "/people/104?tab=notes" gives
        // segments ["people", "104"] and tab "notes", so the second arm returns "Profile · Notes".
        // "residential/5/other" falls to the House arm, and "platform" alone falls to Unknown.
        return segments[0].ToLowerInvariant() switch
        {
            "people" when segments.Length >= 3 && Is(segments[2], "assessment") => "Assessment",
            "people" when segments.Length >= 2 && IsRecordId(segments[1]) => Section("Profile", tab),
            "people" => tab is null or "people" ? "People list" : Section("People", tab),
            "admin" => Section("Admin", tab),
            "teams" => Section("Teams", tab),
            "funding" => Section("Funding", tab),
            "payments" => Section("Payments", tab),
            "agreements" => Section("Service agreements", tab),
            "payroll" => Section("Payroll", tab),
            "comms" => Section("Comms", tab),
            "governance" => Section("Governance", tab),
            "visitors" => Section("Visitors", tab),
            "meetings" => Section("Meetings", tab),
            "demo" => Section("Demo", tab),
            "dashboard" => "Dashboard",
            "me" => Section("Profile", segments.Length >= 2 ? segments[1] : tab),
            "myteam" => "My team",
            "to-do-list" => "To do list",
            "inbox" => "To do list",
            "mail" => "Skywire",
            "work" => "Your work",
            "reminders" => "Reminders",
            "settings" => segments.Length >= 2 ? Place("Settings", segments) : Section("Settings", tab),
            "appointments" when segments.Length >= 2 && Is(segments[1], "supervision") =>
                "Roster · Supervision",
            "appointments" when segments.Length >= 2 && Is(segments[1], "visit") =>
                Place("Roster", ["appointments", "shift", .. segments[2..]]),
            "appointments" => segments.Length >= 2 ? Place("Roster", segments) : Section("Roster", tab),
            "forms" => Section("Forms", tab),
            "policies" => segments.Length >= 2 && IsRecordId(segments[1]) ? "Policy" : "Policies",
            "property" => Section("Property", tab),
            "residential" when segments.Length >= 3 && IsRecordId(segments[1]) && Is(segments[2], "notes") =>
                "House note",
            "residential" when segments.Length >= 2 && IsRecordId(segments[1]) => Section("House", tab),
            "residential" when segments.Length >= 3 && Is(segments[1], "site") && IsRecordId(segments[2]) =>
                Section("Site", tab),
            "residential" => Section("Residential", tab),
            "feed" => "Feed",
            "availability" => "Availability request",
            "notifications" => "Notifications",
            "help" => Place("Help", segments),
            "notes" => Place("Notes", segments),
            "oversight" => Place("Oversight", segments),
            "on-the-pc" => "On the PC",
            "pin" => "Choose a PIN",
            "setup" => "Set-up code",
            "staff-id" => "Staff ID",
            "office-sign-in" => "Sign in at an office",
            "kit" => "Kit",
            "waiting-to-send" => "Waiting to send",
            "faults" => Section("Faults", tab),
            "organisations" => "Organisations",
            "failures" => "Platform · Failures",
            "tenants" => "Tenant selection",
            "demo-who" => "Demo · Who to view as",
            "one-client" => "Secret squirrel client choice",
            "set-password" => "Set password",
            "reset-password" => "Forgot password",
            "set-up" => "Set up your account",
            "sign-in-offer" => "Sign in faster",
            "platform" when segments.Length >= 2 => Section("Platform", segments[1]),
            _ => Unknown,
        };
    }

    /// A page reached by choosing things keeps the things it was chosen with: "Help · Jobs and
    /// work". Only the leading segments made of letters and hyphens count.
    private static string Place(string centre, string[] segments)
        => string.Join(" · ", segments.Skip(1).TakeWhile(IsPlaceWord).Select(Humanise).Prepend(centre));

    /// <summary>
    /// Place stops at the first segment holding anything but ASCII letters or hyphens, so
    /// "help/jobs-and-work/12" reads as "Help · Jobs and work".
    /// </summary>
    private static bool IsPlaceWord(string segment)
        => segment.Length > 0 && segment.All(c => char.IsAsciiLetter(c) || c == '-');

    /// <summary>
    /// A blank tab leaves the centre alone, so "teams" reads as "Teams".
    /// </summary>
    private static string Section(string centre, string? tab)
        => string.IsNullOrWhiteSpace(tab) ? centre : $"{centre} · {Humanise(tab)}";

    /// "payroll-rules" reads as "Payroll rules", and so do "payroll_rules" and "payrollRules".
    private static string Humanise(string key)
    {
        // The spare capacity leaves room for the spaces inserted at hyphens and case changes.
        var words = new StringBuilder(key.Length + 8);
        for (var i = 0; i < key.Length; i++)
        {
            var c = key[i];
            if (c is '-' or '_') words.Append(' ');
            else
            {
                // A space goes in only where an uppercase letter follows a non-uppercase one.
                // "payrollRules" becomes "payroll rules", while a run of capitals such as "PDF"
                // stays one word.
                if (i > 0 && char.IsUpper(c) && !char.IsUpper(key[i - 1])) words.Append(' ');
                words.Append(char.ToLowerInvariant(c));
            }
        }
        // Trim drops the spaces left by leading or trailing hyphens, and a key made only of
        // separators ends up empty.
        var spaced = words.ToString().Trim();
        // Only the first letter is raised, since every other letter was already lowered in the
        // loop.
        return spaced.Length == 0 ? string.Empty : char.ToUpper(spaced[0], CultureInfo.InvariantCulture) + spaced[1..];
    }

    private static (string Path, string? Tab) Split(string relativeUri)
    {
        // Leading slashes are dropped so the path splits the same with or without them.
        var uri = relativeUri.TrimStart('/');
        var cut = uri.IndexOf('?');
        if (cut < 0) return (uri, null);

        var path = uri[..cut];
        foreach (var parameter in uri[(cut + 1)..].Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var equals = parameter.IndexOf('=');
            // A parameter with no name ("=x") is skipped. The name "tab" matches in any case, and
            // the first match wins.
            if (equals > 0 && Is(parameter[..equals], "tab"))
            {
                // The value is percent-decoded, so "payroll%2Drules" humanises like
                // "payroll-rules".
                var tab = Uri.UnescapeDataString(parameter[(equals + 1)..]);
                // An empty tab turns into null, so "people?tab=" still reads as "People list".
                return (path, string.IsNullOrWhiteSpace(tab) ? null : tab);
            }
        }
        return (path, null);
    }

    /// <summary>
    /// Only a non-empty run of ASCII digits counts as a record id, so "104" does and "abc1" does
    /// not.
    /// </summary>
    private static bool IsRecordId(string segment) => segment.Length > 0 && segment.All(char.IsAsciiDigit);

    private static bool Is(string value, string other) => string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
}
