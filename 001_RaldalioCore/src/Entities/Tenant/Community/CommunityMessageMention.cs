namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One <see cref="CommunityMessage"/> directly naming one participant, one row each.
/// </summary>
public class CommunityMessageMention
{
    /// <summary>
    /// One row for each message and participant pair, so a message naming three people has three
    /// rows.
    /// </summary>
    public long MessageId { get; set; }
    public int ParticipantId { get; set; }
}
