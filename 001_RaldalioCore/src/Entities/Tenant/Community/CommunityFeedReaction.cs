namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One person's reaction (an emoji) to a feed post or a feed comment.
/// </summary>
public class CommunityFeedReaction
{
    /// <summary>Which of the two feed surfaces this reaction is on - a post or a comment - both against the same table rather than one per surface.</summary>
    public CommunityFeedTarget Target { get; set; }
    /// <summary>The <see cref="CommunityFeedPost.Id"/> or <see cref="CommunityFeedComment.Id"/> this reaction is on, whichever <see cref="Target"/> says it is.</summary>
    public long TargetId { get; set; }
    /// <summary>Who reacted.</summary>
    public int ParticipantId { get; set; }
    /// <summary>Which emoji this reaction is.</summary>
    public string Emoji { get; set; } = string.Empty;
    /// <summary>
    /// When the reaction was added.
    /// </summary>
    public DateTime CreatedUtc { get; set; }
}
