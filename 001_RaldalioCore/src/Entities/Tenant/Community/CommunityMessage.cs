namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One message in a room of this tenant's own community.
///
/// Kept as its own table rather than nested under <see cref="CommunityRoom"/> - a room message
/// added later is a write of its own, not a change to the room.
/// </summary>
public class CommunityMessage
{
    /// <summary>
    /// Store key; mentions, reactions and reports point at a room message by this long number.
    /// </summary>
    public long Id { get; set; }
    /// <summary>
    /// The room the message was sent in, and so who can see it.
    /// </summary>
    public int RoomId { get; set; }
    public int SenderParticipantId { get; set; }
    /// <summary>
    /// When it was sent; EditedUtc marks any later change.
    /// </summary>
    public DateTime SentUtc { get; set; }
    /// <summary>
    /// Set once the sender has edited this message after sending, never cleared again.
    /// </summary>
    public DateTime? EditedUtc { get; set; }
    /// <summary>
    /// The earlier message in the room this one answers, or null.
    /// </summary>
    public long? ReplyToMessageId { get; set; }
    /// <summary>Whether this message is pinned in its room.</summary>
    public bool IsPinned { get; set; }

    /// <summary>When it was last pinned.</summary>
    public DateTime? PinnedUtc { get; set; }

    /// <summary>
    /// Whether this message has been flagged for safeguarding review.
    /// </summary>
    public bool IsSafeguardingFlag { get; set; }
    /// <summary>
    /// The message text, as it was last written or edited.
    /// </summary>
    public string Body { get; set; } = string.Empty;

    /// <summary>
    /// The checker's or a staff member's decision on the message; reactions are kept apart so they
    /// never change it.
    /// </summary>
    public CommunityMessageStatus Status { get; set; }

    /// <summary>
    /// The reason given for the message's current status, where one was given; null otherwise.
    /// </summary>
    public string? StatusReason { get; set; }

    /// <summary>
    /// The staff member who made the most recent status change, or null when it was automatic
    /// checker output rather than anyone's doing.
    /// </summary>
    public int? StatusChangedByUserId { get; set; }
    /// <summary>
    /// When the latest status change was made; a null StatusChangedByUserId alongside it means the
    /// checker made it.
    /// </summary>
    public DateTime? StatusChangedUtc { get; set; }
}
