namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// One step in the review of payment details or a service claim: what
/// happened, who did it and when.
/// </summary>
public class PaymentReviewEvent
{
    public int Id { get; set; }
    /// <summary>
    /// A review event belongs to payment details or to a service claim, so at most one of these ids
    /// is expected.
    /// </summary>
    public int? PaymentInformationId { get; set; }
    public int? ServiceClaimId { get; set; }
    public PaymentReviewEventKind Kind { get; set; }
    public int? ActorUserId { get; set; }
    public DateTime OccurredAt { get; set; }
    public string? Reason { get; set; }
    public string? ChecksAsserted { get; set; }
}
