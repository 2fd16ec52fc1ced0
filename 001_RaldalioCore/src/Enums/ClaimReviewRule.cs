namespace Raldalio.Core.Enums;

/// <summary>Which claims to a payee are reviewed before payment.</summary>
public enum ClaimReviewRule
{
    OverLimit,
    EveryClaim,
    NoFurtherReview,
}
