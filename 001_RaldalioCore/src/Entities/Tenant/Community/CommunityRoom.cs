namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One room in this tenant's community, with its settings kept as proper fields.
/// </summary>
public class CommunityRoom
{
    /// <summary>
    /// Store key; members, messages, join requests and host changes point at a room by this number.
    /// </summary>
    public int Id { get; set; }

    /// <summary>Which audience this room is for. Fixed at creation.</summary>
    public CommunityRoomAudience Audience { get; set; }

    /// <summary>Whether the room is active, paused or closed.</summary>
    public CommunityRoomStatus Status { get; set; } = CommunityRoomStatus.Active;

    /// <summary>Who may post in the room.</summary>
    public CommunityPostMode PostMode { get; set; }
    /// <summary>
    /// Who can find the room; this is separate from RequireJoinApproval, which decides whether
    /// joining needs a yes.
    /// </summary>
    public CommunityRoomVisibility Visibility { get; set; }

    /// <summary>Defaults to approval required.</summary>
    public bool RequireJoinApproval { get; set; } = true;

    /// <summary>
    /// The participant hosting the room; it changes only through an approved host change request.
    /// </summary>
    public int HostParticipantId { get; set; }

    /// <summary>How many seconds a participant must wait between messages - 0 means off.</summary>
    public int SlowModeSeconds { get; set; }
    /// <summary>
    /// Links are off unless turned on; images are on unless turned off.
    /// </summary>
    public bool AllowLinks { get; set; }
    public bool AllowImages { get; set; } = true;
    /// <summary>
    /// The room's own rules text, or null when none have been written.
    /// </summary>
    public string? Rules { get; set; }

    /// <summary>
    /// Why this room was paused. Null while the room is active.
    /// </summary>
    public string? PauseReason { get; set; }

    /// <summary>Who paused this room, recorded alongside <see cref="PauseReason"/>.</summary>
    public int? PausedByUserId { get; set; }

    /// <summary>When the room was paused; null while it is not.</summary>
    public DateTime? PausedUtc { get; set; }

    /// <summary>Set once the room has been closed.</summary>
    public DateTime? ClosedUtc { get; set; }
    /// <summary>
    /// Set together with ClosedUtc when the room is closed.
    /// </summary>
    public int? ClosedByUserId { get; set; }

    /// <summary>The staff member who approved this room, when one did.</summary>
    public int? ApprovedByUserId { get; set; }
    /// <summary>
    /// When the room was approved, alongside ApprovedByUserId.
    /// </summary>
    public DateTime? ApprovedUtc { get; set; }

    /// <summary>
    /// Audit and soft-delete columns; a deleted room stays as a row with IsDeleted set.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime? DeletedAt { get; set; }
    public int? DeletedBy { get; set; }

    /// <summary>
    /// The room's name, as it is listed.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Free-text description, left empty unless someone fills it in.
    /// </summary>
    public string? Description { get; set; }
}
