/*
 * Declares the viewer-facing room contract, covering the room lifecycle (list, create, join or
 * cancel a request, leave, close), host administration (settings, join-request decisions, muting,
 * removing and adding members, host change) and message work (paged reads, posting, editing,
 * deleting, reporting, pins, reactions, search, typing). Rooms are keyed by int ids and messages
 * by long ids. GetAsync is the only method with a nullable result.
 */
using Raldalio.Application.DTOs.Community;

namespace Raldalio.Application.Interfaces.Community;

public interface ICommunityRoomService
{
    Task<CommunityRoomListDto> ListAsync(string? search);
    Task<CommunityRoomDetailDto?> GetAsync(int roomId);
    Task<CommunityResultDto> CreateAsync(CreateCommunityRoomRequest request);
    Task<CommunityResultDto> JoinAsync(int roomId, JoinCommunityRoomRequest request);
    Task<CommunityResultDto> CancelRequestAsync(int roomId);
    Task<CommunityResultDto> LeaveAsync(int roomId);
    Task<CommunityResultDto> SetPinnedAsync(int roomId, bool pinned);
    /// <summary>
    /// level is a plain string, so the accepted values are set by the implementation, not by this
    /// signature.
    /// </summary>
    Task<CommunityResultDto> SetNotificationLevelAsync(int roomId, string level);
    /// <summary>Raise a staff review of a room (ROOM); the host or a staff
    /// manager. Idempotent while open for the same viewer and target.</summary>
    Task<CommunityResultDto> ReportRoomAsync(int roomId, CommunityReportRequest request);
    Task<CommunityResultDto> SaveSettingsAsync(int roomId, SaveCommunityRoomSettingsRequest request);
    Task<List<CommunityJoinRequestDto>> ListJoinRequestsAsync(int roomId);
    Task<CommunityResultDto> DecideJoinRequestAsync(int roomId, int requestId, bool approve);
    Task<CommunityResultDto> MuteMemberAsync(int roomId, int participantId, MuteMemberRequest request);
    Task<CommunityResultDto> UnmuteMemberAsync(int roomId, int participantId);
    Task<CommunityResultDto> RemoveMemberAsync(int roomId, int participantId);
    /// <summary>
    /// Takes an audience string and no room id, so it does not depend on an existing room.
    /// </summary>
    Task<List<CommunityPersonDto>> SearchPeopleToAddAsync(string audience, string? search);
    Task<CommunityResultDto> AddMembersAsync(int roomId, AddCommunityRoomMembersRequest request);
    Task<CommunityResultDto> RequestHostChangeAsync(int roomId, RequestHostChangeRequest request);
    Task<List<CommunityRoomMemberDto>> ListMembersAsync(int roomId);
    /// <summary>
    /// Takes both an afterId and a beforeId cursor plus a limit. markRead defaults to true, so a
    /// caller that must not move the read state has to pass false explicitly.
    /// </summary>
    Task<CommunityMessagePageDto> GetMessagesAsync(int roomId, long? afterId, long? beforeId, int limit, bool markRead = true);
    Task<CommunityResultDto> PostAsync(int roomId, PostCommunityMessageRequest request);
    Task<CommunityResultDto> EditAsync(int roomId, long messageId, EditCommunityMessageRequest request);
    Task<CommunityResultDto> DeleteAsync(int roomId, long messageId);
    Task<CommunityResultDto> ReportMessageAsync(int roomId, long messageId, CommunityReportRequest request);
    Task<List<CommunityPinnedMessageDto>> GetPinnedAsync(int roomId);
    Task<CommunityResultDto> ToggleReactionAsync(int roomId, long messageId, string emoji);
    Task<List<CommunityMessageReactionsDto>> GetReactionsAsync(int roomId);
    /// <summary>
    /// Marking the pinned list as seen is separate from SetMessagePinnedAsync, which changes a
    /// single message's pin.
    /// </summary>
    Task<CommunityResultDto> MarkPinnedSeenAsync(int roomId);
    Task<CommunityResultDto> SetMessagePinnedAsync(int roomId, long messageId, bool pinned);
    Task<List<CommunitySearchHitDto>> SearchAsync(int roomId, string text);
    /// <summary>
    /// minutes is nullable, and the signature leaves the meaning of null to the implementation.
    /// </summary>
    Task<CommunityResultDto> SetNotifyMuteAsync(int roomId, int? minutes);
    Task<CommunityResultDto> SetPausedAsync(int roomId, bool paused);
    /// <summary>Host closes this route's room, even with members in it. Its
    /// history stays readable; posting, joining, and requesting stop.</summary>
    Task<CommunityResultDto> CloseAsync(int roomId);
    /// <summary>
    /// Typing returns no result DTO: the set call returns a bare Task, and the read returns a list
    /// of strings.
    /// </summary>
    Task SetTypingAsync(int roomId);
    Task<List<string>> WhoIsTypingAsync(int roomId);
}
