/*
 * Checks two review tests on claims. Held-for-review and in-review agree on PendingReview but
 * differ on Returned.
 */
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Tests.Core;

public class ClaimRulesTests
{
    /// <summary>
    /// Returned counts as held even though it is not in review, so a claim sent back stays held.
    /// </summary>
    [Theory]
    [InlineData(ClaimReviewStatus.None, false)]
    [InlineData(ClaimReviewStatus.PendingReview, true)]
    [InlineData(ClaimReviewStatus.Returned, true)]
    [InlineData(ClaimReviewStatus.Approved, false)]
    public void HeldForReview_is_pending_or_returned(ClaimReviewStatus review, bool held)
    {
        Assert.Equal(held, ClaimRules.HeldForReview(review));
    }

    [Theory]
    [InlineData(ClaimReviewStatus.PendingReview, true)]
    [InlineData(ClaimReviewStatus.AwaitingFinance, true)]
    [InlineData(ClaimReviewStatus.Returned, false)]
    public void InReview_is_with_a_reviewer_or_finance(ClaimReviewStatus review, bool inReview)
    {
        Assert.Equal(inReview, ClaimRoutingRules.InReview(review));
    }
}
