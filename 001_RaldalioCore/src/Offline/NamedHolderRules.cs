namespace Raldalio.Core.Offline;

/// <summary>
/// A named-holder approval and the review date written on it. Every reader
/// uses this one test for «an approval in force» (0112).
///
/// In force means approved and NOT ended, with the review date not yet passed.
/// </summary>
public static class NamedHolderRules
{
    /// <summary>
    /// How many months ahead of today a review date may be set.
    /// </summary>
    public const int ReviewMonths = 3;

    /// <summary>
    /// How long a reason may run. Both dialogues share it, so their two limits
    /// agree.
    /// </summary>
    public const int ReasonMax = 500;

    /// <summary>
    /// Only the date parts are compared, so a review dated today is still in force for all of
    /// today.
    /// </summary>
    public static bool InForce(DateTime? approvedAt, DateTime? endedAt,
        DateTime reviewBy, DateTime nzToday)
        => approvedAt is not null && endedAt is null && reviewBy.Date >= nzToday.Date;

    /// <summary>
    /// Whether a review date may be saved. It must be later than today, and no
    /// later than <see cref="ReviewMonths"/> months on.
    /// </summary>
    public static bool ReviewDateAllowed(DateTime reviewBy, DateTime nzToday)
        => reviewBy.Date > nzToday.Date
            && reviewBy.Date <= nzToday.Date.AddMonths(ReviewMonths);

    /// <summary>
    /// The review date a fresh approval opens with: three months from today, the
    /// same span the ceiling allows.
    /// </summary>
    public static DateTime DefaultReviewBy(DateTime nzToday)
        => nzToday.Date.AddMonths(ReviewMonths);
}
