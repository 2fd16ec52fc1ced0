using System.Globalization;
using System.Linq;

namespace Raldalio.Core.Roster;

/// <summary>
/// Which available workers a cover request goes to, and the words that say why: the workers a client
/// knows and the workers they worked with before come first.
/// </summary>
public static class CoverRules
{
    /// <summary>
    /// The numbers set the sort order in Rank: a lower value ranks first.
    /// </summary>
    public enum Tier : byte
    {
        /// <summary>
        /// Holding the series is enough alone; 8 hours reach this rung even with one visit.
        /// </summary>
        Regular = 1, // holds the series, or 8h+ with this client
        Knows = 2, // 2+ shifts with this client
        Met = 3, // worked with them once
        New = 4, // never worked with them
    }

    /// <summary>The first rung a worker stands on with a client.</summary>
    public static Tier TierOf(bool holdsSeries, double hoursWithClient, int visitsWithClient) =>
        holdsSeries || hoursWithClient >= 8 ? Tier.Regular
            : visitsWithClient >= 2 ? Tier.Knows
            : visitsWithClient == 1 ? Tier.Met
            : Tier.New;

    /// <summary>The word for a rung, for a within-tier group heading.</summary>
    public static string Words(Tier t) => t switch
    {
        Tier.Regular => "Regular",
        Tier.Knows => "Knows them",
        Tier.Met => "Met once",
        _ => "New to them",
    };

    /// <summary>Why a worker stands where they stand with one client.</summary>
    public static string TierWords(Tier t, string client, double hoursWithClient, int visitsWithClient) =>
        client is null ? "No client"
            : t switch
            {
                Tier.Regular => hoursWithClient >= 0.05 ? $"Regular with {client} · {Hours(hoursWithClient)} h lately" : $"Regular with {client}",
                Tier.Knows => $"Knows {client} · {visitsWithClient} shifts",
                Tier.Met => $"Met {client} once",
                _ => $"New to {client}",
            };

    /// <summary>Why a worker cannot take a shift.</summary>
    public static string Words(NotFree n) => n switch
    {
        NotFree.OnLeave => "On leave",
        NotFree.Unavailable => "Unavailable then",
        NotFree.Declined => "Declined this shift",
        _ => "Has another shift then",
    };

    /// <summary>
    /// Words(NotFree) over a tenant switch: a leave reason the organisation turned off reads as away
    /// without being named. Declined and busy are workflow, not reasons a carer chose to give.
    /// </summary>
    public static string Words(NotFree n, bool leaveShown) => n == NotFree.OnLeave && !leaveShown ? "Away" : Words(n);

    /// <summary>The named sentence for a pick that is refused.</summary>
    public static string NotFreeSentence(string name, NotFree why, bool leaveShown) =>
        why switch
        {
            NotFree.OnLeave => leaveShown ? $"{name} is on leave then." : $"{name} is away then.",
            NotFree.Unavailable => $"{name} is unavailable then.",
            NotFree.Declined => $"{name} declined this shift.",
            _ => $"{name} has another shift then.",
        };

    /// <summary>The named workers joined with how many others there are; null when there is nobody.</summary>
    public static string NamesWithOthers(IReadOnlyList<string> named, int others, bool capital = true)
    {
        // Null comes back only for no names and no others; a negative count of others counts as
        // none.
        var someone = capital ? "Someone" : "someone";
        if (named.Count == 0)
            return others <= 0 ? null
                : others == 1 ? someone
                : $"{someone} and {OthersWords(others - 1)}";
        // A copy, so adding the others never touches the caller's list. Two names and 3 others
        // read "A, B and 3 others".
        var all = named.ToList();
        if (others == 1) all.Add("someone else");
        else if (others > 1) all.Add(OthersWords(others));
        return all.Count == 1 ? all[0] : string.Join(", ", all.Take(all.Count - 1)) + " and " + all[^1];
    }

    private static string OthersWords(int n) => $"{n} {(n == 1 ? "other" : "others")}";

    /// <summary>
    /// What is waiting, when more offers are out than the window asks at once. Null when nothing
    /// is waiting.
    /// </summary>
    public static string WaitingWords(OfferWindow window, int live, int asked, string first, bool withdrawable, DateTime? lapses, DateTime now)
    {
        // Nothing waits while the live and asked offers together fit in one window: with AtOnce 3,
        // 1 live and 2 asked gives null.
        if (live <= 0 || live + asked <= window.AtOnce) return null;
        var lapse = lapses is { } at ? LapseWords(at, now) : null;
        var until = lapse is null ? "" : " until " + lapse;
        if (window.AtOnce == 1)
            return string.IsNullOrEmpty(first)
                ? $"An offer is waiting for an answer{until}."
                : $"Waiting on {first}'s answer{until}" + (withdrawable ? ": withdraw that offer first." : ".");
        // Room is left: with AtOnce 3 and one live, "One offer is waiting: offer it to two more at
        // most."
        if (live < window.AtOnce)
            return $"{Capital(Count(live))} {(live == 1 ? "offer is" : "offers are")} waiting: offer it to {Count(window.AtOnce - live)} more at most.";
        return $"{Capital(Count(live))} offers are waiting" + (lapse is null ? "" : ", the first lapses at " + lapse) + (withdrawable ? ": withdraw one first." : ".");
    }

    /// <summary>When an offer lapses, in the words the page uses ("9:45 am tomorrow").</summary>
    public static string LapseWords(DateTime at, DateTime now) =>
        at.Date == now.Date ? SeriesRules.Clock(at)
            : at.Date == now.Date.AddDays(1) ? $"{SeriesRules.Clock(at)} tomorrow"
            : $"{at.ToString("ddd d MMM", NzCulture.Nz)} {SeriesRules.Clock(at)}";

    private static string Capital(string words) => words.Length == 0 ? words : char.ToUpperInvariant(words[0]) + words[1..];

    /// <summary>
    /// Zero, negatives and anything above ten stay as digits.
    /// </summary>
    private static string Count(int n) => n is >= 1 and <= 10 ? Small[n - 1] : n.ToString(CultureInfo.InvariantCulture);

    private static readonly string[] Small =
        ["one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten"];

    /// <summary>
    /// What a cover offer says the week ahead holds for the worker it asks: hours alone when the carer
    /// has no target, else the hours against that target.
    /// </summary>
    public static string WeekWords(double weekHours, double? targetHours) =>
        targetHours is > 0
            ? $"{Hours(weekHours)} of {Trim(targetHours.Value)} h that week"
            : $"{Hours(weekHours)} h that week";

    /// <summary>
    /// The order the page's candidate lists read in: asked first, nameless workers last within that
    /// group, then the rungs above, then least booked this week, then alphabetical.
    /// </summary>
    public static IEnumerable<T> Rank<T>(IEnumerable<T> people, Func<T, bool> asked, Func<T, Tier> tier, Func<T, double> weekHours, Func<T, string> name) =>
        people
            .OrderByDescending(asked)
            .ThenBy(p => Nameless(name(p)))
            .ThenBy(tier)
            .ThenBy(weekHours)
            .ThenBy(name, StringComparer.OrdinalIgnoreCase);

    /// <summary>True for the blank names the anonymous accounts carry.</summary>
    public static bool Nameless(string name) => string.IsNullOrWhiteSpace(name);

    /// <summary>
    /// The broadcast window for a shift starting this far ahead: far, near or urgent. Hours own the far
    /// and near windows and minutes the urgent one.
    /// </summary>
    public static OfferWindow WindowOf(TimeSpan untilStart, RosterSettings s) =>
        untilStart.TotalDays >= s.CoverFarDays ? new(OfferPace.Far, TimeSpan.FromHours(Math.Max(1, s.CoverFarOfferHours)), 1)
            : untilStart.TotalHours >= s.CoverUrgentHours ? new(OfferPace.Near, TimeSpan.FromHours(Math.Max(1, s.CoverNearOfferHours)), 1)
            : new(OfferPace.Urgent, TimeSpan.FromMinutes(Math.Max(1, s.CoverUrgentOfferMinutes)), Math.Max(1, s.CoverUrgentTop));

    /// <summary>The same window in words, with the default settings.</summary>
    public static string WindowWords(TimeSpan untilStart) => WindowWords(untilStart, RosterSettings.Defaults);

    /// <summary>The window <see cref="WindowOf"/> decides, in words.</summary>
    public static string WindowWords(TimeSpan untilStart, RosterSettings s)
    {
        // Zero or less means the shift's start has come, so no window applies.
        if (untilStart <= TimeSpan.Zero) return "Already started";
        var w = WindowOf(untilStart, s);
        if (w.Pace != OfferPace.Urgent) return "Offers stay open " + WaitWords(w.Wait);
        // Under an hour reads in whole minutes, truncated, while WaitWords rounds up.
        var wait = w.Wait.TotalMinutes < 60 ? $"{(int)w.Wait.TotalMinutes} minutes" : WaitWords(w.Wait);
        // One at a time only when the tenant's top count is 1 or lower, since WindowOf raises it
        // to at least 1.
        return w.AtOnce == 1 ? $"Under {SpanWords(s.CoverUrgentHours)}: one at a time, {wait} each" : $"Under {SpanWords(s.CoverUrgentHours)}: the top {Count(w.AtOnce)}, {wait} each";
    }

    /// <summary>"20 min left": the remaining window, or none once the window has closed.</summary>
    public static string LeftWords(TimeSpan left) => left <= TimeSpan.Zero ? null : WaitWords(left) + " left";

    /// <summary>The wait in hours and minutes, rounded up to the whole minute.</summary>
    public static string WaitWords(TimeSpan wait)
    {
        // Rounded up, so 59 min 1 s reads "60" and then "1 h"; 90 minutes reads "1 h 30 min".
        var m = (int)Math.Ceiling(wait.TotalMinutes);
        if (m < 60) return m + " min";
        return m % 60 == 0 ? (m / 60) + " h" : $"{m / 60} h {m % 60} min";
    }

    /// <summary>A span of hours for a sentence: "a day", "2 days" or "6 h".</summary>
    private static string SpanWords(int hours) => hours switch
    {
        24 => "a day",
        > 24 when hours % 24 == 0 => $"{hours / 24} days",
        _ => $"{hours} h",
    };

    /// <summary>One decimal, as the app's cards read hours.</summary>
    private static string Hours(double h) => h.ToString("0.0", CultureInfo.InvariantCulture);

    /// <summary>The target trimmed of the .0 it usually is: "15.2 of 38 h", not "38.0".</summary>
    private static string Trim(double h) => h.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Any value not named here reads as a clash with another shift in the words above.
    /// </summary>
    public enum NotFree : byte
    {
        OnLeave = 1,
        Unavailable = 2,
        HasAnotherVisit = 3,
        Declined = 4,
    }

    public enum OfferPace : byte { Far = 1, Near = 2, Urgent = 3 }

    /// <summary>The broadcast timing for this shift's start: how long to wait, and how many to ask at once.</summary>
    /// <param name="AtOnce">Ask this many until one answers; the rest wait in line.</param>
    public sealed record OfferWindow(OfferPace Pace, TimeSpan Wait, int AtOnce);
}
