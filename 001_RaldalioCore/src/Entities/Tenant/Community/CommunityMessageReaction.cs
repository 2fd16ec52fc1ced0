namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One person's reaction (an emoji) to a room message.
///
/// Kept apart from <see cref="CommunityMessage.Status"/>/<see cref="CommunityMessage.StatusReason"/> so
/// nothing about who reacted to a message changes what the checker itself decided about it.
/// </summary>
public class CommunityMessageReaction
{
    /// <summary>
    /// The room message reacted to; each row is one participant and one emoji.
    /// </summary>
    public long MessageId { get; set; }
    public int ParticipantId { get; set; }
    public string Emoji { get; set; } = string.Empty;
    /// <summary>
    /// When the reaction was added.
    /// </summary>
    public DateTime CreatedUtc { get; set; }
}
