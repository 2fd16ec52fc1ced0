namespace Raldalio.Application.Interfaces.Community;

/// <summary>Ephemeral per-channel "who is typing" state. Deliberately NOT persisted — a
/// restart clears it, and nothing here is sensitive (it is which resident slug is typing
/// into a room or conversation). The channel key is opaque to this seam: the caller owns
/// the naming (room id today, direct chat id later). Same-tenant notification compares
/// the channel against that tenant's own allow-listed rows only.</summary>
public interface ICommunityTyping
{
    /// <summary>
    /// Each call refreshes this participant's indication on the channel; it lapses on its own
    /// unless set again.
    /// </summary>
    void Set(Guid tenantId, string channel, int participantId);

    /// <summary>Every participant with an unexpired indication on this channel,
    /// expired entries dropped on read.</summary>
    List<int> Who(Guid tenantId, string channel);
}
