using Raldalio.Core.Entities.Tenant.Plan;

namespace Raldalio.Core;

/// <summary>
/// Who must sign a plan off, as pure logic so it can be tested and the places a person can be
/// refused carry the same words.
///
/// <para>A plan needs review unless the rule is off, or the rule reviews only chosen positions
/// and the author holds none of them.</para>
/// </summary>
public static class PlanReviewRules
{
    /// <summary>
    /// Rank 10,000 is the administrator, and one at that rank cannot be reviewed by anybody else,
    /// because nobody else outranks it.
    /// </summary>
    public const int TopRank = 10000;

    /// <summary>
    /// The words when a plan is refused because there is nobody to review it.
    /// </summary>
    public const string NoReviewerRefusal =
        "Nobody in your organisation can review this plan. Ask an administrator.";

    /// <summary>
    /// The words when the plan is written at the highest rank and there is no other person at
    /// that rank to review it.
    /// </summary>
    public const string NoTopRankPeerRefusal =
        "This plan was written at the highest rank, so another person at that rank has to review " +
        "it, and there is nobody else. Ask an administrator to give a second person that position, " +
        "or to change whose plans are reviewed in Admin, Settings, MyPlan review.";

    /// <summary>
    /// Whether a plan is sent to somebody to review, on its author's position and the chosen positions.
    /// </summary>
    /// <param name="authorRoleId">
    /// The author's position within this plan's company, or <c>null</c> when this company holds
    /// none.
    /// </param>
    public static bool IsReviewed(PlanReviewMode mode, int? authorRoleId, IReadOnlySet<int> chosenRoleIds)
        => mode switch
        {
            PlanReviewMode.Nobody => false,
            PlanReviewMode.ChosenPositions => authorRoleId is { } id && chosenRoleIds.Contains(id),
            _ => true,
        };

    /// <summary>
    /// Whether a person may review somebody, as plain rules over facts the database already
    /// holds, so the rule can be tested without a database.
    ///
    /// <para>Somebody needs the key, or full access in its place, and must outrank the person who
    /// wrote the plan, so a plan cannot be approved by the person who wrote it.
    /// <see cref="TopRankPeerReviews"/> is the one way past the rank line.</para>
    /// </summary>
    public static bool MayReview(bool holdsKey, bool fullAccess, int reviewerRank, int authorRank)
        => (fullAccess || holdsKey) && (reviewerRank > authorRank || TopRankPeerReviews(reviewerRank, authorRank));

    /// <summary>
    /// Whether a person is at the highest rank, which is the administrator's 10,000.
    /// </summary>
    public static bool IsTopRank(int rank) => rank >= TopRank;

    /// <summary>
    /// Whether one highest-rank person may review another. The rule that lets only somebody above
    /// the writer approve a plan would otherwise make administration unreviewable. The exception is
    /// narrow on both sides: the writer must be at the highest rank and the reviewer must be too.
    /// </summary>
    public static bool TopRankPeerReviews(int reviewerRank, int authorRank)
        => IsTopRank(authorRank) && IsTopRank(reviewerRank);

    /// <summary>
    /// Whether any of the <paramref name="coveredRanks"/> outranks the author.
    /// </summary>
    public static bool MayReviewCovering(IEnumerable<int> coveredRanks, int authorRank)
        => coveredRanks.Any(r => r > authorRank);

    /// <summary>
    /// Whether a plan has a possible reviewer, which is what decides refusing it.
    ///
    /// <para>Any plan from below the top reviewer's rank has one. One at the highest rank has one
    /// only when another person at that rank can review it.</para>
    /// </summary>
    public static bool HasReviewer(int authorRank, int topReviewerRank, int otherTopRankReviewers = 0)
        => topReviewerRank > authorRank || (IsTopRank(authorRank) && otherTopRankReviewers > 0);

    /// <summary>
    /// The words for a plan nobody can review. The top-rank case names the way out.
    /// </summary>
    public static string NoReviewerWords(int authorRank)
        => IsTopRank(authorRank) ? NoTopRankPeerRefusal : NoReviewerRefusal;
}
