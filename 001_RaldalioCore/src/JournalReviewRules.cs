using Raldalio.Core.Enums;

namespace Raldalio.Core;

/// <summary>
/// The review inbox's own words and shapes. Pure, so the same words can be shown here and
/// asserted by a test.
/// </summary>
public static class JournalReviewRules
{
    /// <summary>The review status values a journal entry carries.</summary>
    public const int Draft = 0;
    /// <summary>
    /// These values are stored, so changing a number reinterprets existing entries.
    /// </summary>
    public const int PendingReview = 1;
    public const int Returned = 2;
    public const int Approved = 3;

    /// <summary>An entry a reviewer has held back from the client and their family.</summary>
    public const int HeldBack = 4;

    /// <summary>An entry waiting on review: the feed's name for <see cref="PendingReview"/>.</summary>
    public const int UnderReview = PendingReview;

    /// <summary>How many days a pending entry waits before it counts as late.</summary>
    public const int LateAfterDays = 10;

    /// <summary>The entries a reviewer can act on. A feeling is not something to sign off.</summary>
    public static bool IsReviewable(MyPlanJournalEntryType type) =>
        type != MyPlanJournalEntryType.Reflection && type != MyPlanJournalEntryType.PersonsVoice;

    /// <summary>
    /// Approve's gate: an entry pending review or returned - or, when the reviewer asked to
    /// release a held one, a held-back one too.
    /// </summary>
    public static bool CanApprove(int status, bool releaseHeld = false) =>
        status is PendingReview or Returned || (releaseHeld && status == HeldBack);

    /// <summary>
    /// Return's gate: an entry pending review - or, when the reviewer asked to release a held one,
    /// a held-back one too.
    /// </summary>
    public static bool CanReturn(int status, bool releaseHeld = false) =>
        status is PendingReview || (releaseHeld && status == HeldBack);

    /// <summary>Hold back's gate: an entry pending review, returned or approved, not a draft or one already held back.</summary>
    public static bool CanHoldBack(int status) =>
        status is PendingReview or Returned or Approved;

    /// <summary>A milestone counts as done once it carries the date it was completed.</summary>
    public static bool MilestoneDone(IDoneMilestone milestone) => milestone.Completed is not null;

    /// <summary>
    /// Only a Celebration ticks its named milestone when approved. For any other type the milestone
    /// was dropped when the entry was saved, so there is nothing to promise.
    /// </summary>
    public static bool ApprovalTicksMilestone(MyPlanJournalEntryType type, int? milestoneId) =>
        type == MyPlanJournalEntryType.Celebration && milestoneId != null;

    /// <summary>
    /// The row's status word. <paramref name="readerReviews"/> words pending as something the
    /// reader reviews; otherwise pending reads bare.
    /// </summary>
    public static string StatusWord(int status, bool readerReviews) => status switch
    {
        PendingReview => readerReviews ? "Waiting on your review" : "Waiting on review",
        Returned => "Returned",
        Approved => "Approved",
        HeldBack => "Held back",
        _ => "Draft",
    };

    /// <summary>How long a pending entry has waited: "today", or "4d". The caller decides it is late.</summary>
    public static string AgeLabel(int days) => days <= 0 ? "today" : days + "d";

    /// <summary>
    /// A row's round badge, or empty when the entry was never returned. On the returned tab it
    /// says "Returned once", then "Returned 2 times"; elsewhere it numbers the round the next save
    /// opens.
    /// </summary>
    public static string RoundsLabel(int timesReturned, bool onReturnedTab) =>
        timesReturned <= 0
            ? string.Empty
            : onReturnedTab
                ? timesReturned == 1 ? "Returned once" : "Returned " + timesReturned + " times"
                : "Round " + (timesReturned + 1);

    /// <summary>The word an entry's history says a review left.</summary>
    public static string ActWord(PlanJournalFeedbackType type) => type switch
    {
        PlanJournalFeedbackType.Returned => "Returned",
        PlanJournalFeedbackType.Resubmitted => "Rewrote",
        PlanJournalFeedbackType.Edited => "Edited in a supervision",
        PlanJournalFeedbackType.HeldBack => "Held back and reported",
        _ => "Approved",
    };

    /// <summary>
    /// The line an entry's history shows about its hold-back: still held back, or no longer.
    /// </summary>
    public static string IncidentFromLine(bool heldBack) =>
        heldBack
            ? "Held back from the client and their family."
            : "No longer held back. A reviewer has approved or returned it since.";

    /// <summary>
    /// The queue an entry's latest action left it in (<paramref name="before"/> is that action):
    /// Returned, Held back, or otherwise Pending review.
    /// </summary>
    public static int StatusBefore(PlanJournalFeedbackType? before) => before switch
    {
        PlanJournalFeedbackType.Returned => Returned,
        PlanJournalFeedbackType.HeldBack => HeldBack,
        _ => PendingReview,
    };

    /// <summary>When: "Today", "Yesterday", or the weekday and date.</summary>
    public static string DayLabel(System.DateTime when, System.DateTime today)
    {
        // The difference is in calendar days, with the times dropped. A future date gives a
        // negative value and falls to the weekday form, as do dates 2 or more days back.
        return (today.Date - when.Date).Days switch
        {
            0 => "Today",
            1 => "Yesterday",
            _ => when.ToString("ddd d MMM", System.Globalization.CultureInfo.InvariantCulture),
        };
    }

    /// <summary>
    /// A date line's stamp: the day label, with the clock time after a comma when the value
    /// carries one.
    /// </summary>
    public static string DayStamp(System.DateTime when, System.DateTime today) =>
        Time.NzStamp.HasTime(when) ? DayLabel(when, today) + ", " + Time.NzStamp.Clock(when)
            : DayLabel(when, today);

    /// <summary>The heading over a row's thread: one round if the entry was never returned.</summary>
    public static string ThreadTitle(int timesReturned)
    {
        // Zero or a negative count of returns still reads as "1 round". Three returns read "3
        // rounds", though RoundsLabel calls the next save "Round 4".
        int rounds = System.Math.Max(1, timesReturned);
        return "Review thread · " + rounds + (rounds > 1 ? " rounds" : " round");
    }
}
