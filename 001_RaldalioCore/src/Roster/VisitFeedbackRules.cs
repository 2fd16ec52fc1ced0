using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Roster;

/// <summary>
/// How a client (or their representative) tells the provider how a shift went.
///
/// Three things a client can say about a shift:
/// - <b>a rating</b> from five faces, <see cref="VisitFeedbackRules.Lowest"/> to
///   <see cref="VisitFeedbackRules.Highest"/>; two and below is flagged
///   (<see cref="VisitFeedbackRules.LowAtOrBelow"/>);
/// - <b>that the worker did not come</b>, which is flagged on its own, because that is a no-show;
/// - <b>why</b>, when the rating is low.
///
/// The rating door opens when the shift ends. The no-show door opens a few minutes after the
/// shift starts. Both close <see cref="VisitFeedbackRules.OpenDays"/> days after it ends.
/// </summary>
public static class VisitFeedbackRules
{
    /// <summary>Five faces, worst first. The stored value is the number.</summary>
    public static readonly IReadOnlyList<string> Faces = ["Very bad", "Bad", "Okay", "Good", "Very good"];

    /// <summary>
    /// Stored ratings run from Lowest to Highest, and Faces is read at rating minus one, so 1 is
    /// "Very bad" and 5 is "Very good".
    /// </summary>
    public const int Lowest = 1;
    public const int Highest = 5;

    /// <summary>Two and below (Very bad, Bad) is LOW.</summary>
    public const int LowAtOrBelow = 2;

    /// <summary>How many days after a shift ends a client can still say anything about it.</summary>
    public const int OpenDays = 7;

    /// <summary>The longest comment a client can leave.</summary>
    public const int CommentMaxLength = 1000;

    public const int LegacyUp = 4;
    public const int LegacyDown = 2;

    /// <summary>What the client's own fields and the emails to the provider say when the worker
    /// did not come.</summary>
    public const string NoShowWords = "They did not come";

    /// <summary>Why the client can give; none of them pick a person to blame.</summary>
    public static readonly IReadOnlyList<(VisitFeedbackReason Reason, string Words)> Reasons =
    [
        (VisitFeedbackReason.Late, "They were late or left early"),
        (VisitFeedbackReason.PlanNotDone, "We did not do what was planned"),
        (VisitFeedbackReason.NotRespected, "I did not feel respected"),
        (VisitFeedbackReason.NotSafe, "I did not feel safe"),
        (VisitFeedbackReason.Other, "Something else"),
    ];

    /// <summary>
    /// Both ends are included: 1 and 5 pass, while 0 and 6 fail.
    /// </summary>
    public static bool Valid(int rating) => rating is >= Lowest and <= Highest;

    /// <summary>
    /// A null rating becomes -1, so it fails Valid and gives the empty string. The ! is reached
    /// only after Valid passed. For example, 3 gives Faces[2], "Okay".
    /// </summary>
    public static string Words(int? rating) => Valid(rating ?? -1) ? Faces[rating!.Value - 1] : "";

    /// <summary>
    /// Whether a rating is LOW - a 2 (Bad) or a 1 (Very bad).
    /// </summary>
    public static bool Low(int? rating) => rating is >= Lowest and <= LowAtOrBelow;

    /// <summary>
    /// Whether the client's answer goes to the people who run the service: a no-show, or a low
    /// rating.
    /// </summary>
    public static bool ToManagers(int? rating, bool noShow) => noShow || Low(rating);

    /// <summary>What the reasons the client ticked mean, one line each, for the record and the
    /// email.</summary>
    public static IReadOnlyList<string> ReasonWords(VisitFeedbackReason reasons) =>
        Reasons.Where(r => reasons.HasFlag(r.Reason)).Select(r => r.Words).ToList();

    /// <summary>Whether the rating door is open: the shift has finished, less than
    /// <see cref="OpenDays"/> days ago.</summary>
    public static bool RatingOpen(DateTime end, DateTime now) =>
        now >= end && now < end.AddDays(OpenDays);

    /// <summary>
    /// Whether the no-show door is open. It opens <c>missedMinutes</c> after the shift STARTS, and
    /// closes <see cref="OpenDays"/> days after it ends.
    /// </summary>
    public static bool NoShowOpen(DateTime start, DateTime end, int missedMinutes, DateTime now) =>
        now >= start.AddMinutes(Math.Max(0, missedMinutes)) && now < end.AddDays(OpenDays);

    /// <summary>How long after a shift ends its home is still asked about it.</summary>
    public static readonly TimeSpan HomeAskFor = TimeSpan.FromHours(1);

    /// <summary>
    /// Whether the home still has to be asked about a shift: within <see cref="HomeAskFor"/> of its
    /// end, and before another shift has begun.
    /// </summary>
    public static bool StillAsked(DateTime start, DateTime end,
        IEnumerable<DateTime> otherStarts, DateTime now) =>
        now < end + HomeAskFor && !otherStarts.Any(s => s > start && s <= now);

    /// <summary>Whether a client may say anything about this shift: either door.</summary>
    public static bool Open(DateTime start, DateTime end, int missedMinutes, DateTime now) =>
        RatingOpen(end, now) || NoShowOpen(start, end, missedMinutes, now);

    /// <summary>
    /// What is wrong with what the client has said, or null: one face or a no-show, never both and
    /// never neither, said while its door is open, with a comment that is not too long.
    /// </summary>
    public static string? Problem(int? rating, bool noShow, string? comment,
        DateTime start, DateTime end, int missedMinutes, DateTime now)
    {
        // The shape of the answer is checked before the doors, so a timing message only ever goes
        // to a choice that is already well formed.
        if (noShow && rating is not null) return "Choose a face, or that they did not come, not both.";
        if (!noShow && rating is null) return "Choose how the shift went.";
        if (rating is { } r && !Valid(r)) return "Choose one of the five faces.";
        // With a start of 09:00 and missedMinutes of 15, a no-show at 09:10 is too soon. Before
        // 09:00 the shift has not started, and from end plus 7 days it is too late.
        if (noShow && !NoShowOpen(start, end, missedMinutes, now))
            return now < start
                ? "This shift has not started yet."
                : now < end.AddDays(OpenDays)
                    ? "It is too soon to say they did not come. Give them a little longer."
                    : $"This shift was more than {OpenDays} days ago.";
        // The rating door is open from exactly the end and closed from exactly the end plus 7
        // days.
        if (!noShow && !RatingOpen(end, now))
            return now < end
                ? "You can say how it went once the shift has finished."
                : $"This shift was more than {OpenDays} days ago.";
        // The length is measured after trimming, so surrounding whitespace does not count. A null
        // comment counts as 0 and passes.
        return (comment?.Trim().Length ?? 0) <= CommentMaxLength ? null
            : $"Keep it to {CommentMaxLength} characters.";
    }
}
