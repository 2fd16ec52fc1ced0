namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One private conversation between exactly two participants.
/// </summary>
public class CommunityDirectChat
{
    /// <summary>
    /// Store key; the pair is kept as the lower and higher id, so two participants can be matched
    /// to one chat whichever of them started it.
    /// </summary>
    public int Id { get; set; }
    /// <summary>Of the two, the one with the lower id, rather than tracking which of them initiated.</summary>
    public int LowParticipantId { get; set; }
    /// <summary>The other of the two; see <see cref="LowParticipantId"/>.</summary>
    public int HighParticipantId { get; set; }
    /// <summary>
    /// Where the chat stands; EndedUtc is set once it has ended.
    /// </summary>
    public CommunityDirectChatStatus Status { get; set; }
    public DateTime CreatedUtc { get; set; }
    public DateTime? EndedUtc { get; set; }
    /// <summary>Whether the lower-id participant has turned notifications off for this chat.</summary>
    public bool LowMuted { get; set; }
    /// <summary>Whether the higher-id participant has turned notifications off for this chat.</summary>
    public bool HighMuted { get; set; }
}
