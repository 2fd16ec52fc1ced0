/*
 * Full view of one transport card request: who raised it, the fields from the submission form, its
 * status, and who approved and fulfilled it and when. It has no validation attributes, so its
 * values are only what the code that fills it sets.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.TransportCardRequests;

public class TransportCardRequestDetailDto
{
    public int Id { get; set; }
    public int RequestedByUserId { get; set; }
    public string RequestedByUserName { get; set; } = string.Empty;
    public DateTime RequestDate { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string SupervisorName { get; set; } = string.Empty;
    public string SupervisorEmail { get; set; } = string.Empty;
    public string WorkEmail { get; set; } = string.Empty;
    public string ClientName { get; set; } = string.Empty;
    public string ReasonForRequest { get; set; } = string.Empty;
    public string AcknowledgmentName { get; set; } = string.Empty;
    public bool AcknowledgedDisclaimer { get; set; }
    public DateTime? AcknowledgedAt { get; set; }
    /// <summary>
    /// Status holds the enum value and StatusDisplay is separate text, so the two must be filled
    /// together to agree.
    /// </summary>
    public TransportCardRequestStatus Status { get; set; }
    public string StatusDisplay { get; set; } = string.Empty;
    public string? AssignedCardNumber { get; set; }
    /// <summary>
    /// The approval and fulfilment times and users are nullable, so each may be empty.
    /// </summary>
    public DateTime? ApprovedAt { get; set; }
    public int? ApprovedByUserId { get; set; }
    public string? ApprovedByUserName { get; set; }
    public DateTime? FulfilledAt { get; set; }
    public int? FulfilledByUserId { get; set; }
    public string? FulfilledByUserName { get; set; }
    public string? AdminNotes { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }
}
