namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// Membership of one participant in one room.
/// </summary>
public class CommunityRoomMember
{
    /// <summary>
    /// Store key; a removed or banned member keeps the row, with RemovedUtc or IsBanned set.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The room and the participant this membership joins.
    /// </summary>
    public int RoomId { get; set; }
    public int ParticipantId { get; set; }

    /// <summary>
    /// The participant's role within the room.
    /// </summary>
    public CommunityRoomRole Role { get; set; } = CommunityRoomRole.Member;

    /// <summary>
    /// When the participant joined the room.
    /// </summary>
    public DateTime JoinedUtc { get; set; }
    /// <summary>
    /// Whether the participant pinned this room in their own list.
    /// </summary>
    public bool IsPinned { get; set; }

    /// <summary>
    /// What this participant hears about from this room.
    /// </summary>
    public CommunityNotificationLevel NotificationLevel { get; set; }
    /// <summary>
    /// Muted within the room, until MutedUntilUtc where a time is set.
    /// </summary>
    public bool IsMuted { get; set; }
    public DateTime? MutedUntilUtc { get; set; }
    /// <summary>
    /// Set when the participant leaves or is removed; the row stays.
    /// </summary>
    public DateTime? RemovedUtc { get; set; }
    /// <summary>
    /// Whether the participant is banned from this room.
    /// </summary>
    public bool IsBanned { get; set; }

    /// <summary>The latest message in this room this participant has read, used to count what is still unread for them.</summary>
    public long? LastReadMessageId { get; set; }

    /// <summary>Until when new-message notifications from this room are held back for this participant.</summary>
    public DateTime? NotifyMutedUntilUtc { get; set; }

    /// <summary>When this participant last looked at the room's pinned messages.</summary>
    public DateTime? PinnedSeenUtc { get; set; }
}
