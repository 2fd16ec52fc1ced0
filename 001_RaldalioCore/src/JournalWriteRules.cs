using System;
using Raldalio.Core.Enums;

namespace Raldalio.Core;

/// <summary>
/// The myPlan journal's write rules - what may be saved and which save is the one correction -
/// held server-side so the UI no longer owns them.
/// </summary>
/// <remarks>
/// Pure, so they can be tested without the database around them.
/// </remarks>
public static class JournalWriteRules
{
    /// <summary>The longest an entry's text may be, in characters.</summary>
    public const int MaxContentLength = 8000;

    /// <summary>The message shown when a type change lets an entry's milestone go.</summary>
    public const string MilestoneLetGo =
        "Only a Celebration holds a milestone for review. " +
        "As another type, the entry no longer ticks it when it is approved.";

    /// <summary>What the service will hold.</summary>
    public static bool IsWritable(MyPlanJournalEntryType type) =>
        type is MyPlanJournalEntryType.Progress or MyPlanJournalEntryType.Barrier
            or MyPlanJournalEntryType.Reflection or MyPlanJournalEntryType.Celebration;

    /// <summary>
    /// The one correction: an entry its own writer wrote, still a draft or pending review.
    /// </summary>
    public static bool CanEdit(int authorId, int writerId, int reviewStatus) =>
        authorId == writerId && reviewStatus is JournalReviewRules.Draft or JournalReviewRules.PendingReview;

    /// <summary>
    /// Resubmitting: only the entry's own writer, and only after it was returned for rounds.
    /// </summary>
    public static bool CanResubmit(int authorId, int writerId, int reviewStatus) =>
        authorId == writerId && reviewStatus == JournalReviewRules.Returned;

    /// <summary>
    /// When the entry says it happened: the writer's claimed time when it is no more than
    /// <see cref="ClockSkew"/> ahead of now and no more than <see cref="HeldAtMost"/> behind,
    /// otherwise now.
    /// </summary>
    public static DateTime WrittenAt(DateTime? claimedNz, DateTime nowNz)
    {
        // Both ends are inclusive. With now at 10:00, a claim of 10:05 is kept and 10:06 becomes
        // now. A claim 31 days back also becomes now. No claim gives now as well.
        if (claimedNz is { } claimed && claimed <= nowNz + ClockSkew && claimed >= nowNz - HeldAtMost)
        {
            return claimed;
        }
        return nowNz;
    }

    /// <summary>
    /// An entry's received time, when it came at least <see cref="SentLaterFrom"/> after it was
    /// written; otherwise null.
    /// </summary>
    public static DateTime? SentLater(DateTime writtenNz, DateTime? receivedNz)
    {
        // Exactly 15 minutes after writing counts as sent later. A received time earlier than the
        // written time gives a negative gap and null.
        return receivedNz is { } received && received - writtenNz >= SentLaterFrom
            ? received
            : null;
    }

    /// <summary>The sent part of a line: "sent at 9:41", or "sent Sat 4 May at 9:41" when the day differs from the written one.</summary>
    public static string SentWhen(DateTime writtenNz, DateTime sentNz) =>
        sentNz.Date == writtenNz.Date
            ? "sent at " + Time.NzStamp.Clock(sentNz)
            : "sent " + Day(sentNz) + " at " + Time.NzStamp.Clock(sentNz);

    /// <summary>A line saying when an entry was written and sent, leaving out the second day when it is the same.</summary>
    public static string WrittenAndSent(DateTime writtenNz, DateTime sentNz) =>
        (Time.NzStamp.HasTime(writtenNz)
            ? sentNz.Date == writtenNz.Date
                ? "Written at " + Time.NzStamp.Clock(writtenNz)
                : "Written " + Day(writtenNz) + " at " + Time.NzStamp.Clock(writtenNz)
            : "Written " + Day(writtenNz)) + ", " + SentWhen(writtenNz, sentNz);

    /// <summary>
    /// Days are formatted in the NZ culture here, whereas DayLabel uses the invariant culture, so
    /// the two labels can differ in wording.
    /// </summary>
    private static string Day(DateTime value) =>
        value.ToString("ddd d MMM", NzCulture.Nz);

    /// <summary>How far ahead of the server's clock a claimed time may be and still be kept.</summary>
    public static readonly TimeSpan ClockSkew = TimeSpan.FromMinutes(5);

    /// <summary>How far behind the server's clock a claimed time may be and still be kept.</summary>
    public static readonly TimeSpan HeldAtMost = TimeSpan.FromDays(30);

    /// <summary>
    /// From which gap between writing and receiving an entry's arrival is worth naming.
    /// </summary>
    public static readonly TimeSpan SentLaterFrom = TimeSpan.FromMinutes(15);

    /// <summary>
    /// The first refusal a save meets, or null when there is none: the type, the text, one link
    /// kind at most, the one-milestone rule, with the wording to show.
    /// </summary>
    public static string? Refusal(MyPlanJournalEntryType type, string content, int? markerId, int? milestoneId)
    {
        // The checks run in this order and only the first refusal is shown. A Mood entry with
        // empty text is refused for its type, not its text.
        if (!IsWritable(type))
        {
            return "Choose Progress, Barrier, Reflection or Celebration.";
        }
        if (string.IsNullOrWhiteSpace(content))
        {
            return "Write what happened.";
        }
        // This counts UTF-16 characters, so an emoji may count as two.
        if (content.Length > MaxContentLength)
        {
            return $"The entry is {content.Length} characters. It can be {MaxContentLength} at most.";
        }
        // This comes before the milestone rule: a non-Celebration with both links is told about
        // the two links first.
        if (markerId != null && milestoneId != null)
        {
            return "An entry ties to a progress marker or a milestone, not both.";
        }
        // A milestone is a Celebration's: say so rather than let the link drop quietly.
        if (milestoneId != null && type != MyPlanJournalEntryType.Celebration)
        {
            return "Only a Celebration ticks a milestone.";
        }
        return null;
    }

    /// <summary>
    /// Which milestone an entry still names after its type changes to <paramref name="newType"/>:
    /// a Celebration still ticks, so the link stands; any other type was never able to tick it, so
    /// the link goes.
    /// </summary>
    public static int? MilestoneAfterTypeChange(MyPlanJournalEntryType newType, int? milestoneId) =>
        newType == MyPlanJournalEntryType.Celebration ? milestoneId : null;

    /// <summary>
    /// Whether the type now chosen would let go of the milestone the entry names.
    /// </summary>
    public static bool LetsMilestoneGo(bool namesMilestone, MyPlanJournalEntryType? typeNow) =>
        namesMilestone && typeNow is { } type && MilestoneAfterTypeChange(type, 0) == null;
}
