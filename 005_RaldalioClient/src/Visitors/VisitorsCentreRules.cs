using Raldalio.Application.DTOs.Visitors;
using Raldalio.Client.Modules;
using Raldalio.Core.Modules;
using Raldalio.Core.Time;

namespace Raldalio.Client.Visitors;

/// <summary>
/// The arrangement of the Visitors window as pure decisions, and nowhere else.
///
/// <para>
/// Which tabs the viewer may have, what they are called, and the wording of the
/// pages under them live here, so a test can hold the rules in place without
/// standing a window up.
/// </para>
/// </summary>
public static class VisitorsCentreRules
{
    /// <summary>
    /// The tabs, one per thing that can be on screen. A string rather than an
    /// enum because these words are the keys the window keeps its tabs under.
    /// </summary>
    public const string OnSite = "onsite";
    public const string RollCall = "rollcall";
    public const string History = "history";
    public const string Offices = "offices";

    /// <summary>
    /// The choice the office box also offers. Not a row in the table - sending it
    /// is what turns a single-office view back into everyone's, which is why the
    /// reading and the writing both need to know the word for it.
    /// </summary>
    public const string AllOffices = "all";

    /// <summary>
    /// The words the book calls need, written once. They are still what the
    /// person at the desk reads, and twice is how they would come to disagree.
    /// </summary>
    public const string NeedsHelpWords = "Needs help to leave";

    /// <summary>
    /// The widest stretch History will show, in days.
    /// </summary>
    public const int HistoryMaxDays = 92;

    /// <summary>
    /// Whether the Visitors link reveals this window at all: if the viewer would
    /// have any tabs to offer. A window showing an empty tab bar would be worse
    /// than one not showing at all.
    /// </summary>
    /// <param name="allAccess">Whether the viewer holds the workspace's standing access.</param>
    /// <param name="holds">Whether the viewer holds a named part.</param>
    /// <param name="modules">The modules the workspace has in use. Unset, every
    ///     tab stays.</param>
    public static bool Reveals(bool allAccess, Func<string, bool> holds, ModuleSet? modules = null)
    {
        // The viewer is built from the same modules passed to TabsFor, so the link and the tab bar
        // cannot disagree.
        var viewer = VisitorsViewer.For(allAccess, holds, modules);
        return TabsFor(viewer, modules).Count > 0;
    }

    /// <summary>
    /// The tabs the viewer may have, in the order they are shown, as the word the
    /// window keeps them under and the label on them. Empty when there are
    /// none, which is what Reveals asks.
    /// </summary>
    public static IReadOnlyList<(string Key, string Label)> TabsFor(
        VisitorsViewer viewer,
        ModuleSet? modules = null)
    {
        var all = new List<(string Key, string Label)>();
        // Viewing gives all three reading tabs together; Offices depends on a separate right.
        if (viewer.CanView)
        {
            all.Add((OnSite, "On site now"));
            all.Add((RollCall, "Roll call"));
            all.Add((History, "History"));
        }

        if (viewer.CanManageOffices)
        {
            all.Add((Offices, "Offices"));
        }

        var set = modules ?? ModuleSet.Everything;
        // The module filter runs last, so turning off a module takes away a tab the viewer's
        // rights would otherwise give. With no set passed in, everything is treated as on.
        return all.Where(t => ModuleSurfaces.TabOn("visitors", t.Key, set)).ToList();
    }

    /// <summary>
    /// The tab the window opens with: the one asked for if the viewer may have
    /// it, otherwise the first tab the viewer may have, so somebody is not met
    /// with a tab they are not allowed to be on.
    /// </summary>
    public static string Pick(VisitorsViewer viewer, string asked, ModuleSet? modules = null)
    {
        var offered = TabsFor(viewer, modules);
        // With nothing offered the answer still falls back to OnSite, so the window always gets a
        // real key even when Reveals would have kept it hidden.
        return offered.Any(t => t.Key == asked) ? asked : offered.Count > 0 ? offered[0].Key : OnSite;
    }

    /// <summary>
    /// The office a box key names: the keys are numbers, and anything else
    /// (such as AllOffices) names no single office.
    /// </summary>
    public static int? OfficeOf(string key)
    {
        // AllOffices fails the parse and becomes null, which AtOffice reads as every office. So
        // the box's all choice needs no case of its own.
        return int.TryParse(key, out var id) ? id : null;
    }

    /// <summary>
    /// The people on site who are still there, and those only: at the office
    /// given, or at every office when none is, oldest arrival first.
    /// </summary>
    public static IReadOnlyList<VisitorLogEntryDto> AtOffice(
        IEnumerable<VisitorLogEntryDto> onSite,
        int? officeId) =>
        onSite.Where(e => e.SignedOutAt == null && (officeId == null || e.OfficeId == officeId))
              .OrderBy(e => e.SignedInAt)
              .ToList();

    /// <summary>
    /// The order for calling them out: the ones who need help first, then
    /// everyone else with visitors ahead of staff - each in name order - so the
    /// people who need to be met are met first.
    /// </summary>
    public static IReadOnlyList<VisitorLogEntryDto> RollCallOrder(
        IEnumerable<VisitorLogEntryDto> onSite,
        int? officeId) =>
        AtOffice(onSite, officeId)
            .OrderByDescending(e => e.NeedsAssistance)
            .ThenBy(e => e.IsStaff)
            .ThenBy(e => e.FullName, StringComparer.OrdinalIgnoreCase)
            .ToList();

    /// <summary>The kind of visitor, as the book words it.</summary>
    public static string Who(VisitorLogEntryDto e) => e.IsStaff ? "Staff" : e.IsClient ? "Client" : "Visitor";

    /// <summary>
    /// How far the host has been told: the words on the pill. Staff have no
    /// host to tell, so for them nothing shows.
    /// </summary>
    public static string HostState(VisitorLogEntryDto e) =>
        e.IsStaff
            ? string.Empty
            : e.HostComingAt != null
                ? "On the way"
                : e.HostToldAt != null
                    ? "Told"
                    : "Not told";

    /// <summary>The tone of that pill, which the window spells out as words.</summary>
    public static string? HostTone(VisitorLogEntryDto e) =>
        e.IsStaff
            ? null
            : e.HostComingAt != null
                ? "good"
                : e.HostToldAt == null
                    ? "warn"
                    : null;

    /// <summary>A moment in New Zealand time, in the page's own shorthand: 9:30am.</summary>
    public static string Time(DateTime utc) =>
        NzClock.FromUtc(utc).ToString("h:mmtt", System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant();

    /// <summary>
    /// The time alone when the moment is today in New Zealand; the date and the
    /// time together when it is not. Comparing the New Zealand dates and not the
    /// stored moments is what keeps a long night from being in two days.
    /// </summary>
    public static string When(DateTime utc, DateTime nowUtc)
    {
        var then = NzClock.FromUtc(utc);
        // Both moments are turned into New Zealand time before their dates are compared. 11:30pm
        // and 12:30am the next morning are then two days, even if their UTC dates are the same.
        return then.Date == NzClock.FromUtc(nowUtc).Date
            ? Time(utc)
            : then.ToString("ddd d MMM", System.Globalization.CultureInfo.InvariantCulture) + ", " + Time(utc);
    }

    /// <summary>
    /// What the time on site reads as: 'Just now' until a whole minute has
    /// gone, then 'For 5 minutes' and 'For 1 hour 40 minutes' beyond that.
    /// </summary>
    public static string For(DateTime signedInUtc, DateTime nowUtc)
    {
        // A sign-in stamped after now gives a negative span, which is under a minute and so reads
        // as 'Just now'.
        var span = nowUtc - signedInUtc;
        if (span < TimeSpan.FromMinutes(1))
        {
            return "Just now";
        }

        // TotalHours is truncated, so a stay past a day keeps counting hours: 26 hours 5 minutes
        // reads as 'For 26 hours 5 minutes'. Minutes is only the part left over after whole hours.
        var hours = (int)span.TotalHours;
        var minutes = span.Minutes;
        var hourWords = hours == 1 ? "1 hour" : $"{hours} hours";
        var minuteWords = minutes == 1 ? "1 minute" : $"{minutes} minutes";
        return hours > 0
            ? minutes > 0 ? $"For {hourWords} {minuteWords}" : $"For {hourWords}"
            : $"For {minuteWords}";
    }

    /// <summary>
    /// The count that goes above the table: people rather than rows, so the
    /// figure and the list agree.
    /// </summary>
    public static string OnSiteLine(int count) =>
        count == 1 ? "1 person on site" : count == 0 ? "Nobody on site" : $"{count} people on site";

    /// <summary>
    /// What the figure for those who need help reads as: the singular when it is
    /// one, and nothing at all when there is nobody.
    /// </summary>
    public static string? NeedHelpLine(int count) =>
        count == 1 ? "1 needs help to leave" : count == 0 ? null : $"{count} need help to leave";

    /// <summary>
    /// The range History asks for, in New Zealand days and held as the moments
    /// they are kept as - both ends swapped rather than refused when somebody has
    /// put them the wrong way round - with the last day taken whole:
    /// 24 February to 26 February is three days, not two.
    /// </summary>
    public static (DateTime From, DateTime To) HistoryRange(DateTime fromNzDate, DateTime toNzDate)
    {
        if (toNzDate < fromNzDate)
        {
            (fromNzDate, toNzDate) = (toNzDate, fromNzDate);
        }

        // The end is midnight at the start of the day after the last one, so the last day counts
        // in full. 24 to 26 February gives 24 Feb 00:00 to 27 Feb 00:00 New Zealand time, each
        // turned into UTC.
        return (
            NzClock.ToUtc(fromNzDate.Date),
            NzClock.ToUtc(toNzDate.Date.AddDays(1)));
    }

    /// <summary>
    /// What is wrong with a History request, written the way the page says it, or
    /// nothing; asked before sending rather than answered with an error the page
    /// would have to unpick.
    ///
    /// A difference of HistoryMaxDays or more between the two dates is refused;
    /// since the last day is taken whole, that allows at most HistoryMaxDays
    /// calendar days.
    /// </summary>
    public static string? HistoryProblem(DateTime? fromNzDate, DateTime? toNzDate) =>
        fromNzDate is not { } from || toNzDate is not { } to
            ? "Pick both dates."
            : to < from
                ? "The last date is before the first."
                : (to - from).TotalDays >= HistoryMaxDays
                    ? $"Pick at most {HistoryMaxDays} days at a time."
                    : null;
}
