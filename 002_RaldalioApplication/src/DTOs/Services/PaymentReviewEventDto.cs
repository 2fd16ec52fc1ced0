namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// One register event, with the kind in stable form and the words beside it: what the
/// status panel and the audit view print next to who and when.
/// </summary>
public class PaymentReviewEventDto
{
    /// <summary>
    /// Kind is stable for code to test; KindDisplay is the wording shown to people.
    /// </summary>
    public int Id { get; set; }
    public string Kind { get; set; } = string.Empty;
    public string KindDisplay { get; set; } = string.Empty;
    /// <summary>
    /// Null when the event had no named actor.
    /// </summary>
    public string? ActorName { get; set; }
    public DateTime OccurredAt { get; set; }
    public string? Reason { get; set; }
    /// <summary>
    /// Why: the fact kind carries, with <c>;</c> rather than <c>, </c> kept apart in the
    /// line, because a check's own text commonly holds a comma.
    /// </summary>
    public string? ChecksAsserted { get; set; }
}
