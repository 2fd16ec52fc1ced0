using Raldalio.Application.DTOs.Visitors;

namespace Raldalio.Client.Visitors;

/// <summary>
/// The sign-in book's rules, written once — what the website's page, the front-desk log
/// and the clipboard are in agreement about, and what can be settled without Raldalio to
/// decide it.
/// </summary>
public static class VisitorRules
{
    /// <summary>
    /// What a visitor has to tell us to be signed in: their name, and who they are here
    /// to see.
    /// </summary>
    public static string? SignInProblem(string? name, int? hostId)
    {
        // The name is checked before the host, so a form with both missing asks for the name
        // first. Whitespace alone counts as no name. A host id of zero still passes this check,
        // because only null is refused here.
        if (string.IsNullOrWhiteSpace(name)) { return "Please type your full name."; }
        // Only the presence of a host is settled here. Whether the id is someone at this office is
        // left to the server.
        if (hostId is null) { return "Please pick the person you are here to see."; }
        return null;
    }

    /// <summary>
    /// A host's name as offered for picking — when a name goes in twice, their position
    /// goes with it. A host with no position goes under their name alone.
    /// </summary>
    public static string HostOption(VisitorHostDto host, IEnumerable<VisitorHostDto> atOffice)
    {
        // The host itself is counted if it is in the list, so more than one means somebody else
        // shares the name. The match ignores case under the current culture, so "ann lee" and "Ann
        // Lee" count as the same name. A host missing from the list is never counted as a
        // duplicate.
        var duplicated = atOffice.Count(h => string.Equals(h.FullName, host.FullName, StringComparison.CurrentCultureIgnoreCase)) > 1;
        // The position is added only when both conditions hold. For example, two people named "Ann
        // Lee" show as "Ann Lee, Sales" and "Ann Lee, Finance". A lone "Ann Lee" shows without a
        // position, and so does a duplicate who has no position.
        return string.IsNullOrWhiteSpace(host.Position) || !duplicated
            ? host.FullName
            : host.FullName + ", " + host.Position;
    }

    /// <summary>
    /// Six at most — enough to pick from.
    /// </summary>
    public const int HostPickMax = 6;

    /// <summary>
    /// The fewest letters typed before anybody on site is offered for signing out.
    /// </summary>
    public const int SignOutMinLetters = 2;

    /// <summary>
    /// The visitors already on site a sign-out may be answered with — the name they were
    /// signed in under contains what has been typed, case disregarded. Nothing is offered
    /// until the minimum of letters has been typed.
    /// </summary>
    public static IReadOnlyList<VisitorLogEntryDto> MatchOnSite(IEnumerable<VisitorLogEntryDto> onSite, string? typed)
    {
        // Spaces around the typed text are trimmed before it is counted. So a single letter with a
        // space, such as " a ", is still under the minimum and offers nobody.
        var query = (typed ?? string.Empty).Trim();
        // With the minimum at 2, typing "A" offers nobody, while typing "An" matches anyone whose
        // name contains "an". This keeps one letter from listing half the site.
        if (query.Length < SignOutMinLetters) { return Array.Empty<VisitorLogEntryDto>(); }
        // The whole query is matched as one substring, unlike the host search, which matches word
        // by word. The result is capped at the same six as the host pick.
        return onSite.Where(v => v.FullName.Contains(query, StringComparison.CurrentCultureIgnoreCase))
                     .Take(HostPickMax).ToList();
    }

    /// <summary>
    /// The hosts matching what a visitor has typed so far — every typed word found
    /// anywhere in the name, case disregarded and in any order, so typing halfway through
    /// a surname still finds them. Empty while nothing has been typed.
    /// </summary>
    public static IReadOnlyList<VisitorHostDto> MatchHosts(IEnumerable<VisitorHostDto> hosts, string? typed)
    {
        // The typed text is split on spaces only, so a tab or newline stays inside a word. Empty
        // entries are dropped, so "  ann  " counts as one word.
        var words = (typed ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // Text that is empty or only spaces offers nobody. Without this check, All over no words
        // would be true and every host would match.
        if (words.Length == 0) { return Array.Empty<VisitorHostDto>(); }
        // Every word has to appear, in any order. For example, "lee an" finds "Ann Lee", but "ann
        // x" finds nobody.
        return hosts.Where(h => words.All(w => h.FullName.Contains(w, StringComparison.CurrentCultureIgnoreCase)))
                    .Take(HostPickMax).ToList();
    }

    /// <summary>
    /// How long somebody has been here, shown next to the name. A visit that has not
    /// ended is counted out to now; a clock slightly out of step with the server is not
    /// shown as negative time.
    /// </summary>
    public static string Duration(DateTime signedInUtc, DateTime? signedOutUtc, DateTime nowUtc)
    {
        // A visit that is still open is measured up to the given now, so the same inputs always
        // give the same text.
        var duration = (signedOutUtc ?? nowUtc) - signedInUtc;
        // If the sign-in time is ahead of now, the duration is clamped to zero, which shows as
        // "Under a minute" rather than a negative time.
        if (duration < TimeSpan.Zero) { duration = TimeSpan.Zero; }
        if (duration.TotalMinutes < 1) { return "Under a minute"; }
        // Minutes are truncated, not rounded. For example, 59 minutes and 59 seconds shows as "59
        // min".
        if (duration.TotalHours < 1) { return $"{(int)duration.TotalMinutes} min"; }
        // Hours are truncated and the leftover minutes are shown. For example, 2 h 5 min stays as
        // "2 h 5 min", while exactly 3 h becomes "3 h". A visit of 25 h shows as "25 h", because
        // TotalHours is not capped at a day.
        return duration.Minutes == 0 ? $"{(int)duration.TotalHours} h" : $"{(int)duration.TotalHours} h {duration.Minutes} min";
    }

    /// <summary>
    /// The one line about who is at the office — the number, and how many of them need
    /// help to leave.
    /// </summary>
    public static string OnSiteSummary(IReadOnlyCollection<VisitorLogEntryDto> onSite)
    {
        // An empty list gets its own wording rather than "0 on site".
        if (onSite.Count == 0) { return "Nobody is signed in"; }
        var needing = onSite.Count(v => v.NeedsAssistance);
        // The help count is shown only when it is above zero. Its verb agrees with the number, for
        // example "3 on site · 1 needs help to leave".
        return needing == 0
            ? $"{onSite.Count} on site"
            : $"{onSite.Count} on site · {needing} {(needing == 1 ? "needs" : "need")} help to leave";
    }

    /// <summary>
    /// How long the kiosk's home shows its done message after somebody taps out — one
    /// constant, so the pages that mirror the kiosk agree with it.
    /// </summary>
    public static readonly TimeSpan DoneShownFor = TimeSpan.FromSeconds(6);

    /// <summary>
    /// A day range, the way the log's pickers mean them — local days, inclusive of both
    /// ends, given as UTC for the server with an exclusive end.
    /// </summary>
    public static (DateTime FromUtc, DateTime ToExclusiveUtc) DayRange(DateOnly from, DateOnly to, TimeZoneInfo zone)
    {
        // A reversed pair is swapped, so picking the end day before the start day still gives the
        // same range.
        if (to < from) { (from, to) = (to, from); }
        // The kind is set to Unspecified so that ConvertTimeToUtc reads the time as wall-clock
        // time in the given zone. A Local or Utc kind that disagrees with the zone would make it
        // throw.
        var fromLocal = DateTime.SpecifyKind(from.ToDateTime(TimeOnly.MinValue), DateTimeKind.Unspecified);
        // The exclusive end is midnight at the start of the day after the last one. For example,
        // picking 3 to 3 gives local 3 00:00 to 4 00:00. Converting each end on its own keeps a
        // day with a daylight-saving change at 23 or 25 hours. A local midnight that does not
        // exist in the zone makes the conversion throw.
        var toLocal = DateTime.SpecifyKind(to.AddDays(1).ToDateTime(TimeOnly.MinValue), DateTimeKind.Unspecified);
        return (TimeZoneInfo.ConvertTimeToUtc(fromLocal, zone), TimeZoneInfo.ConvertTimeToUtc(toLocal, zone));
    }
}
