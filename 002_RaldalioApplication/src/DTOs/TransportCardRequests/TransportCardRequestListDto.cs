/*
 * A summary row for a list of transport card requests: a subset of the detail fields, with the
 * requester as a single name and the status both as an enum and as display text.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.TransportCardRequests;

public class TransportCardRequestListDto
{
    public int Id { get; set; }
    public string RequesterName { get; set; } = string.Empty;
    public DateTime RequestDate { get; set; }
    public string SupervisorName { get; set; } = string.Empty;
    public string ClientName { get; set; } = string.Empty;
    public TransportCardRequestStatus Status { get; set; }
    public string StatusDisplay { get; set; } = string.Empty;
    public string? AssignedCardNumber { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ApprovedAt { get; set; }
}
