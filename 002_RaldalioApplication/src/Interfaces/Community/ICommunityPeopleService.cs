using Raldalio.Application.DTOs.Community;

namespace Raldalio.Application.Interfaces.Community;

/// <summary>
/// Every call acts as the signed-in viewer; ids name other participants, friendships or chats as
/// seen by that viewer.
/// </summary>
public interface ICommunityPeopleService
{
    /// <summary>The viewer's own broadcast and direct-message
    /// preferences, seeded with the all-on defaults where routes have never set
    /// them.</summary>
    Task<CommunityMeDto> GetMeAsync();
    /// <summary>Persist either or both of the viewer's opt-ins.</summary>
    Task<CommunityResultDto> SaveMySettingsAsync(SaveMySettingsRequest request);
    Task<List<CommunityPersonDto>> SearchPeopleAsync(string? search);
    Task<CommunityFriendsDto> GetFriendsAsync();
    /// <summary>
    /// The target may have turned off direct messages or blocked the viewer, so the result can
    /// refuse rather than throw.
    /// </summary>
    Task<CommunityResultDto> SendFriendRequestAsync(int participantId);
    /// <summary>
    /// Only the person who received the request should accept or decline it; the friendshipId names
    /// the pending pair.
    /// </summary>
    Task<CommunityResultDto> RespondToFriendRequestAsync(int friendshipId, bool accept);
    Task<CommunityResultDto> EndFriendshipAsync(int friendshipId);
    /// <summary>
    /// Blocking works by participant, not by friendship, so it holds even where no friendship ever
    /// existed.
    /// </summary>
    Task<CommunityResultDto> BlockAsync(int participantId);
    Task<CommunityResultDto> UnblockAsync(int participantId);
    Task<List<CommunityChatDto>> ListChatsAsync();
    /// <summary>
    /// Opens the existing conversation with that person or creates one, so calling twice should
    /// land on the same chat.
    /// </summary>
    Task<CommunityResultDto> OpenChatAsync(int otherParticipantId);
    /// <summary>The room-shaped history branches the same three ways: the first
    /// open (no cursor), a live poll past a known id, or a page back through earlier
    /// turns. The unread deep link rides in on <paramref name="beforeId"/> so the
    /// conversation lands on the newest unread turn instead of fetching everything
    /// to find it; paged reads do not touch the read clock.</summary>
    Task<CommunityDirectPageDto> GetDirectAsync(int chatId, long? afterId, bool markRead = true, long? beforeId = null, int limit = 0);
    /// <summary>
    /// Each write is scoped by chatId as well as messageId, so a message id from another
    /// conversation is not addressable here.
    /// </summary>
    Task<CommunityResultDto> SendDirectAsync(int chatId, PostCommunityMessageRequest request);
    Task<CommunityResultDto> DeleteDirectMessageAsync(int chatId, long messageId);
    Task<CommunityResultDto> EditDirectMessageAsync(int chatId, long messageId, EditCommunityMessageRequest request);
    Task<CommunityResultDto> ToggleDirectReactionAsync(int chatId, long messageId, string emoji);
    /// <summary>
    /// Returns reactions for the whole conversation in one read, keyed by message, so the client
    /// does not fetch each message apart.
    /// </summary>
    Task<List<CommunityMessageReactionsDto>> GetDirectReactionsAsync(int chatId);
    /// <summary>The messages this conversation pinned, newest first, so the
    /// open chat can carry a pinned bar above the turns.</summary>
    Task<List<CommunityPinnedMessageDto>> GetDirectPinnedAsync(int chatId);
    /// <summary>Set or clear the viewer's personal pin on one message. Either
    /// party may act (a saved message must stay findable), and a removed message is
    /// not addressable, mirroring edit and delete.</summary>
    Task<CommunityResultDto> SetDirectMessagePinnedAsync(int chatId, long messageId, bool pinned);
    /// <summary>Search this conversation's own messages. A member-read with
    /// no side effects and no chat-keyed STAFF_OPEN, so staff searching a resident's
    /// conversation still resolves it by room: the room resource is the surface
    /// being searched, not the conversation. Trigram ILIKE under pg_trgm, LIKE on
    /// SQLite. The member's own hidden copy already resolves to nothing, so
    /// search and readback cannot diverge.</summary>
    Task<List<CommunitySearchHitDto>> SearchDirectAsync(int chatId, string text);
    /// <summary>Raise a staff review of one DIRECT message of a conversation
    /// you are in (DIRECT_MESSAGE). The review records the conversation's room as
    /// the source room; a bad room id is 404. Idempotent while open for the same
    /// viewer and target.</summary>
    Task<CommunityResultDto> ReportDirectMessageAsync(int chatId, long messageId, CommunityReportRequest request);
    /// <summary>Report a PERSON, not a message (USER_PROFILE): staff review a
    /// conversation that may not exist yet, where there is no message to point at and
    /// the review's reason is the whole account on that participant.</summary>
    Task<CommunityResultDto> ReportPersonAsync(int participantId, CommunityReportRequest request);
    /// <summary>
    /// Muting silences alerts for this viewer only; the other party and the history are untouched.
    /// </summary>
    Task<CommunityResultDto> SetChatMutedAsync(int chatId, bool muted);
    /// <summary>
    /// Typing is short-lived and fire-and-forget: nothing is returned, and a restart clears it.
    /// </summary>
    Task SetChatTypingAsync(int chatId);
    /// <summary>
    /// Returns display names, not participant ids, so the client can show them as they stand.
    /// </summary>
    Task<List<string>> WhoIsTypingInChatAsync(int chatId);
}
