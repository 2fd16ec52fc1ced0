namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One person's reaction to one direct message, kept apart from
/// <see cref="CommunityMessageReaction"/>, which is for room messages.
/// </summary>
public class CommunityDirectMessageReaction
{
    /// <summary>
    /// The direct message reacted to; each row is one participant and one emoji.
    /// </summary>
    public long MessageId { get; set; }
    public int ParticipantId { get; set; }
    public string Emoji { get; set; } = string.Empty;
    /// <summary>
    /// When the reaction was added.
    /// </summary>
    public DateTime CreatedUtc { get; set; }
}
