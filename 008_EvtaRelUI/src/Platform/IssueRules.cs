using Raldalio.Application.DTOs.Management;
using Raldalio.Core.Diagnostics;

namespace EvtaRel.UI.Platform;

/// <summary>
/// The choices that live in the view model, kept somewhere a test can reach.
/// </summary>
public static class IssueRules
{
    /// <summary>The trailing window. The API takes it as a parameter, but the UI asks for one answer.</summary>
    public const int Window = 30;

    // ======================= the shape =======================

    /// <summary>"7 issues across 5,903 reports", or empty when there is nothing yet.</summary>
    public static string CountLine(FaultIssueQueue queue)
    {
        // No reports means no line at all, even if the issue list is somehow non-empty; the caller
        // shows the empty state instead.
        if (queue.TotalReports == 0) return string.Empty;
        // Counts use N0, so 5903 reads "5,903", and exactly one drops the plural.
        var issues = queue.Issues.Count == 1 ? "1 issue" : $"{queue.Issues.Count:N0} issues";
        var reports = queue.TotalReports == 1 ? "1 report" : $"{queue.TotalReports:N0} reports";
        return $"{issues} across {reports}";
    }

    /// <summary>
    /// The small print under the table, kept short enough that it does not become the heading.
    /// It says that some reports were never grouped at all.
    /// </summary>
    public static string Note(FaultIssueQueue queue)
    {
        // The parts are joined with " · " and closed with a single full stop, so no part carries
        // its own punctuation.
        var bits = new List<string> { $"Grouped by exception type and the first frame in our own code, over the last {queue.Days} days" };
        if (queue.Ungrouped > 0)
        {
            bits.Add(queue.Ungrouped == 1 ? "1 report carries no signature and is not grouped here" : $"{queue.Ungrouped:N0} reports carry no signature and are not grouped here");
        }
        if (queue.Truncated) bits.Add("more issues exist than are listed — narrow the source to see the rest");
        // This part is always added, even when every other caveat is absent.
        bits.Add("counts are a floor — repeats past a client's session cap were never attributed");
        return string.Join(" · ", bits) + ".";
    }

    // ======================= the quadrant =======================

    /// <summary>
    /// The event count. The line under it names the arithmetic once it no longer adds up.
    /// </summary>
    public static string Events(FaultIssue issue) => issue.Events == issue.Reports ? issue.Events.ToString("N0") : $"{issue.Events:N0}";

    /// <summary>
    /// "8,302 reports" when the two agree, "7,103 reports, rest folded" when they do not,
    /// so the difference is explained rather than looking like the count is wrong.
    /// </summary>
    public static string EventsSub(FaultIssue issue) =>
        issue.Events != issue.Reports ? $"{issue.Reports:N0} reports, rest folded" : issue.Reports == 1 ? "1 report" : $"{issue.Reports:N0} reports";

    /// <summary>
    /// Both branches print the same digits for one person; only counts of a thousand or more
    /// differ, by gaining a group separator.
    /// </summary>
    public static string People(FaultIssue issue) => issue.People == 1 ? "1" : issue.People.ToString("N0");

    /// <summary>The rail's version column: one version reads as itself, more as a count.</summary>
    public static string Facet(IReadOnlyList<string> values, string plural) => values.Count switch
    {
        0 => "Not recorded",
        1 => values[0],
        _ => $"{values.Count} {plural}",
    };

    /// <summary>
    /// How long ago, in the largest whole unit; a time in the future reads as just now.
    /// </summary>
    public static string Ago(DateTime utc)
    {
        // Both sides are taken as UTC, so a local time passed in would shift the answer by the
        // zone offset.
        var gap = DateTime.UtcNow - utc;
        // A timestamp ahead of this clock, from skew between machines, reads as just now rather
        // than a negative age.
        if (gap < TimeSpan.Zero) return "Just now";
        if (gap < TimeSpan.FromMinutes(1)) return "Just now";
        // Truncated, not rounded: 59 minutes 50 seconds reads "59 min ago".
        if (gap < TimeSpan.FromHours(1)) return $"{(int)gap.TotalMinutes} min ago";
        if (gap < TimeSpan.FromDays(1)) return $"{(int)gap.TotalHours} hr ago";
        // Anything from 24 to under 48 hours old is "Yesterday", whatever the calendar day.
        if (gap < TimeSpan.FromDays(2)) return "Yesterday";
        return $"{(int)gap.TotalDays} days ago";
    }

    /// <summary>
    /// When the issue was first seen, or a note that it was first and last seen on the same day.
    /// </summary>
    public static string FirstSeen(FaultIssue issue) =>
        issue.FirstSeen.Date != issue.LastSeen.Date ? $"From {Ago(issue.FirstSeen)}" : "First seen the same day";

    /// <summary>
    /// Zero is worded rather than shown as "0", so a fully read issue does not look like a missing
    /// count.
    /// </summary>
    public static string Unreviewed(FaultIssue issue) => issue.Unreviewed == 0 ? "All read" : issue.Unreviewed.ToString("N0");

    // ======================= lifecycle =======================

    /// <summary>
    /// Back first, so an issue that recurs after a release does not read as fixed;
    /// then Fixed; then New, then Known.
    /// </summary>
    public static string State(FaultIssue issue) =>
        issue.BackOn is not null ? "Back" : issue.FixedIn is not null ? "Fixed" : issue.IsNew ? "New" : "Known";

    /// <summary>
    /// Back sorts first and Fixed last; any state text outside the four known ones also falls to 3.
    /// </summary>
    public static int StateOrder(FaultIssue issue) => State(issue) switch { "Back" => 0, "New" => 1, "Known" => 2, _ => 3 };

    /// <summary>"In 1.1.29" or "Fixed in 1.1.29, seen on 1.1.34" under a badge.</summary>
    public static string StateSub(FaultIssue issue) =>
        issue.BackOn is not null ? $"Fixed in {issue.FixedIn}, seen on {issue.BackOn}"
        : issue.FixedIn is not null ? $"In {issue.FixedIn}"
        : null;

    /// <summary>
    /// The next version after the newest seen: pre-filled and editable, so an
    /// administrator can say what it was fixed in when that differs.
    /// </summary>
    public static string SuggestedFixVersion(FaultIssue issue)
    {
        // An issue already marked fixed keeps its recorded version instead of a new suggestion.
        if (issue.FixedIn is not null) return issue.FixedIn;
        var newest = issue.Versions
            .Select(FaultFix.Parse)
            .Where(v => v is not null)
            .Max();
        // Only the build number is bumped: a newest seen version of 1.1.34 suggests 1.1.35. With
        // no version that parses, the box starts empty.
        return newest is null ? string.Empty : $"{newest.Major}.{newest.Minor}.{newest.Build + 1}";
    }

    /// <summary>
    /// Zero is not an error here; it means every report was already reviewed.
    /// </summary>
    public static string ReviewedLine(int marked) => marked switch
    {
        0 => "Nothing was left to mark: its reports were already reviewed.",
        1 => "1 report marked reviewed.",
        _ => $"{marked:N0} reports marked reviewed.",
    };

    // ======================= what to say when there is nothing =======================

    /// <summary>
    /// An empty queue when reports exist means nothing could be grouped, and the page says so
    /// rather than reading as clean.
    /// </summary>
    public static string EmptyTitle(FaultIssueQueue queue) =>
        queue is { TotalReports: > 0 } ? "No issues could be grouped" : "No failures in this window";

    public static string EmptyNote(FaultIssueQueue queue)
    {
        // Covers both a null queue and one with no reports, which is why the window falls back to
        // Window when the queue is null.
        if (!(queue is { TotalReports: > 0 }))
        {
            return $"Nothing has reported a failure in the last {queue?.Days ?? Window} days for this source. "
                + "Widen the source scope to include the others.";
        }

        // Mostly ungrouped is explainable. A grouping failure is not, and the old text
        // made both look like one rather than looking broken.
        return queue.Ungrouped > 0
            ? $"All {queue.Ungrouped:N0} reports in this window carry no signature — they came from the "
                + "legacy client, or from before this app recorded one. Failures still lists every one of them."
            : "Reports exist in this window but none could be grouped. Failures lists them individually.";
    }
}
