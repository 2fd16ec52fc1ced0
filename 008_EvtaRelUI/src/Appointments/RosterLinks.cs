using System.Globalization;
using EvtaRel.UI.Manager;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Routes from roster cards to related screens: profile tabs, shift drawers and cover.
/// </summary>
public static class RosterLinks
{
    public const string Centre = "/appointments";

    /// <summary>A person's profile Rosters tab, anchored to a day.</summary>
    public static string Profile(int personId, DateTime day)
    {
        // The invariant culture keeps the date as yyyy-MM-dd whatever the user's locale or
        // calendar is.
        string date = day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        return $"/people/{personId}?tab=roster&date={date}";
    }

    /// <summary>Appointments deep links: <c>visit</c> opens a shift drawer, <c>cover</c> jumps to
    /// cover. Anything unknown lands on the appointments centre.</summary>
    public static string FromPhone(string place, string part, string key)
    {
        // A missing or blank key cannot name a shift or cover, so it goes to the centre. Any other
        // key is trimmed before use.
        string k = string.IsNullOrWhiteSpace(key) ? null : key.Trim();
        if (k is null)
        {
            return Centre;
        }
        // Matching ignores case. A null part stays null so that ("visit", null) still matches, but
        // a null place always falls through to the centre.
        string t = place?.ToLowerInvariant();
        string p = part?.ToLowerInvariant();
        string path = (t, p) switch
        {
            ("visit", "check-in") => ToDoListRows.VisitRoute(k, true),
            ("visit", "check-out") => ToDoListRows.VisitRoute(k, false),
            ("visit", "medicines") or ("visit", null) or ("review", "visit") => Shift(k),
            ("cover", "seat") => Centre + "?cover=" + Uri.EscapeDataString(k),
            _ => Centre,
        };
        return path;
    }

    /// <summary>Appointments itself, with a shift's drawer open.</summary>
    public static string Shift(string key) => Centre + "?visit=" + Uri.EscapeDataString(key);
}
