using Raldalio.Application.DTOs.Community;

namespace Raldalio.Client;

/// <summary>
/// The client's calls to the server's Community API.
/// </summary>
public interface ICommunityApi
{
    /// <summary>The caller's own place in the Community.</summary>
    Task<CommunityMeDto?> GetCommunityMeAsync();

    /// <summary>Save the caller's own Community settings.</summary>
    Task<CommunityResultDto?> SaveCommunityMySettingsAsync(SaveMySettingsRequest request);

    /// <summary>
    /// What is happening for this member, holding until something is or until the wait
    /// runs out.
    /// </summary>
    Task<CommunityPulseDto?> GetCommunityPulseAsync(string? token, int waitSeconds, CancellationToken cancel = default);

    /// <summary>People a member may write to, matching the search.</summary>
    Task<List<CommunityPersonDto>?> SearchCommunityPeopleAsync(string? search);

    /// <summary>Who a member is friends with, who is asking, and who they have blocked.</summary>
    Task<CommunityFriendsDto?> GetCommunityFriendsAsync();

    /// <summary>
    /// Ask a participant to be friends. The id names the person, not a friendship.
    /// </summary>
    Task<CommunityResultDto?> SendCommunityFriendRequestAsync(int participantId);
    /// <summary>
    /// Accept or decline a request. The id names the friendship row, not the person who sent it.
    /// </summary>
    Task<CommunityResultDto?> RespondToCommunityFriendRequestAsync(int friendshipId, bool accept);
    /// <summary>
    /// Ends a friendship by its friendship id; the person id is not taken here.
    /// </summary>
    Task<CommunityResultDto?> EndCommunityFriendshipAsync(int friendshipId);

    /// <summary>
    /// Block a participant by person id, which is the same id that SearchCommunityPeopleAsync hands
    /// back.
    /// </summary>
    Task<CommunityResultDto?> BlockCommunityPersonAsync(int participantId);
    /// <summary>
    /// Lift a block by person id, the same id that was passed to BlockCommunityPersonAsync.
    /// </summary>
    Task<CommunityResultDto?> UnblockCommunityPersonAsync(int participantId);

    /// <summary>A member's direct chats.</summary>
    Task<List<CommunityChatDto>?> ListCommunityChatsAsync();

    /// <summary>Opens the chat with someone.</summary>
    Task<CommunityResultDto?> OpenCommunityChatAsync(int otherParticipantId);

    /// <summary>One page of a chat, held until something arrives or the wait runs out.</summary>
    Task<CommunityDirectPageDto?> GetCommunityChatAsync(
        int chatId, long? after, int waitSeconds = 0, CancellationToken cancel = default,
        long? before = null, int limit = 0);

    /// <summary>
    /// Post into a direct chat. Message ids in a chat are long, while chat ids are int.
    /// </summary>
    Task<CommunityResultDto?> SendCommunityDirectAsync(int chatId, PostCommunityMessageRequest request);
    /// <summary>
    /// Take one of the chat's messages down, naming both the chat and the message.
    /// </summary>
    Task<CommunityResultDto?> DeleteCommunityDirectAsync(int chatId, long messageId);
    /// <summary>
    /// Change the text of a message already sent to the chat.
    /// </summary>
    Task<CommunityResultDto?> EditCommunityDirectAsync(int chatId, long messageId, EditCommunityMessageRequest request);

    /// <summary>The reactions on the messages of one chat.</summary>
    Task<List<CommunityMessageReactionsDto>?> GetCommunityDirectReactionsAsync(int chatId);

    /// <summary>A direct chat's pinned messages.</summary>
    Task<List<CommunityPinnedMessageDto>?> GetCommunityDirectPinnedAsync(int chatId);
    /// <summary>
    /// Pass pinned as false to unpin; the same call serves both ways.
    /// </summary>
    Task<CommunityResultDto?> PinCommunityDirectAsync(int chatId, long messageId, bool pinned);

    /// <summary>Every message in the chat carrying the text.</summary>
    Task<List<CommunitySearchHitDto>?> SearchCommunityDirectAsync(int chatId, string text);

    /// <summary>Ask for a direct message to be read.</summary>
    Task<CommunityResultDto?> ReportCommunityDirectAsync(int chatId, long messageId, CommunityReportRequest request);
    /// <summary>
    /// The same emoji sent twice may take the reaction back, as the room and feed reactions do.
    /// </summary>
    Task<CommunityResultDto?> ReactToCommunityDirectAsync(int chatId, long messageId, string emoji);

    /// <summary>Mute a direct chat, from your side only.</summary>
    Task<CommunityResultDto?> MuteCommunityChatAsync(int chatId, bool muted);

    /// <summary>The notices sent to you.</summary>
    Task<CommunityNoticesDto?> GetCommunityNoticesAsync();
    /// <summary>
    /// Marks a notice read. This is separate from OpenCommunityNoticeAsync and from
    /// AcknowledgeCommunityNoticeAsync, which each record a different step.
    /// </summary>
    Task<CommunityResultDto?> MarkCommunityNoticeReadAsync(int id);

    /// <summary>Mark a notice as opened.</summary>
    Task<CommunityResultDto?> OpenCommunityNoticeAsync(int id);

    /// <summary>Acknowledge a notice.</summary>
    Task<CommunityResultDto?> AcknowledgeCommunityNoticeAsync(int id);

    /// <summary>Appeal a notice.</summary>
    Task<CommunityResultDto?> AppealCommunityNoticeAsync(int id, SendAppealRequest request);

    /// <summary>Rooms a member may find or join, matching the search.</summary>
    Task<CommunityRoomListDto?> ListCommunityRoomsAsync(string? search);

    /// <summary>Makes a room.</summary>
    Task<CommunityResultDto?> CreateCommunityRoomAsync(CreateCommunityRoomRequest request);

    /// <summary>One room — members, pending requests, and the caller's own place.</summary>
    Task<CommunityRoomDetailDto?> GetCommunityRoomAsync(int id);

    /// <summary>Join a room, or put a request in for one.</summary>
    Task<CommunityResultDto?> JoinCommunityRoomAsync(int id, JoinCommunityRoomRequest request);

    /// <summary>Take your own request back while it is still one.</summary>
    Task<CommunityResultDto?> CancelCommunityJoinAsync(int id);

    /// <summary>Leave a room.</summary>
    Task<CommunityResultDto?> LeaveCommunityRoomAsync(int id);

    /// <summary>Float a room to the top, from your own side.</summary>
    Task<CommunityResultDto?> PinCommunityRoomAsync(int id, bool pinned);

    /// <summary>How much of a room may reach you.</summary>
    Task<CommunityResultDto?> SetCommunityNotificationLevelAsync(int id, string level);

    /// <summary>The room's pinned posts.</summary>
    Task<List<CommunityPinnedMessageDto>?> GetCommunityPinnedAsync(int roomId);

    /// <summary>React to a post, or take your own reaction back.</summary>
    Task<CommunityResultDto?> ReactToCommunityMessageAsync(int roomId, long messageId, string emoji);

    /// <summary>Every post in the room with something reacting to it.</summary>
    Task<List<CommunityMessageReactionsDto>?> GetCommunityReactionsAsync(int roomId);

    /// <summary>Clear the unseen-pins badge for the calling member.</summary>
    Task<CommunityResultDto?> MarkCommunityPinnedSeenAsync(int roomId);

    /// <summary>Pin or unpin a post.</summary>
    Task<CommunityResultDto?> PinCommunityMessageAsync(int roomId, long messageId, bool pinned);

    /// <summary>Every message in the room carrying the text.</summary>
    Task<List<CommunitySearchHitDto>?> SearchCommunityRoomAsync(int roomId, string text);

    /// <summary>Silence this room's notifications for a number of minutes, or without end.</summary>
    Task<CommunityResultDto?> MuteCommunityRoomNotificationsAsync(int roomId, int? minutes);

    /// <summary>Pause the room, or resume it.</summary>
    Task<CommunityResultDto?> PauseCommunityRoomAsync(int roomId, bool paused);

    /// <summary>Close the room.</summary>
    Task<CommunityResultDto?> CloseCommunityRoomAsync(int roomId);

    /// <summary>Tell the room you are writing.</summary>
    Task NotifyCommunityRoomTypingAsync(int roomId);

    /// <summary>Who is writing in the room right now.</summary>
    Task<List<string>?> GetCommunityRoomTypingAsync(int roomId);

    /// <summary>Tell the direct chat you are writing.</summary>
    Task NotifyCommunityChatTypingAsync(int chatId);

    /// <summary>Who is writing in the direct chat right now.</summary>
    Task<List<string>?> GetCommunityChatTypingAsync(int chatId);

    /// <summary>Report a person.</summary>
    Task<CommunityResultDto?> ReportCommunityPersonAsync(int participantId, CommunityReportRequest request);
    /// <summary>
    /// Report a room by its room id; the request carries the reason.
    /// </summary>
    Task<CommunityResultDto?> ReportCommunityRoomAsync(int id, CommunityReportRequest request);

    /// <summary>Save the host's own room's settings.</summary>
    Task<CommunityResultDto?> SaveCommunityRoomSettingsAsync(int id, SaveCommunityRoomSettingsRequest request);

    /// <summary>The host's own room's pending people.</summary>
    Task<List<CommunityJoinRequestDto>?> ListCommunityJoinRequestsAsync(int id);

    /// <summary>Let somebody in, or turn them away.</summary>
    Task<CommunityResultDto?> DecideCommunityJoinRequestAsync(int id, int requestId, bool approve);

    /// <summary>A room's members, as its host sees them.</summary>
    Task<List<CommunityRoomMemberDto>?> ListCommunityMembersAsync(int id);

    /// <summary>Mute somebody in the room.</summary>
    Task<CommunityResultDto?> MuteCommunityMemberAsync(int id, int participantId, MuteMemberRequest request);

    /// <summary>Unmute somebody in the room.</summary>
    Task<CommunityResultDto?> UnmuteCommunityMemberAsync(int id, int participantId);
    /// <summary>
    /// Take somebody out of the room. Unlike muting, no request body is sent.
    /// </summary>
    Task<CommunityResultDto?> RemoveCommunityMemberAsync(int id, int participantId);

    /// <summary>Who may be added to one of this member's own rooms, for the given audience.</summary>
    Task<List<CommunityPersonDto>?> SearchCommunityPeopleToAddAsync(string audience, string? search);

    /// <summary>Add more people to a room.</summary>
    Task<CommunityResultDto?> AddCommunityMembersAsync(int roomId, AddCommunityRoomMembersRequest request);

    /// <summary>Hand a room you host to somebody else.</summary>
    Task<CommunityResultDto?> RequestCommunityHostChangeAsync(int id, RequestHostChangeRequest request);

    /// <summary>One page of a room, held until there is something to catch or the wait runs out.</summary>
    Task<CommunityMessagePageDto?> GetCommunityMessagesAsync(
        int roomId, long? after, long? before, int limit, int waitSeconds = 0, CancellationToken cancel = default);

    /// <summary>
    /// Post to a room. The same request type is used for direct chats.
    /// </summary>
    Task<CommunityResultDto?> PostCommunityMessageAsync(int roomId, PostCommunityMessageRequest request);
    /// <summary>
    /// Edit a post in the room, naming both the room and the message.
    /// </summary>
    Task<CommunityResultDto?> EditCommunityMessageAsync(int roomId, long messageId, EditCommunityMessageRequest request);
    /// <summary>
    /// Delete one's own post. A moderator takes posts down with DeleteCommunityStaffMessageAsync
    /// instead.
    /// </summary>
    Task<CommunityResultDto?> DeleteCommunityMessageAsync(int roomId, long messageId);
    /// <summary>
    /// Ask for a room post to be read by a moderator.
    /// </summary>
    Task<CommunityResultDto?> ReportCommunityMessageAsync(int roomId, long messageId, CommunityReportRequest request);

    // ------------------------------------------------------------------ feed

    /// <summary>One page of the feed.</summary>
    Task<CommunityFeedPageDto?> GetCommunityFeedAsync(long? beforeId, int limit = 20);

    /// <summary>
    /// Make a feed post. Any images are uploaded first with UploadCommunityFeedImageAsync.
    /// </summary>
    Task<CommunityResultDto?> PostToCommunityFeedAsync(PostCommunityFeedRequest request);
    /// <summary>
    /// Edit a feed post. Comments use the same request type.
    /// </summary>
    Task<CommunityResultDto?> EditCommunityFeedPostAsync(long postId, EditCommunityFeedRequest request);
    /// <summary>
    /// Delete a feed post by its id.
    /// </summary>
    Task<CommunityResultDto?> DeleteCommunityFeedPostAsync(long postId);
    /// <summary>
    /// Report a feed post. Comments are reported through a call of their own.
    /// </summary>
    Task<CommunityResultDto?> ReportCommunityFeedPostAsync(long postId, CommunityReportRequest request);

    /// <summary>A post's comments.</summary>
    Task<CommunityFeedCommentsDto?> GetCommunityFeedCommentsAsync(long postId);

    /// <summary>Add a comment to a post.</summary>
    Task<CommunityResultDto?> CommentOnCommunityFeedPostAsync(long postId, EditCommunityFeedRequest request);

    /// <summary>
    /// Comment ids and post ids are separate, so pass a comment id here.
    /// </summary>
    Task<CommunityResultDto?> EditCommunityFeedCommentAsync(long commentId, EditCommunityFeedRequest request);
    /// <summary>
    /// Delete a comment by its comment id.
    /// </summary>
    Task<CommunityResultDto?> DeleteCommunityFeedCommentAsync(long commentId);
    /// <summary>
    /// Report a comment by its comment id.
    /// </summary>
    Task<CommunityResultDto?> ReportCommunityFeedCommentAsync(long commentId, CommunityReportRequest request);

    /// <summary>React to a post, or take your own reaction back.</summary>
    Task<CommunityResultDto?> ReactToCommunityFeedPostAsync(long postId, string emoji);

    /// <summary>React to a comment.</summary>
    Task<CommunityResultDto?> ReactToCommunityFeedCommentAsync(long commentId, string emoji);

    /// <summary>Upload an image for a post.</summary>
    Task<CommunityFeedImageUploadResultDto?> UploadCommunityFeedImageAsync(
        string fileName, string? contentType, byte[] content, string? altText);

    /// <summary>An attached image's bytes.</summary>
    Task<CommunityFeedImageContentDto?> GetCommunityFeedImageAsync(long imageId);

    // The client's own feed.
    Task<CommunityFeedPageDto?> GetCommunityClientFeedAsync(long? beforeId, int limit = 20);
    /// <summary>
    /// Search the feed. Up to limit hits come back, eight when none is given.
    /// </summary>
    Task<List<CommunityFeedSearchHitDto>?> SearchCommunityFeedAsync(string query, int limit = 8);
    /// <summary>
    /// Comments on a post in the client's own feed, kept apart from GetCommunityFeedCommentsAsync.
    /// </summary>
    Task<CommunityFeedCommentsDto?> GetCommunityClientFeedCommentsAsync(long postId);
    /// <summary>
    /// An image's bytes from the client's own feed, kept apart from GetCommunityFeedImageAsync.
    /// </summary>
    Task<CommunityFeedImageContentDto?> GetCommunityClientFeedImageAsync(long imageId);

    // ---------------------------------------------------------------- moderation

    /// <summary>The moderator's overview.</summary>
    Task<CommunityStaffOverviewDto?> GetCommunityStaffOverviewAsync();

    /// <summary>The report queue, filtered.</summary>
    Task<CommunityReportListDto?> ListCommunityReportsAsync(string? status, string? reason, int? roomId);

    /// <summary>One report.</summary>
    Task<CommunityReportDetailDto?> GetCommunityReportAsync(int id);

    /// <summary>Decide a report.</summary>
    Task<CommunityResultDto?> ActOnCommunityReportAsync(int id, CommunityReportActionRequest request);

    /// <summary>Write alongside a report without deciding it.</summary>
    Task<CommunityResultDto?> AddCommunityReportNoteAsync(int id, CommunityStaffNoteRequest request);

    /// <summary>Reopen a decided report.</summary>
    Task<CommunityResultDto?> ReopenCommunityReportAsync(int id);

    /// <summary>The reported direct chat, for the moderator reviewing the report.</summary>
    Task<CommunityDirectReviewDto?> ReadCommunityReportedChatAsync(int reportId);

    /// <summary>The rooms as a moderator sees them.</summary>
    Task<CommunityStaffRoomListDto?> ListCommunityStaffRoomsAsync();

    /// <summary>One room as the moderator sees it.</summary>
    Task<CommunityStaffRoomDetailDto?> GetCommunityStaffRoomAsync(int id);

    /// <summary>
    /// One page of a room's messages for the moderator reading it. Separate from
    /// <see cref="GetCommunityMessagesAsync"/>, which is the room's own view.
    /// </summary>
    Task<CommunityStaffMessagePageDto?> ReadCommunityStaffRoomMessagesAsync(int id, long? before, int limit);

    /// <summary>Act on a room as a moderator.</summary>
    Task<CommunityResultDto?> ActOnCommunityRoomAsync(int id, CommunityStaffRoomActionRequest request);

    /// <summary>Take a message down as a moderator.</summary>
    Task<CommunityResultDto?> DeleteCommunityStaffMessageAsync(int roomId, long messageId, string? reason);

    /// <summary>Mute or unmute somebody in a room as a moderator.</summary>
    Task<CommunityResultDto?> MuteCommunityStaffMemberAsync(int roomId, int participantId, bool mute);

    // ------------------------------------------------------------ moderator host change

    /// <summary>Search rooms whose host may be changed.</summary>
    Task<List<CommunityHostChangeRoomDto>?> FindCommunityRoomsForHostChangeAsync(string? search);

    /// <summary>Who the host may be changed to.</summary>
    Task<List<CommunityHostCandidateDto>?> ListCommunityHostCandidatesAsync(int roomId);

    /// <summary>Move a room to a new host.</summary>
    Task<CommunityResultDto?> ChangeCommunityHostAsync(int roomId, ChangeCommunityHostRequest request);

    // ------------------------------------------------------------- the record

    /// <summary>The Community's audit record, filtered.</summary>
    Task<CommunityAuditPageDto?> ListCommunityAuditAsync(
        DateTime? from, DateTime? to, string? staff, string? type, string? room, int limit);

    /// <summary>Appeals awaiting a decision.</summary>
    Task<List<CommunityAppealRowDto>?> ListCommunityAppealsAsync();

    /// <summary>One appeal.</summary>
    Task<CommunityAppealDetailDto?> GetCommunityAppealAsync(int id);

    /// <summary>Decide an appeal.</summary>
    Task<CommunityResultDto?> DecideCommunityAppealAsync(int id, DecideCommunityAppealRequest request);

    /// <summary>The notices a moderator has sent.</summary>
    Task<CommunitySentNoticesDto?> ListCommunitySentNoticesAsync();

    /// <summary>One sent notice.</summary>
    Task<CommunitySentNoticeDetailDto?> GetCommunitySentNoticeAsync(int id);

    /// <summary>Remind the recipient to acknowledge a notice.</summary>
    Task<CommunityResultDto?> RemindAboutCommunityNoticeAsync(int id);

    /// <summary>Ask support to look at a notice.</summary>
    Task<CommunityResultDto?> AskSupportAboutCommunityNoticeAsync(int id);

    /// <summary>The Community's settings.</summary>
    Task<CommunitySettingsDto?> GetCommunitySettingsAsync();

    /// <summary>Save the settings.</summary>
    Task<CommunityResultDto?> SaveCommunitySettingsAsync(SaveCommunitySettingsRequest request);

    /// <summary>Client logins, matching the search.</summary>
    Task<List<CommunityClientLoginRowDto>?> ListCommunityClientLoginsAsync(string? search);

    /// <summary>Community moderators, matching the search.</summary>
    Task<List<CommunityModeratorRowDto>?> ListCommunityModeratorsAsync(string? search);

    /// <summary>
    /// Grant or withdraw moderator standing for a user, by user id rather than participant id.
    /// </summary>
    Task<CommunityResultDto?> SetCommunityModeratorAsync(int userId, bool moderator);
    /// <summary>
    /// Make a client login for a user. The result type differs from the other calls, so the answer
    /// carries the login.
    /// </summary>
    Task<CommunityLoginResultDto?> CreateCommunityClientLoginAsync(int userId);
    /// <summary>
    /// Reset a user's client login, returning the same result type as creating one.
    /// </summary>
    Task<CommunityLoginResultDto?> ResetCommunityClientLoginAsync(int userId);
    /// <summary>
    /// Let a client login sign in, or stop it, without deleting the login.
    /// </summary>
    Task<CommunityResultDto?> SetCommunityClientSignInAsync(int userId, bool active);
}
