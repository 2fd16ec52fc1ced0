namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One message between the two participants of a direct chat.
///
/// <para>
/// Kept as its own row rather than reusing <see cref="CommunityMessage"/> and just pointing it at
/// a peer instead of a room: a room message has to be visible to everyone currently in that
/// room, which is exactly the opposite of what a direct message is for.
/// </para>
/// </summary>
public class CommunityDirectMessage
{
    /// <summary>
    /// Store key; a long, since messages are written far more often than chats.
    /// </summary>
    public long Id { get; set; }
    /// <summary>
    /// The chat this message belongs to; the one who reads it is the other participant of that
    /// chat.
    /// </summary>
    public int ChatId { get; set; }
    public int SenderParticipantId { get; set; }
    public DateTime SentUtc { get; set; }
    /// <summary>
    /// When the other participant read this message. Null while still unread.
    /// </summary>
    public DateTime? ReadUtc { get; set; }
    /// <summary>Set only when the sender deleted it themselves.</summary>
    public DateTime? DeletedByAuthorUtc { get; set; }
    /// <summary>Set once the author edits it after sending, never cleared again.</summary>
    public DateTime? EditedUtc { get; set; }
    /// <summary>
    /// The earlier message this one answers, or null for a message that answers none.
    /// </summary>
    public long? ReplyToMessageId { get; set; }
    /// <summary>Whether the message has been pinned in the chat.</summary>
    public bool IsPinned { get; set; }
    /// <summary>When it was last pinned.</summary>
    public DateTime? PinnedUtc { get; set; }
    /// <summary>
    /// The message text as the sender wrote it or last edited it.
    /// </summary>
    public string Body { get; set; } = string.Empty;
}
