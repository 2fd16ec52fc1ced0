/*
 * Wraps the community part of the server API: notices, rooms and their messages, typing signals,
 * direct-chat settings, the feed and its pictures, and staff review of reports and rooms. Nearly
 * every member is a one-line wrapper. It builds a relative route and query, picks an HTTP method
 * and a failure text, and hands them to one of three shared helpers: CommunityAsync for reads,
 * CommunityWriteAsync for writes that yield a CommunityResultDto, and CommunityOrNullAsync for
 * some reads. The picture upload builds and sends its own authenticated multipart request.
 * Reactions and the typing calls catch every exception, so their callers never see a failure.
 */
using System.Collections.Concurrent;
using System.Net.Http.Json;
using System.Text.Json;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Community;
using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Mail;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Polly;
using Serilog;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, Offline.Items.IReceiptVerifier,
    Offline.Items.IHeldNoteSender, Offline.Items.IHeldJournalSender
{
    #region Community
    /// <summary>
    /// Notice routes start from the Cm prefix plus a fixed segment. Every read in this file passes
    /// null as the third argument to CommunityAsync, and the last argument is the failure text
    /// handed to the helper.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityNoticesDto> GetCommunityNoticesAsync() => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityNoticesDto>(HttpMethod.Get, Cm + "notices", null, "Could not read your notices");
    /// <summary>
    /// The notice id is interpolated straight into the path, so id 7 gives Cm + "notices/7/read".
    /// Null goes in the body slot, so only the route and the POST method carry the action.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> MarkCommunityNoticeReadAsync(int id) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}notices/{id}/read", null, "That was not saved");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> OpenCommunityNoticeAsync(int id) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}notices/{id}/open", null, "That was not saved");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> AcknowledgeCommunityNoticeAsync(int id) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}notices/{id}/acknowledge", null, "That was not saved");
    /// <summary>
    /// This is the only notice action with a body: the caller's SendAppealRequest is passed to the
    /// helper unchanged, next to the id in the path.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> AppealCommunityNoticeAsync(int id, Raldalio.Application.DTOs.Community.SendAppealRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}notices/{id}/appeal", request, "The appeal was not sent");

    /// <summary>
    /// This route spells out "api/community/rooms" instead of building it from Cm. The search term
    /// reaches the query only as a name/value pair given to Q.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityRoomListDto> ListCommunityRoomsAsync(string search) => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityRoomListDto>(HttpMethod.Get, "api/community/rooms" + Q(("search", search)), null, "Could not read the rooms");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> CreateCommunityRoomAsync(Raldalio.Application.DTOs.Community.CreateCommunityRoomRequest request) => CommunityWriteAsync(HttpMethod.Post, "api/community/rooms", request, "The room was not created");
    /// <summary>
    /// CommunityOrNullAsync takes no body argument, so the call has one fewer parameter than the
    /// CommunityAsync reads around it.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityRoomDetailDto> GetCommunityRoomAsync(int id) => CommunityOrNullAsync<Raldalio.Application.DTOs.Community.CommunityRoomDetailDto>(HttpMethod.Get, $"{Cm}rooms/{id}", "Could not read the room");
    /// <summary>
    /// Joining and cancelling share the path rooms/{id}/join. Only the method differs: POST here
    /// with a JoinCommunityRoomRequest, and DELETE with no body in the next method.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> JoinCommunityRoomAsync(int id, Raldalio.Application.DTOs.Community.JoinCommunityRoomRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{id}/join", request, "The request was not sent");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> CancelCommunityJoinAsync(int id) => CommunityWriteAsync(HttpMethod.Delete, $"{Cm}rooms/{id}/join", null, "The request was not cancelled");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> LeaveCommunityRoomAsync(int id) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{id}/leave", null, "You did not leave");
    /// <summary>
    /// The bare emoji string is wrapped in a new ReactRequest, so the body carries only its Emoji
    /// property. The room id is an int and the message id a long, and both go into the path.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ReactToCommunityMessageAsync(int roomId, long messageId, string emoji) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{roomId}/messages/{messageId}/reactions", new Raldalio.Application.DTOs.Community.ReactRequest { Emoji = emoji }, "That was not saved");
    /// <summary>
    /// Reactions are treated as optional. Any exception thrown by the read is caught and an empty
    /// list is returned, so a failed refresh looks the same to the caller as a message with no
    /// reactions.
    /// </summary>
    public async System.Threading.Tasks.Task<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityMessageReactionsDto>> GetCommunityReactionsAsync(int roomId)
    {
        try
        {
            // The short text "reactions" is passed as the failure text, but a caller of this
            // method only ever gets a list back, never an error.
            return await CommunityAsync<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityMessageReactionsDto>>(HttpMethod.Get, $"{Cm}rooms/{roomId}/reactions", null, "reactions");
        }
        catch
        {
            // A new list is created on each failure, so the caller can add to it without touching
            // any shared instance.
            return new System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityMessageReactionsDto>();
        }
    }
    /// <summary>
    /// Unlike reactions, the pinned list is read without a catch, so a failure here propagates to
    /// the caller.
    /// </summary>
    public System.Threading.Tasks.Task<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityPinnedMessageDto>> GetCommunityPinnedAsync(int roomId) => CommunityAsync<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityPinnedMessageDto>>(HttpMethod.Get, $"{Cm}rooms/{roomId}/pinned", null, "Could not read the pinned messages");

    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> MarkCommunityPinnedSeenAsync(int roomId) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{roomId}/pinned/seen", null, "That was not saved");
    /// <summary>
    /// A PUT with SetPinnedRequest carries the desired state, so the same call pins (true) and
    /// unpins (false). PinCommunityRoomAsync uses the same request type at room level.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> PinCommunityMessageAsync(int roomId, long messageId, bool pinned) => CommunityWriteAsync(HttpMethod.Put, $"{Cm}rooms/{roomId}/messages/{messageId}/pin", new Raldalio.Application.DTOs.Community.SetPinnedRequest { Pinned = pinned }, "That was not saved");
    /// <summary>
    /// The search text is percent-encoded before it goes after q=, so "a&amp;b" becomes "a%26b" and
    /// cannot split the query. A null text makes Uri.EscapeDataString throw ArgumentNullException
    /// before any request is built.
    /// </summary>
    public System.Threading.Tasks.Task<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunitySearchHitDto>> SearchCommunityRoomAsync(int roomId, string text) => CommunityAsync<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunitySearchHitDto>>(HttpMethod.Get, $"{Cm}rooms/{roomId}/search?q={Uri.EscapeDataString(text)}", null, "The search did not run");

    /// <summary>
    /// Minutes is a nullable int copied into MutePeriodRequest as given. Nothing here checks it for
    /// range, sign or null before sending.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> MuteCommunityRoomNotificationsAsync(int roomId, int? minutes) => CommunityWriteAsync(HttpMethod.Put, $"{Cm}rooms/{roomId}/notify-mute", new Raldalio.Application.DTOs.Community.MutePeriodRequest { Minutes = minutes }, "That was not saved");
    /// <summary>
    /// Like pinning, pausing is a PUT of the wanted boolean state, so one method both pauses and
    /// resumes the room.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> PauseCommunityRoomAsync(int roomId, bool paused) => CommunityWriteAsync(HttpMethod.Put, $"{Cm}rooms/{roomId}/paused", new Raldalio.Application.DTOs.Community.SetPausedRequest { Paused = paused }, "That was not saved");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> CloseCommunityRoomAsync(int roomId) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{roomId}/close", null, "The room was not closed");
    /// <summary>
    /// Typing signals are best effort. Every exception from the write is swallowed, so the returned
    /// task completes without fault even when the request fails.
    /// </summary>
    public async System.Threading.Tasks.Task NotifyCommunityRoomTypingAsync(int roomId)
    {
        try { await CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{roomId}/typing", null, "typing"); } catch { }
    }
    /// <summary>
    /// Returns the names the server reports as typing, or a new empty list on any exception. A
    /// failed poll therefore looks exactly like nobody typing.
    /// </summary>
    public async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetCommunityRoomTypingAsync(int roomId)
    {
        try { return await CommunityAsync<System.Collections.Generic.List<string>>(HttpMethod.Get, $"{Cm}rooms/{roomId}/typing", null, "typing"); } catch { return new System.Collections.Generic.List<string>(); }
    }
    /// <summary>
    /// Same best-effort pattern as the room version, but keyed by chat id under chats/ instead of
    /// rooms/.
    /// </summary>
    public async System.Threading.Tasks.Task NotifyCommunityChatTypingAsync(int chatId)
    {
        try { await CommunityWriteAsync(HttpMethod.Post, $"{Cm}chats/{chatId}/typing", null, "typing"); } catch { }
    }
    /// <summary>
    /// Any exception yields an empty list, matching the room typing read above.
    /// </summary>
    public async System.Threading.Tasks.Task<System.Collections.Generic.List<string>> GetCommunityChatTypingAsync(int chatId)
    {
        try { return await CommunityAsync<System.Collections.Generic.List<string>>(HttpMethod.Get, $"{Cm}chats/{chatId}/typing", null, "typing"); } catch { return new System.Collections.Generic.List<string>(); }
    }
    /// <summary>
    /// A person is reported by participant id under people/, separate from the room, message and
    /// feed report routes that take the same CommunityReportRequest type.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ReportCommunityPersonAsync(int participantId, Raldalio.Application.DTOs.Community.CommunityReportRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}people/{participantId}/report", request, "Your report was not sent");
    /// <summary>
    /// The wanted muted state is sent with PUT, so true mutes the chat and false unmutes it.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> MuteCommunityChatAsync(int chatId, bool muted) => CommunityWriteAsync(HttpMethod.Put, $"{Cm}chats/{chatId}/muted", new Raldalio.Application.DTOs.Community.SetMutedRequest { Muted = muted }, "That was not saved");

    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> PinCommunityRoomAsync(int id, bool pinned) => CommunityWriteAsync(HttpMethod.Put, $"{Cm}rooms/{id}/pin", new Raldalio.Application.DTOs.Community.SetPinnedRequest { Pinned = pinned }, "That was not saved");
    /// <summary>
    /// The level string goes into SetNotificationLevelRequest unchecked. Any text, including null,
    /// is passed on to the server.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> SetCommunityNotificationLevelAsync(int id, string level) => CommunityWriteAsync(HttpMethod.Put, $"{Cm}rooms/{id}/notifications", new Raldalio.Application.DTOs.Community.SetNotificationLevelRequest { Level = level }, "That was not saved");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ReportCommunityRoomAsync(int id, Raldalio.Application.DTOs.Community.CommunityReportRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{id}/report", request, "The report was not sent");

    /// <summary>
    /// PUT replaces the room's settings with the caller's SaveCommunityRoomSettingsRequest, sent as
    /// given.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> SaveCommunityRoomSettingsAsync(int id, Raldalio.Application.DTOs.Community.SaveCommunityRoomSettingsRequest request) => CommunityWriteAsync(HttpMethod.Put, $"{Cm}rooms/{id}/settings", request, "The settings were not saved");
    public System.Threading.Tasks.Task<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityJoinRequestDto>> ListCommunityJoinRequestsAsync(int id) => CommunityAsync<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityJoinRequestDto>>(HttpMethod.Get, $"{Cm}rooms/{id}/join-requests", null, "Could not read the requests");
    /// <summary>
    /// The last path segment is chosen from the flag. For example, room 5, request 12 with approve
    /// false posts to Cm + "rooms/5/join-requests/12/decline", and approve true ends in "/approve".
    /// No body is sent.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> DecideCommunityJoinRequestAsync(int id, int requestId, bool approve) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{id}/join-requests/{requestId}/{(approve ? "approve" : "decline")}", null, "That was not saved");
    public System.Threading.Tasks.Task<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityRoomMemberDto>> ListCommunityMembersAsync(int id) => CommunityAsync<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityRoomMemberDto>>(HttpMethod.Get, $"{Cm}rooms/{id}/members", null, "Could not read the members");
    /// <summary>
    /// Muting a member takes a MuteMemberRequest body, while unmuting in the next method is a bare
    /// POST to a sibling route.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> MuteCommunityMemberAsync(int id, int participantId, Raldalio.Application.DTOs.Community.MuteMemberRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{id}/members/{participantId}/mute", request, "They were not muted");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> UnmuteCommunityMemberAsync(int id, int participantId) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{id}/members/{participantId}/unmute", null, "They were not unmuted");
    /// <summary>
    /// Builds its query from two pairs through Q and, like the room list, starts from the literal
    /// "api/community/rooms". "people-to-add" sits in the position a room id takes in the other
    /// routes.
    /// </summary>
    public System.Threading.Tasks.Task<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityPersonDto>> SearchCommunityPeopleToAddAsync(string audience, string search) => CommunityAsync<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityPersonDto>>(HttpMethod.Get, "api/community/rooms/people-to-add" + Q(("audience", audience), ("search", search)), null, "Could not search");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> AddCommunityMembersAsync(int roomId, Raldalio.Application.DTOs.Community.AddCommunityRoomMembersRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{roomId}/members", request, "No one was added");
    /// <summary>
    /// Removal is a POST to a member sub-route rather than a DELETE, and no body is sent.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> RemoveCommunityMemberAsync(int id, int participantId) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{id}/members/{participantId}/remove", null, "They were not removed");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> RequestCommunityHostChangeAsync(int id, Raldalio.Application.DTOs.Community.RequestHostChangeRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{id}/host-change-request", request, "The request was not sent");

    /// <summary>
    /// Can long-poll. waitSeconds goes into the query as wait, and poll is set only when it is
    /// above zero, so the default 0 gives an ordinary read. The token is forwarded so a caller can
    /// abandon a waiting poll. For example, room 3, after 120, before null, limit 50 and wait 25
    /// passes those four pairs to Q under rooms/3/messages with poll true.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityMessagePageDto> GetCommunityMessagesAsync(int roomId, long? after, long? before, int limit, int waitSeconds = 0, System.Threading.CancellationToken cancel = default) => CommunityOrNullAsync<Raldalio.Application.DTOs.Community.CommunityMessagePageDto>(HttpMethod.Get, $"{Cm}rooms/{roomId}/messages" + Q(("after", after), ("before", before), ("limit", limit), ("wait", waitSeconds)), "Could not read the messages", poll: waitSeconds > 0, cancel: cancel);
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> PostCommunityMessageAsync(int roomId, Raldalio.Application.DTOs.Community.PostCommunityMessageRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{roomId}/messages", request, "The message was not sent");
    /// <summary>
    /// Editing and deleting in the next method share the rooms/{roomId}/messages/{messageId} path
    /// and differ only by PUT or DELETE.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> EditCommunityMessageAsync(int roomId, long messageId, Raldalio.Application.DTOs.Community.EditCommunityMessageRequest request) => CommunityWriteAsync(HttpMethod.Put, $"{Cm}rooms/{roomId}/messages/{messageId}", request, "The message was not changed");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> DeleteCommunityMessageAsync(int roomId, long messageId) => CommunityWriteAsync(HttpMethod.Delete, $"{Cm}rooms/{roomId}/messages/{messageId}", null, "The message was not removed");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ReportCommunityMessageAsync(int roomId, long messageId, Raldalio.Application.DTOs.Community.CommunityReportRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}rooms/{roomId}/messages/{messageId}/report", request, "The report was not sent");

    /// <summary>
    /// limit always goes into the query, while beforeId is appended only when it has a value.
    /// beforeId 500 with the default limit gives feed?limit=20&amp;beforeId=500, and null gives
    /// feed?limit=20.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityFeedPageDto> GetCommunityFeedAsync(long? beforeId, int limit = 20) => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityFeedPageDto>(HttpMethod.Get, $"{Cm}feed?limit={limit}" + (beforeId.HasValue ? $"&beforeId={beforeId.Value}" : ""), null, "Could not read the feed");
    /// <summary>
    /// Creating a post uses the literal "api/community/feed" route rather than the Cm prefix used
    /// by the other feed calls.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> PostToCommunityFeedAsync(Raldalio.Application.DTOs.Community.PostCommunityFeedRequest request) => CommunityWriteAsync(HttpMethod.Post, "api/community/feed", request, "The post was not sent");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> EditCommunityFeedPostAsync(long postId, Raldalio.Application.DTOs.Community.EditCommunityFeedRequest request) => CommunityWriteAsync(HttpMethod.Put, $"{Cm}feed/{postId}", request, "The post was not changed");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> DeleteCommunityFeedPostAsync(long postId) => CommunityWriteAsync(HttpMethod.Delete, $"{Cm}feed/{postId}", null, "The post was not removed");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ReportCommunityFeedPostAsync(long postId, Raldalio.Application.DTOs.Community.CommunityReportRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}feed/{postId}/report", request, "The report was not sent");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityFeedCommentsDto> GetCommunityFeedCommentsAsync(long postId) => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityFeedCommentsDto>(HttpMethod.Get, $"{Cm}feed/{postId}/comments", null, "Could not read the comments");
    /// <summary>
    /// Commenting reuses EditCommunityFeedRequest as its body type, the same one used to edit posts
    /// and comments.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> CommentOnCommunityFeedPostAsync(long postId, Raldalio.Application.DTOs.Community.EditCommunityFeedRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}feed/{postId}/comments", request, "The comment was not sent");
    /// <summary>
    /// Comment routes are keyed by comment id alone under feed/comments/, so editing, deleting,
    /// reporting and reacting need no post id.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> EditCommunityFeedCommentAsync(long commentId, Raldalio.Application.DTOs.Community.EditCommunityFeedRequest request) => CommunityWriteAsync(HttpMethod.Put, $"{Cm}feed/comments/{commentId}", request, "The comment was not changed");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> DeleteCommunityFeedCommentAsync(long commentId) => CommunityWriteAsync(HttpMethod.Delete, $"{Cm}feed/comments/{commentId}", null, "The comment was not removed");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ReportCommunityFeedCommentAsync(long commentId, Raldalio.Application.DTOs.Community.CommunityReportRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}feed/comments/{commentId}/report", request, "The report was not sent");
    /// <summary>
    /// Feed posts and comments react through the same ReactRequest wrapper as room messages, each
    /// under its own reactions route.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ReactToCommunityFeedPostAsync(long postId, string emoji) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}feed/{postId}/reactions", new Raldalio.Application.DTOs.Community.ReactRequest { Emoji = emoji }, "That was not saved");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ReactToCommunityFeedCommentAsync(long commentId, string emoji) => CommunityWriteAsync(HttpMethod.Post, $"{Cm}feed/comments/{commentId}/reactions", new Raldalio.Application.DTOs.Community.ReactRequest { Emoji = emoji }, "That was not saved");
    /// <summary>
    /// Sends one picture as multipart form data and decodes the server's upload result. The alt
    /// text, when given, goes in the query rather than the form.
    /// </summary>
    public async System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityFeedImageUploadResultDto> UploadCommunityFeedImageAsync(string fileName, string contentType, byte[] content, string altText)
    {
        // Blank or whitespace alt text adds no query. Otherwise it is encoded, so "red car" gives
        // "api/community/feed/images?altText=red%20car".
        var q = "api/community/feed/images" + (string.IsNullOrWhiteSpace(altText) ? "" : "?altText=" + Uri.EscapeDataString(altText));
        var req = CreateAuthenticatedRequest(HttpMethod.Post, q);
        var form = new MultipartFormDataContent();
        // The raw bytes become the single file part. A null array makes ByteArrayContent throw
        // ArgumentNullException before anything is sent.
        var file = new ByteArrayContent(content);
        // A blank or whitespace content type falls back to application/octet-stream, so the part
        // always carries a media type.
        file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
        // The part is added under the MailFileField form name, with fileName as the file name in
        // the part's disposition.
        form.Add(file, MailFileField, fileName);
        req.Content = form;
        // HttpClient.SendAsync does not throw for error status codes, so the response, whatever
        // its status, goes to UnwrapApiResponseAsync together with the failure text.
        var resp = await _httpClient.SendAsync(req);
        return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Community.CommunityFeedImageUploadResultDto>(resp, "The picture was not added");
    }
    /// <summary>
    /// Pictures are fetched by image id through the ordinary read helper, with the result decoded
    /// into CommunityFeedImageContentDto.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityFeedImageContentDto> GetCommunityFeedImageAsync(long imageId) => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityFeedImageContentDto>(HttpMethod.Get, $"{Cm}feed/images/{imageId}", null, "Could not read the picture");
    /// <summary>
    /// Defaults to 8 hits. The query is encoded like the room search, so a null query throws
    /// ArgumentNullException before any request is built.
    /// </summary>
    public System.Threading.Tasks.Task<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityFeedSearchHitDto>> SearchCommunityFeedAsync(string query, int limit = 8) => CommunityAsync<System.Collections.Generic.List<Raldalio.Application.DTOs.Community.CommunityFeedSearchHitDto>>(HttpMethod.Get, $"{Cm}feed/search?limit={limit}&q={Uri.EscapeDataString(query)}", null, "Could not search the feed");

    /// <summary>
    /// Mirrors the staff feed read under feed/client, with the same paging rule: limit always sent,
    /// beforeId only when present.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityFeedPageDto> GetCommunityClientFeedAsync(long? beforeId, int limit = 20) => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityFeedPageDto>(HttpMethod.Get, $"{Cm}feed/client?limit={limit}" + (beforeId.HasValue ? $"&beforeId={beforeId.Value}" : ""), null, "Could not read the client feed");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityFeedCommentsDto> GetCommunityClientFeedCommentsAsync(long postId) => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityFeedCommentsDto>(HttpMethod.Get, $"{Cm}feed/client/{postId}/comments", null, "Could not read the comments");
    /// <summary>
    /// Client feed pictures have their own route under feed/client/images, separate from the
    /// ordinary feed picture route.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityFeedImageContentDto> GetCommunityClientFeedImageAsync(long imageId) => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityFeedImageContentDto>(HttpMethod.Get, $"{Cm}feed/client/images/{imageId}", null, "Could not read the picture");

    /// <summary>
    /// Staff routes use the Cs prefix instead of Cm. The rest of this region follows the same
    /// wrapper pattern.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityStaffOverviewDto> GetCommunityStaffOverviewAsync() => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityStaffOverviewDto>(HttpMethod.Get, Cs + "overview", null, "Could not read the overview");

    /// <summary>
    /// All three filters reach the query as pairs given to Q. roomId is a nullable int, and the
    /// caller's nulls are passed on to Q as they are.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityReportListDto> ListCommunityReportsAsync(string status, string reason, int? roomId) => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityReportListDto>(HttpMethod.Get, Cs + "reports" + Q(("status", status), ("reason", reason), ("roomId", roomId)), null, "Could not read the reports");
    /// <summary>
    /// A single report is read with CommunityOrNullAsync, like the room detail, rather than
    /// CommunityAsync.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityReportDetailDto> GetCommunityReportAsync(int id) => CommunityOrNullAsync<Raldalio.Application.DTOs.Community.CommunityReportDetailDto>(HttpMethod.Get, $"{Cs}reports/{id}", "Could not read the report");
    /// <summary>
    /// Staff actions on a report are POSTed as a CommunityReportActionRequest. Notes and reopening
    /// in the next methods use their own sub-routes.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ActOnCommunityReportAsync(int id, Raldalio.Application.DTOs.Community.CommunityReportActionRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cs}reports/{id}/actions", request, "That was not done");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> AddCommunityReportNoteAsync(int id, Raldalio.Application.DTOs.Community.CommunityStaffNoteRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cs}reports/{id}/notes", request, "The note was not saved");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ReopenCommunityReportAsync(int id) => CommunityWriteAsync(HttpMethod.Post, $"{Cs}reports/{id}/reopen", null, "The report was not reopened");
    /// <summary>
    /// Reads the chat behind a report, keyed by report id rather than chat id, under the staff
    /// reports route.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityDirectReviewDto> ReadCommunityReportedChatAsync(int reportId) => CommunityOrNullAsync<Raldalio.Application.DTOs.Community.CommunityDirectReviewDto>(HttpMethod.Get, $"{Cs}reports/{reportId}/chat", "Could not read the chat");

    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityStaffRoomListDto> ListCommunityStaffRoomsAsync() => CommunityAsync<Raldalio.Application.DTOs.Community.CommunityStaffRoomListDto>(HttpMethod.Get, Cs + "rooms", null, "Could not read the rooms");
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityStaffRoomDetailDto> GetCommunityStaffRoomAsync(int id) => CommunityOrNullAsync<Raldalio.Application.DTOs.Community.CommunityStaffRoomDetailDto>(HttpMethod.Get, $"{Cs}rooms/{id}", "Could not read the room");
    /// <summary>
    /// Staff message paging passes only before and limit to Q. There is no after or wait, so this
    /// read never long-polls, unlike GetCommunityMessagesAsync.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityStaffMessagePageDto> ReadCommunityStaffRoomMessagesAsync(int id, long? before, int limit) => CommunityOrNullAsync<Raldalio.Application.DTOs.Community.CommunityStaffMessagePageDto>(HttpMethod.Get, $"{Cs}rooms/{id}/messages" + Q(("before", before), ("limit", limit)), "Could not read the messages");
    /// <summary>
    /// Room-level staff actions mirror report actions: a POST of CommunityStaffRoomActionRequest to
    /// the room's actions route.
    /// </summary>
    public System.Threading.Tasks.Task<Raldalio.Application.DTOs.Community.CommunityResultDto> ActOnCommunityRoomAsync(int id, Raldalio.Application.DTOs.Community.CommunityStaffRoomActionRequest request) => CommunityWriteAsync(HttpMethod.Post, $"{Cs}rooms/{id}/actions", request, "That was not done");
    #endregion
}
