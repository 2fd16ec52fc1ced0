namespace Raldalio.Core.Enums;

/// <summary>Which claims to a payee are reviewed before payment; EveryClaim, the default rule, is 0.</summary>
public enum ClaimReviewRule
{
    EveryClaim,
    OverLimit,
    NoFurtherReview,
    LimitThreshold = OverLimit,
    RandomOnly = 3,
    AllClaims = EveryClaim,
    Unlimited = NoFurtherReview,
    AboveLimit = OverLimit,
    MoreThan = OverLimit,
    LetEverythingThrough = NoFurtherReview,
}
