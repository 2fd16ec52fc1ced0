/*
 * A review decision: Approve carries the outcome, with optional admin notes of up to 1000
 * characters.
 */
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.TransportCardRequests;

public class ReviewTransportCardRequestRequest
{
    public bool Approve { get; set; }

    [StringLength(1000)]
    public string? AdminNotes { get; set; }
}
