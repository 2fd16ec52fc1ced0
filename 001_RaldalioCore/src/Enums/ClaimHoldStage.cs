namespace Raldalio.Core.Enums;

/// <summary>Where a claim was when it was put on hold.</summary>
public enum ClaimHoldStage
{
    Unknown,
    BeforeReview,
    Reviewer,
    PaymentQueue,
    Migrated = 4,
    SentBack = 5,
    SentBackByPayments = 6,
    None = Unknown,
}
