using Raldalio.Application.DTOs.Plan;
using Raldalio.Core;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The words and the shape of the journal review queue, which the My Day card and the queue page
/// both use, and the words the review window pins up: what a hold back leaves behind, and the
/// mark beside a milestone or a goal. They are kept apart from the markup and from the data calls.
/// </summary>
public static class JournalQueueWords
{
    /// <summary>The dashboard card's title, and the link across its head.</summary>
    public const string CardLabel = "Journals to review";
    public const string ReviewAll = "Review all ›";

    /// <summary>The two things a tile counts, which are not the same kind of waiting.</summary>
    public const string WaitingRow = "Waiting on your review";
    public const string ReturnedRow = "Returned to staff";

    /// <summary>
    /// What the card says when there is nothing to count, for someone who cannot see the queue at
    /// all. It is not the queue's empty state (<see cref="EmptyTitle(bool, string)"/>), which the
    /// card never shows.
    /// </summary>
    public const string NoTiles =
        "Nothing on this dashboard yet. Journal review appears when your position can review journal entries.";

    /// <summary>
    /// The words for holding an entry back and starting an incident report from it, and the lines
    /// the entry carries afterwards.
    /// </summary>
    public const string HoldBack = "Hold back and report";
    public const string HoldBackTitle =
        "Keep this entry from the client and their family, take it out of the queue, and start an incident report about it";
    public const string HeldLine = "Held back from the client and their family, and reported.";
    public const string HeldNoIncidentLine = "Held back from the client and their family. No incident report has been started from it yet.";
    public const string ReportedLine = "An incident report was started from this entry when it was held back.";
    public const string HeldPlainLine = "Held back from the client and their family.";
    public const string OpenIncident = "Open the incident report";
    public const string StartIncident = "Start the incident report";

    /// <summary>Counting "journal(s)" by hand everywhere is what produced "1 entries".</summary>
    public static string Plural(int n, string one, string many) =>
        n == 1 ? $"1 {one}" : $"{n:N0} {many}";

    /// <summary>
    /// The age line a person reads before they read the numbers: how long the oldest one has been
    /// waiting.
    /// </summary>
    public static string CardSub(IReadOnlyList<JournalQueueRowDto> toReview, DateTime today)
    {
        // An empty list must return here, since Min below throws on an empty sequence.
        if (toReview.Count == 0)
        {
            return "Every journal entry is reviewed.";
        }

        var oldest = toReview.Min(r => r.Since);
        // Clamped at zero so a Since later than today, such as a clock ahead of the server, reads
        // as today rather than a negative age.
        var days = Math.Max(0, (today.Date - oldest.Date).Days);
        return days == 0 ? "Oldest waiting since today" : $"Oldest waiting {days}d";
    }

    /// <summary>
    /// The count under the queue title, from the rows actually on screen rather than the number the
    /// tile carries, so the two never disagree while the queue is reloading behind the author filter.
    /// </summary>
    public static string CountLine(IReadOnlyList<JournalQueueRowDto> rows, bool onReturned)
    {
        if (onReturned)
        {
            // An empty returned list gives no count line at all, leaving the empty title and note
            // to speak alone.
            return rows.Count == 0 ? string.Empty : Plural(rows.Count, "entry", "entries") + " waiting on staff to rewrite";
        }

        // Clients are counted by ClientId rather than by name, so two clients who share a name
        // still count as two; five entries across three clients reads "5 entries · 3 clients".
        return Plural(rows.Count, "entry", "entries") + " · " + Plural(rows.Select(r => r.ClientId).Distinct().Count(), "client", "clients");
    }

    /// <summary>
    /// The empty state names the two different reasons a queue is empty rather than using one
    /// sentence for both: nothing waiting at all, and a filter set to one author.
    /// Reading "Nothing to review" off a filtered-out list would send them looking for an entry
    /// that is sitting there under another author.
    /// </summary>
    public static string EmptyTitle(bool onReturned, string? author = null)
    {
        // A null author means the filter shows everyone; any author string, even an empty one,
        // takes the filtered wording.
        if (author is not null)
        {
            return onReturned ? "Nothing returned to " + author : "Nothing from " + author + " to review";
        }

        return onReturned ? "Nothing returned" : "Nothing to review";
    }

    public static string EmptyNote(bool onReturned, string? author = null)
    {
        if (author is not null)
        {
            return onReturned
                ? "Show every author to see the rest of the returned entries."
                : "Show every author to see the rest of the queue.";
        }

        return onReturned
            ? "Entries you send back with a note wait here until they are rewritten."
            : "Every journal entry from your teams is reviewed.";
    }

    /// <summary>The batch button names a count from the start, but never a zero one.</summary>
    public static string BatchLabel(int checkedCount) =>
        checkedCount > 0 ? $"Approve selected ({checkedCount})" : "Approve selected";

    /// <summary>“3d” is what the small column says; “Returned 3d” is the form for returned entries.</summary>
    public static string Age(DateTime since, DateTime today, bool onReturned)
    {
        // Clamped the same way as the card line, so a future Since never reaches AgeLabel as a
        // negative number.
        var age = JournalReviewRules.AgeLabel(Math.Max(0, (today.Date - since.Date).Days));
        return onReturned ? "Returned " + age : age;
    }

    /// <summary>Ten days or more in the queue counts as late.</summary>
    public static bool IsLate(DateTime since, DateTime today) =>
        (today.Date - since.Date).Days >= 10;

    /// <summary>
    /// The banner once entries are approved or returned. Naming the client (or saying how many) is
    /// what lets the line stand alone.
    /// </summary>
    public static string Flash(bool approved, IReadOnlyList<string> clients)
    {
        var verb = approved ? "Approved " : "Returned ";
        // One client names them; any other count, zero included, falls back to a number, so an
        // empty list reads "Returned 0 entries".
        return clients.Count == 1 ? verb + clients[0] + "'s entry" : verb + Plural(clients.Count, "entry", "entries");
    }

    public static string ApproveTitle(JournalReviewDetailDto x) =>
        x.TicksMilestone ? "Approving ticks the milestone on " + x.Client + "'s plan" : "Approve and move to the next entry";

    public static string ReturnTitle(string author, bool hasNote) =>
        hasNote ? "Send it back to " + author + " with your note" : "Write a note to return this entry";

    /// <summary>
    /// Status value that marks an entry as held back; RecordLine tests it before anything else, so
    /// a held entry never takes the reported-only line.
    /// </summary>
    private const int HeldStatus = 4;

    /// <summary>
    /// The line an entry carries when it is held back, or when an incident report was started from
    /// it; none otherwise.
    /// </summary>
    public static string? RecordLine(JournalReviewDetailDto x)
    {
        if (x.Status == HeldStatus)
        {
            return x.IncidentId.HasValue ? HeldLine : HeldPlainLine;
        }

        return x.IncidentId.HasValue ? ReportedLine : null;
    }

    /// <summary>The line shown once an entry is held back and its incident report has opened.</summary>
    public static string HeldFlash(string client) =>
        client + @"'s entry is held back. Finish the incident report, which has opened in the main window.";

    /// <summary>
    /// TrimEnd drops the trailing space the sentence leaves when the reason is empty.
    /// </summary>
    public static string HeldNotReported(string reason) =>
        (@"The entry is held back, but the incident report did not start. " + reason).TrimEnd();

    /// <summary>The calm note above the incident, in place of the approve boxes it removed.</summary>
    public static string HeldState(JournalReviewDetailDto x) =>
        (!x.IncidentId.HasValue ? HeldNoIncidentLine : HeldLine) + " Approve or return it only once the concern is dealt with.";

    /// <summary>When a returned entry came back is said with the same words a calendar card uses.</summary>
    public static string ReturnedLine(JournalReviewDetailDto x, DateTime today)
    {
        var days = (today.Date - x.Since.Date).Days;
        // Zero or fewer days reads as today, so a return stamped after today's date does not show
        // a negative count.
        var when = days <= 0 ? "today" : days == 1 ? "yesterday" : "on " + JournalReviewRules.DayStamp(x.Since, today);
        return $"Returned to {x.Author} {when}. It comes back to your queue when they rewrite it.";
    }

    public static string MilestonesDone(JournalReviewDetailDto x) =>
        $"{x.Milestones.Count(JournalReviewRules.MilestoneDone)} of {x.Milestones.Count}";

    public static string MarkersMet(JournalReviewDetailDto x)
    {
        var markers = x.MarkerGroups.SelectMany(g => g.Markers.Select(m => (m.Count, g.Target))).ToList();
        // Every marker is checked against its group's target, so a group of three markers counts
        // three times in the total.
        return $"{markers.Count(m => m.Count >= m.Target && m.Target > 0)} of {markers.Count}";
    }

    /// <summary>
    /// How one marker stands, in the word the pin carries: <c>met</c> runs to the target, <c>started</c>
    /// is some way along, and <c>none</c> has not been touched. A goal saved without a target never
    /// reads as met. <see cref="MarkerWord"/> is the same words typed out.
    /// </summary>
    public static string MarkerState(int count, int target) =>
        count >= target && target > 0 ? "met" : count <= 0 ? "none" : "started";

    public static string MarkerWord(string state) => state switch
    {
        "met" => "Met",
        "started" => "Started",
        _ => "Not started",
    };

    /// <summary>
    /// DateTime.MinValue counts as completed without a known date, so it reads "Completed" rather
    /// than stamping the year one.
    /// </summary>
    public static string MilestoneWord(JournalMilestoneDto m, DateTime today) =>
        m.Completed is { } done && done != DateTime.MinValue
            ? "Completed " + JournalReviewRules.DayStamp(done, today)
            : m.Completed is not null ? "Completed" : "Pending";

    /// <summary>
    /// The other entries shown beside this one, with how many there are; the pinned count is only
    /// added when some are pinned.
    /// </summary>
    public static string OtherEntriesTitle(JournalReviewDetailDto x)
    {
        var pinned = x.OtherEntries.Count(o => o.Pinned);
        return "Other entries on this goal · " + x.OtherEntries.Count + (pinned > 0 ? $" · {pinned} pinned" : string.Empty);
    }

    /// <summary>The whole day an entry was written: Monday 14 December 2026.</summary>
    public static string FullDay(DateTime when) => Raldalio.Client.Appointments.DrawerTimes.LongDate(when);

    /// <summary>The day, and the clock when the value carries one: Mon 14 Dec 2026 at 9:41am.</summary>
    public static string AtTheTime(DateTime when) =>
        when.ToString("ddd d MMM yyyy", NzCulture.Nz) + (Raldalio.Core.Time.NzStamp.HasTime(when) ? " at " + Raldalio.Core.Time.NzStamp.Clock(when) : string.Empty);

    /// <summary>An entry named by when it was written: On Mon 14 Dec 2026 at 9:41am.</summary>
    public static string OnTheTime(DateTime when) => "On " + AtTheTime(when);

    /// <summary>A count with its noun: 1 entry, 3 entries.</summary>
    public static string CountThe(int n, string noun) =>
        Plural(n, noun, noun.EndsWith('y') ? noun[..^1] + "ies" : noun + "s");

    /// <summary>Who approved an entry, when it is known.</summary>
    public static string ApprovedBy(string? manager) =>
        string.IsNullOrWhiteSpace(manager) ? "Approved" : "Approved by " + manager;

    /// <summary>The signals an entry carries, each once, blanks left out.</summary>
    public static IReadOnlyList<string> SignalsOn(IEnumerable<string>? keys) =>
        (keys ?? []).Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()).Distinct().ToList();

    /// <summary>
    /// The notes the entry was returned with, round by round, under a heading for each round; null
    /// when it was never returned with a note.
    /// </summary>
    public static IReadOnlyList<(string Heading, IReadOnlyList<string> Items)>? RulingNotes(JournalReviewDetailDto x)
    {
        var rulings = x.Thread
            .Where(m => m.IsReturn && !string.IsNullOrWhiteSpace(m.Text))
            .GroupBy(m => m.Round)
            .OrderBy(g => g.Key)
            .Select(g => ("Round " + g.Key + " · " + string.Join(", ", g.Select(m => m.Who).Distinct()),
                (IReadOnlyList<string>)g.Select(m => m.Text!).ToList()))
            .ToList();

        return rulings.Count == 0 ? null : rulings;
    }

    /// <summary>How far the entry has come: the rounds it has taken, and how often it went back.</summary>
    public static string RoundsTaken(int walked, int timesReturned) =>
        Plural(Math.Max(1, walked), "round", "rounds") + " taken"
        + (timesReturned <= 0 ? string.Empty : " · " + Raldalio.Core.JournalReviewRules.RoundsLabel(timesReturned, onReturnedTab: true).ToLowerInvariant());
}
