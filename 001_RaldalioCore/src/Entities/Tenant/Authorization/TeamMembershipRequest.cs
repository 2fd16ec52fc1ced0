/*
 * A request, pending by default, to apply an action to one user's membership of a team. It records
 * who asked, whom it is routed to for review, and the reviewer's outcome and notes.
 */
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Authorization;

public class TeamMembershipRequest
{
    public Guid Id { get; set; }
    public int TeamId { get; set; }
    public int UserId { get; set; }
    public RequestAction Action { get; set; }
    public RequestStatus Status { get; set; } = RequestStatus.Pending;
    public string? Reason { get; set; }
    public int RequestedByUserId { get; set; }
    public DateTime RequestedAt { get; set; }
    public int RoutedToUserId { get; set; }
    /// <summary>
    /// The reviewer fields are nullable so they can stay empty until a review happens.
    /// </summary>
    public int? ReviewedByUserId { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ReviewNotes { get; set; }
    /// <summary>
    /// Optional text, separate from the requester's reason and the reviewer's notes.
    /// </summary>
    public string? WarningMessage { get; set; }
    public Guid? BulkRequestId { get; set; }  // optional shared id across a batch

    // Navigation properties
    public virtual Team Team { get; set; } = null!;
    public virtual User User { get; set; } = null!;
    public virtual User RequestedBy { get; set; } = null!;
    public virtual User RoutedTo { get; set; } = null!;
    public virtual User? ReviewedBy { get; set; }
}
