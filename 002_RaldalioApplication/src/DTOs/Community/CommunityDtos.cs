using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Community
{
    // ---------------------------------------------------------------
    // Rooms
    // ---------------------------------------------------------------
    public sealed class CommunityRoomCardDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        /// <summary>
        /// Audience, PostMode and Status are plain strings, not enums, so System.Text.Json sends
        /// and reads them as the words themselves; a value outside the expected set is still
        /// accepted here.
        /// </summary>
        public string Audience { get; set; } = "Clients";
        public string PostMode { get; set; } = "Chat";
        public string Status { get; set; } = "Active";
        public int HostParticipantId { get; set; }
        public string HostName { get; set; } = string.Empty;
        /// <summary>
        /// Number of members in the room; StaffMemberCount is kept as its own field, so a client
        /// cannot work one out from the other.
        /// </summary>
        public int MemberCount { get; set; }
        public int StaffMemberCount { get; set; }
        /// <summary>True when the signed-in person is a member of this room.</summary>
        public bool IsMember { get; set; }
        /// <summary>True when the signed-in person is the room's host.</summary>
        public bool IsHost { get; set; }
        /// <summary>True when the host has put the room on pause.</summary>
        public bool PausedByHost { get; set; }
        public bool IsPinned { get; set; }
        /// <summary>
        /// Unread count for this room as seen by the signed-in person; the live pulse carries the
        /// same figure per room in CommunityPulseDto.RoomUnread.
        /// </summary>
        public int Unread { get; set; }
        public string? LastMessagePreview { get; set; }
        public DateTime? LastMessageUtc { get; set; }
        /// <summary>
        /// RequestPending and RequestedUtc describe the signed-in person's own join request;
        /// RequestedUtc stays null when no request is open.
        /// </summary>
        public bool RequestPending { get; set; }
        /// <summary>How many people are waiting for host approval. Only the host ever sees a non-zero value.</summary>
        public int OpenJoinRequests { get; set; }
        /// <summary>True when people must be approved by the host before they can join.</summary>
        public bool RequireJoinApproval { get; set; }
        public DateTime? RequestedUtc { get; set; }
        public DateTime CreatedUtc { get; set; }
    }

    /// <summary>
    /// The three lists group room cards for one person: rooms they belong to, rooms they can find,
    /// and rooms they have asked to join. Every list starts empty rather than null, so a client can
    /// loop over it without a null check.
    /// </summary>
    public sealed class CommunityRoomListDto
    {
        public List<CommunityRoomCardDto> Mine { get; set; } = new();
        public List<CommunityRoomCardDto> Discover { get; set; } = new();
        public List<CommunityRoomCardDto> Sent { get; set; } = new();
    }

    public sealed class CommunityRoomDetailDto
    {
        /// <summary>
        /// Detail wraps the card instead of copying its fields, so list and detail views share one
        /// shape for the common data.
        /// </summary>
        public CommunityRoomCardDto Card { get; set; } = new();
        public string? Rules { get; set; }
        /// <summary>
        /// SlowModeSeconds is the room's setting; SlowModeWaitSeconds is the time still left for
        /// this person. For example, with a setting of 30 and a message sent 10 seconds ago, the
        /// wait is 20.
        /// </summary>
        public int SlowModeSeconds { get; set; }
        public bool AllowLinks { get; set; }
        /// <summary>True when the signed-in person may put images into a room's chat and feed.</summary>
        public bool AllowImages { get; set; }
        /// <summary>This person's own mute in this room, and when it ends.</summary>
        public bool IsMuted { get; set; }
        public DateTime? MutedUntilUtc { get; set; }
        /// <summary>The host's own pause in this room, in words — empty when the room isn't paused.</summary>
        public string? PauseReason { get; set; }
        /// <summary>The host's "who may post" setting — plain words, empty when anyone in the room may post.</summary>
        public string? CannotPostReason { get; set; }
        /// <summary>How long one must wait between two messages (so Slow mode depends on it) — only in the signed-in person's own room record.</summary>
        public int SlowModeWaitSeconds { get; set; }
        /// <summary>True when this person was banned from this room.</summary>
        public bool IsBannedFromRoom { get; set; }
        public DateTime? NotifyMutedUntilUtc { get; set; }
        public DateTime? PausedUtc { get; set; }
        public string? PausedByName { get; set; }
        /// <summary>
        /// NotificationLevel is one of "All", "Mentions" or "None", the same words
        /// SetNotificationLevelRequest accepts.
        /// </summary>
        public string NotificationLevel { get; set; } = "All";
    }

    public sealed class CreateCommunityRoomRequest
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? Rules { get; set; }
        public string Audience { get; set; } = "Clients";
        public string PostMode { get; set; } = "Chat";
        /// <summary>
        /// Ids of people to add as members when the room is created; an empty list makes a room
        /// with only its creator.
        /// </summary>
        public List<int> MemberParticipantIds { get; set; } = new();
    }

    public sealed class AddCommunityRoomMembersRequest
    {
        public List<int> ParticipantIds { get; set; } = new();
    }

    /// <summary>The host's notes about how a room works. "Seconds to wait between messages" (0 is off) and pictures; links are always off.</summary>
    public sealed class SaveCommunityRoomSettingsRequest
    {
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string PostMode { get; set; } = "Chat";
        /// <summary>
        /// Defaults to true, so a request that leaves this field out makes a room that needs host
        /// approval to join.
        /// </summary>
        public bool RequireJoinApproval { get; set; } = true;
        /// <summary>
        /// 0 turns slow mode off.
        /// </summary>
        public int SlowModeSeconds { get; set; }
        /// <summary>Kept so older apps aren't turned away — the room never lets people post clickable links any more.</summary>
        public bool AllowLinks { get; set; }
        /// <summary>
        /// Defaults to true, so leaving the field out allows pictures.
        /// </summary>
        public bool AllowImages { get; set; } = true;
        public string? Rules { get; set; }
    }

    public sealed class CommunityRoomMemberDto
    {
        public int ParticipantId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string Initials { get; set; } = string.Empty;
        public string Kind { get; set; } = "Client";
        /// <summary>
        /// Role and Kind are plain strings. Kind separates clients from staff, as in the "Client"
        /// default.
        /// </summary>
        public string Role { get; set; } = "Member";
        public bool IsMuted { get; set; }
        public DateTime JoinedUtc { get; set; }
        /// <summary>True when this row is the signed-in person.</summary>
        public bool IsMe { get; set; }
        public bool IsBlockedByMe { get; set; }
        public bool IsFriend { get; set; }
        /// <summary>
        /// FriendRequestPending, IsFriend and CanBefriend describe how this row relates to the
        /// signed-in person, not to the room.
        /// </summary>
        public bool FriendRequestPending { get; set; }
        public bool CanBefriend { get; set; }
        public bool IsOnline { get; set; }
        /// <summary>When this person has been muted by a staff member, until when.</summary>
        public DateTime? MutedUntilUtc { get; set; }
    }

    public sealed class JoinCommunityRoomRequest
    {
        public string? Message { get; set; }
    }

    public sealed class SetPinnedRequest
    {
        public bool Pinned { get; set; }
    }

    public sealed class SetNotificationLevelRequest
    {
        /// <summary>All, Mentions, or None.</summary>
        public string Level { get; set; } = "All";
    }

    public sealed class RequestHostChangeRequest
    {
        public string Reason { get; set; } = string.Empty;
        /// <summary>
        /// Optional; null means no successor is suggested.
        /// </summary>
        public int? SuggestedParticipantId { get; set; }
    }

    public sealed class MuteMemberRequest
    {
        /// <summary>Null forever, otherwise a number of minutes.</summary>
        public int? Minutes { get; set; }
        /// <summary>
        /// Optional reason; null sends the mute without one.
        /// </summary>
        public string? Reason { get; set; }
    }

    // ---------------------------------------------------------------
    // Room messages
    // ---------------------------------------------------------------
    public sealed class CommunityMessageDto
    {
        /// <summary>
        /// Message ids are long while room ids are int, because messages grow far faster than
        /// rooms.
        /// </summary>
        public long Id { get; set; }
        public int RoomId { get; set; }
        public int SenderParticipantId { get; set; }
        public bool SenderIsStaff { get; set; }
        public string SenderName { get; set; } = string.Empty;
        public string SenderInitials { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        /// <summary>
        /// Status is a plain word; "Visible" is the default for a normal message.
        /// </summary>
        public string Status { get; set; } = "Visible";
        public DateTime SentUtc { get; set; }
        public DateTime? EditedUtc { get; set; }
        public bool IsMine { get; set; }
        public bool IsPinned { get; set; }
        public bool ReportedByMe { get; set; }
        /// <summary>True only when the page is asked to keep a hidden message's text for a person who blocked its sender — shown to nobody else.</summary>
        public bool HiddenBecauseBlocked { get; set; }
        /// <summary>
        /// ReplyToPreview and ReplyToName are filled in next to the id, so a reply can be shown
        /// without fetching the original.
        /// </summary>
        public long? ReplyToMessageId { get; set; }
        public string? ReplyToPreview { get; set; }
        public string? ReplyToName { get; set; }
        public bool MentionsMe { get; set; }
        public bool CanEdit { get; set; }
        /// <summary>
        /// Reactions come already grouped per emoji with a count; an empty list means none.
        /// </summary>
        public List<CommunityReactionDto> Reactions { get; set; } = new();
        /// <summary>
        /// Mentions holds names as strings, not participant ids.
        /// </summary>
        public List<string> Mentions { get; set; } = new();
        // Moderation — only filled in for staff.
        public DateTime? PinnedUtc { get; set; }
        /// <summary>
        /// HiddenBody, OpenReportId and OpenReportUrgent belong to the moderation group above and
        /// stay empty for non-staff readers.
        /// </summary>
        public string? HiddenBody { get; set; }
        public int? OpenReportId { get; set; }
        public bool OpenReportUrgent { get; set; }
    }

    public sealed class SetPausedRequest
    {
        public bool Paused { get; set; }
    }

    public sealed class SetMutedRequest
    {
        /// <summary>True puts the room on silence. False brings it back.</summary>
        public bool Muted { get; set; }
    }

    public sealed class MutePeriodRequest
    {
        /// <summary>Null forever, otherwise a number of minutes.</summary>
        public int? Minutes { get; set; }
    }

    public sealed class CommunityMessagePageDto
    {
        public List<CommunityMessageDto> Messages { get; set; } = new();
        public string RoomStatus { get; set; } = "Active";
        /// <summary>
        /// LatestId is the newest message id in the room, and ReadUpToId is how far this person has
        /// read. Messages with ids between the two are unread. For example, 120 and 115 give five
        /// unread if the ids run without gaps.
        /// </summary>
        public long LatestId { get; set; }
        public long ReadUpToId { get; set; }
        /// <summary>
        /// HasOlder tells the client that older pages can still be asked for.
        /// </summary>
        public bool HasOlder { get; set; }
        /// <summary>The host's "who may post" setting, in words ("You'll be able to read, but will not be able to post anything here."), or nothing when anyone in the room may post.</summary>
        public string? CannotPostReason { get; set; }
        /// <summary>How long the signed-in person has to wait before posting here again — 0 when they may post at once. Filled in only when the host has turned Slow mode on.</summary>
        public int SlowModeWaitSeconds { get; set; }
    }

    public sealed class PostCommunityMessageRequest
    {
        public string Body { get; set; } = string.Empty;
        /// <summary>
        /// Optional id of the message being answered; null posts a plain message.
        /// </summary>
        public long? ReplyToMessageId { get; set; }
    }

    public sealed class EditCommunityMessageRequest
    {
        public string Body { get; set; } = string.Empty;
    }

    // ---------------------------------------------------------------
    // Reports
    // ---------------------------------------------------------------
    public sealed class CommunityReportRequest
    {
        /// <summary>
        /// Reason is a plain word that defaults to "Other"; Details is optional free text.
        /// </summary>
        public string Reason { get; set; } = "Other";
        public string? Details { get; set; }
    }

    // ---------------------------------------------------------------
    // Community friends
    // ---------------------------------------------------------------
    public sealed class CommunityPersonDto
    {
        public int ParticipantId { get; set; }
        public string DisplayName { get; set; } = string.Empty;
        public string Initials { get; set; } = string.Empty;
        public string Kind { get; set; } = "Client";
        /// <summary>
        /// FriendshipId is null when there is no friendship record between the two people.
        /// </summary>
        public int? FriendshipId { get; set; }
        /// <summary>
        /// Relationship is a plain word that defaults to "None" when the two people have no link.
        /// </summary>
        public string Relationship { get; set; } = "None";
        public bool CanBefriend { get; set; }
        public bool CanBlock { get; set; }
        public bool IsOnline { get; set; }
        /// <summary>
        /// SinceUtc is when the current relationship began; it stays null when there is none.
        /// </summary>
        public DateTime? SinceUtc { get; set; }
    }

    /// <summary>
    /// The four lists split people by their link to the signed-in person. Each one starts empty,
    /// not null.
    /// </summary>
    public sealed class CommunityFriendsDto
    {
        public List<CommunityPersonDto> Friends { get; set; } = new();
        public List<CommunityPersonDto> Incoming { get; set; } = new();
        public List<CommunityPersonDto> Sent { get; set; } = new();
        public List<CommunityPersonDto> Blocked { get; set; } = new();
    }

    public sealed class FriendRequestRequest
    {
        public int ParticipantId { get; set; }
    }

    public sealed class CommunityChatDto
    {
        public int Id { get; set; }
        public int OtherParticipantId { get; set; }
        public string OtherName { get; set; } = string.Empty;
        public string OtherInitials { get; set; } = string.Empty;
        public string Status { get; set; } = "Active";
        public string? LastMessagePreview { get; set; }
        public DateTime? LastMessageUtc { get; set; }
        public int Unread { get; set; }
        /// <summary>
        /// NotifyMuted only silences alerts; the chat itself stays open.
        /// </summary>
        public bool NotifyMuted { get; set; }
        public bool LastMessageMine { get; set; }
        public DateTime? FriendsSinceUtc { get; set; }
        /// <summary>Plain words saying why this person can't send a message right now — because this is the very first message (only the chat's creator may say hello first), or because that creator muted the chat this person can read in. Null when they may send.</summary>
        public string? CannotSendReason { get; set; }
    }

    public sealed class CommunityDirectMessageDto
    {
        public long Id { get; set; }
        public int ChatId { get; set; }
        public int SenderParticipantId { get; set; }
        public string SenderName { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public DateTime SentUtc { get; set; }
        public bool IsMine { get; set; }
        /// <summary>
        /// Deleted marks a removed message that still holds its place in the chat.
        /// </summary>
        public bool Deleted { get; set; }
        public bool ReportedByMe { get; set; }
        /// <summary>
        /// SeenUtc is when the other person saw the message; it stays null until then.
        /// </summary>
        public DateTime? SeenUtc { get; set; }
        public DateTime? EditedUtc { get; set; }
        public bool CanEdit { get; set; }
        public bool IsPinned { get; set; }
        public long? ReplyToMessageId { get; set; }
        public string? ReplyToPreview { get; set; }
        public string? ReplyToName { get; set; }
        public List<CommunityReactionDto> Reactions { get; set; } = new();
    }

    public sealed class CommunityDirectPageDto
    {
        public CommunityChatDto Chat { get; set; } = new();
        public List<CommunityDirectMessageDto> Messages { get; set; } = new();
        /// <summary>
        /// LatestId and HasOlder work as they do on the room message page.
        /// </summary>
        public long LatestId { get; set; }
        public bool HasOlder { get; set; }
    }

    // ---------------------------------------------------------------
    // Notices
    // ---------------------------------------------------------------
    public sealed class CommunityNoticeDto
    {
        public int Id { get; set; }
        public string Kind { get; set; } = "Info";
        public string Title { get; set; } = string.Empty;
        public string? Place { get; set; }
        public string? WhatHappened { get; set; }
        public string? WhatItMeans { get; set; }
        public string? WhatToDo { get; set; }
        public DateTime SentUtc { get; set; }
        public DateTime? EffectEndsUtc { get; set; }
        /// <summary>
        /// StillInEffect goes with EffectEndsUtc; a null end time has no set end.
        /// </summary>
        public bool StillInEffect { get; set; }
        public bool Read { get; set; }
        public bool Acknowledged { get; set; }
        public bool StaffSeeOpened { get; set; }
        public bool CanAcknowledge { get; set; }
        public bool CanDisagree { get; set; }
        public bool AppealSent { get; set; }
        /// <summary>
        /// AppealStatus and AppealReply stay null until an appeal is sent and answered.
        /// </summary>
        public string? AppealStatus { get; set; }
        public string? AppealReply { get; set; }
    }

    public sealed class CommunityNoticesDto
    {
        /// <summary>
        /// Notices split into Fresh and Earlier; each list starts empty.
        /// </summary>
        public List<CommunityNoticeDto> Fresh { get; set; } = new();
        public List<CommunityNoticeDto> Earlier { get; set; } = new();
    }

    public sealed class SendAppealRequest
    {
        public string Reason { get; set; } = string.Empty;
    }

    // ---------------------------------------------------------------
    // Activity
    // ---------------------------------------------------------------
    public sealed class CommunityPulseDto
    {
        public int UnreadNotices { get; set; }
        public int UnreadDirect { get; set; }
        public int OpenJoinRequests { get; set; }
        public int IncomingFriendRequests { get; set; }
        public int JoinAnswers { get; set; }
        /// <summary>
        /// The Staff fields are for staff views; other people have no use for them.
        /// </summary>
        public int StaffOpenReports { get; set; }
        public int StaffUrgentReports { get; set; }
        public int StaffOpenAppeals { get; set; }
        public int StaffRoomsWaiting { get; set; }
        /// <summary>Unread messages in each room this person belongs to, keyed by room id.</summary>
        public Dictionary<int, int> RoomUnread { get; set; } = new();
        /// <summary>Changes whenever any of the numbers above change.</summary>
        public string Token { get; set; } = string.Empty;
    }

    // ---------------------------------------------------------------
    // Reactions
    // ---------------------------------------------------------------
    public sealed class CommunityReactionDto
    {
        public string Emoji { get; set; } = string.Empty;
        /// <summary>
        /// Count can be larger than People, since People only holds the first few names.
        /// </summary>
        public int Count { get; set; }
        public bool Mine { get; set; }
        /// <summary>First few names behind the count — enough to show who reacted without asking for more.</summary>
        public List<string> People { get; set; } = new();
    }

    public sealed class CommunityMessageReactionsDto
    {
        /// <summary>
        /// Reactions for one message, sent on their own so one message can be refreshed without
        /// reloading the page.
        /// </summary>
        public long MessageId { get; set; }
        public List<CommunityReactionDto> Reactions { get; set; } = new();
    }

    public sealed class ReactRequest
    {
        /// <summary>An emoji, or any other small piece of text someone wants to tap — the page accepts anything up to eight characters.</summary>
        public string Emoji { get; set; } = string.Empty;
    }

    // ---------------------------------------------------------------
    // Feed
    // ---------------------------------------------------------------
    public sealed class CommunityFeedPageDto
    {
        public string Audience { get; set; } = "Client";
        public List<CommunityFeedPostDto> Posts { get; set; } = new();
        public bool HasMore { get; set; }
        /// <summary>
        /// LatestId is the newest post id; HasMore tells the client that more posts can be loaded.
        /// </summary>
        public long LatestId { get; set; }
        /// <summary>Null when the signed-in person may post here, otherwise plain words saying why not — for instance "Only staff can post here."</summary>
        public string? CannotPostReason { get; set; }
        /// <summary>True when this person may put pictures on a post here.</summary>
        public bool CanAddImages { get; set; }
        /// <summary>Null when they may, otherwise why not — for instance that this locked place's feed must stay words only.</summary>
        public string? CannotAddImagesReason { get; set; }
    }

    public sealed class CommunityFeedCommentsDto
    {
        public long PostId { get; set; }
        public List<CommunityFeedCommentDto> Comments { get; set; } = new();
        /// <summary>Null when the signed-in person may comment on this post, otherwise plain words saying why not — for instance "Commenting on this notice is only allowed for staff and the person the notice is about."</summary>
        public string? CannotCommentReason { get; set; }
    }

    public sealed class EditCommunityFeedRequest
    {
        public string Body { get; set; } = string.Empty;
    }

    public sealed class CommunityFeedImageUploadResultDto
    {
        /// <summary>Null on success, otherwise why the page would not take the picture.</summary>
        public string? Problem { get; set; }
        /// <summary>
        /// Image is filled in on success and Problem on failure, so a client checks Problem first.
        /// </summary>
        public CommunityFeedImageDto? Image { get; set; }
    }

    /// <summary>One picture's own bytes, sent back only when someone looks at the picture full size.</summary>
    public sealed class CommunityFeedImageContentDto
    {
        public long Id { get; set; }
        public string ContentType { get; set; } = string.Empty;
        /// <summary>
        /// The picture's bytes as a Base64 string, read together with ContentType to show it.
        /// </summary>
        public string Base64 { get; set; } = string.Empty;
    }

    public sealed class CommunityFeedSearchHitDto
    {
        public long PostId { get; set; }
        public string AuthorName { get; set; } = string.Empty;
        public bool AuthorIsStaff { get; set; }
        public DateTime PostedUtc { get; set; }
        /// <summary>Only the first couple of hundred characters, so the words that matched are easy to see.</summary>
        public string Snippet { get; set; } = string.Empty;
        /// <summary>True when the words were found in one of the replies, not in the headline itself.</summary>
        public bool InComment { get; set; }
    }

    public sealed class CommunityStaffOverviewDto
    {
        public int OpenReports { get; set; }
        public int UrgentReports { get; set; }
        public int OpenAppeals { get; set; }
        public int RoomsWaitingForApproval { get; set; }
        public int NoticesNeedingFollowUp { get; set; }
    }

    public sealed class CommunityReportRowDto
    {
        public int Id { get; set; }
        public string Kind { get; set; } = "Message";
        public string Source { get; set; } = "Client";
        public string Reason { get; set; } = "Other";
        /// <summary>
        /// Priority, Status, Kind, Source and Reason are plain words with the defaults shown.
        /// </summary>
        public string Priority { get; set; } = "Normal";
        public string Status { get; set; } = "Open";
        public string ReportedBy { get; set; } = string.Empty;
        public string? ReportedName { get; set; }
        /// <summary>What was written, or where this was reported from if it wasn't a message.</summary>
        public string Summary { get; set; } = string.Empty;
        public int? RoomId { get; set; }
        public string? RoomName { get; set; }
        /// <summary>
        /// ReporterCount is how many people reported the same thing, so several reports can show as
        /// one row.
        /// </summary>
        public int ReporterCount { get; set; }
        public DateTime CreatedUtc { get; set; }
        public string? ResolutionSummary { get; set; }
    }

    public sealed class CommunityReportQuoteDto
    {
        public string Who { get; set; } = string.Empty;
        public DateTime SentUtc { get; set; }
        public string Text { get; set; } = string.Empty;
        public bool IsReported { get; set; }
    }

    public sealed class CommunityReportEventDto
    {
        public DateTime OccurredUtc { get; set; }
        public string? ByName { get; set; }
        public string Kind { get; set; } = "Note";
        public string Text { get; set; } = string.Empty;
    }

    public sealed class CommunityReportDetailDto
    {
        public CommunityReportRowDto Row { get; set; } = new();
        public string Title { get; set; } = string.Empty;
        public string Subtitle { get; set; } = string.Empty;
        public string QuoteHeading { get; set; } = string.Empty;
        public List<CommunityReportQuoteDto> Quotes { get; set; } = new();
        /// <summary>
        /// History is one block of text, while Log holds separate dated events.
        /// </summary>
        public string History { get; set; } = string.Empty;
        public int? ReportedParticipantId { get; set; }
        public long? MessageId { get; set; }
        /// <summary>
        /// Actions lists the action kinds staff may take, as words that fit
        /// CommunityReportActionRequest.Kind.
        /// </summary>
        public List<string> Actions { get; set; } = new();
        public string? Advice { get; set; }
        public List<CommunityReportEventDto> Log { get; set; } = new();
        /// <summary>Staff's own private notes about this case — never shown to the people involved.</summary>
        public string? StaffNote { get; set; }
        public bool IsDirectMessage { get; set; }
    }

    public sealed class CommunityReportActionRequest
    {
        /// <summary>
        /// Kind names the action to take; it starts empty, so a request without it carries no
        /// action.
        /// </summary>
        public string Kind { get; set; } = string.Empty;
        public string? Reason { get; set; }
        public string? Message { get; set; }
        /// <summary>
        /// Minutes the action lasts when one is given. When it is null, the mute length comes from
        /// Category.
        /// </summary>
        public int? DurationMinutes { get; set; }
        /// <summary>The kind of rule being enforced ("Harassment", "Spam", "Child safety", "Self-harm", "Sexual content", "Private information", "Other") — decides how long an automatic mute chosen without writing a number lasts.</summary>
        public string? Category { get; set; }
        /// <summary>
        /// Nullable flags: null leaves the choice unset.
        /// </summary>
        public bool? TellPerson { get; set; }
        public bool? TellSupport { get; set; }
        public bool? BanFromRoom { get; set; }
        public bool? EveryRoom { get; set; }
    }

    public sealed class CommunityStaffNoteRequest
    {
        public string Text { get; set; } = string.Empty;
    }

    public sealed class CommunityReportListDto
    {
        public List<CommunityReportRowDto> Rows { get; set; } = new();
        public int OpenCount { get; set; }
        public int ResolvedCount { get; set; }
    }

    public sealed class CommunityDirectReviewDto
    {
        public int ReportId { get; set; }
        public string ReportedBy { get; set; } = string.Empty;
        public string Reason { get; set; } = string.Empty;
        public string Context { get; set; } = string.Empty;
        public DateTime ReportedUtc { get; set; }
        /// <summary>
        /// The message the report is about; Messages holds it and the nearby lines of the chat.
        /// </summary>
        public long ReportedMessageId { get; set; }
        public List<CommunityDirectMessageDto> Messages { get; set; } = new();
        /// <summary>True when the page could not return any of the chat lines older than the one reported — the page only supplies two lines on each side of the reported one.</summary>
        public bool EarlierHidden { get; set; }
        /// <summary>True when the page could not return any of the chat lines newer than the one reported — the page only supplies two lines on each side of the reported one.</summary>
        public bool LaterHidden { get; set; }
    }

    public sealed class CommunityStaffRoomRowDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Audience { get; set; } = "Clients";
        public string HostName { get; set; } = string.Empty;
        public string PostMode { get; set; } = "Chat";
        public string Status { get; set; } = "Active";
        public int MemberCount { get; set; }
        public int OpenReports { get; set; }
        public int UrgentReports { get; set; }
        public DateTime CreatedUtc { get; set; }
        public string CreatedByName { get; set; } = string.Empty;
    }

    public sealed class CommunityStaffRoomListDto
    {
        /// <summary>
        /// Waiting holds rooms still waiting for staff approval; Rooms holds the rest.
        /// </summary>
        public List<CommunityStaffRoomRowDto> Waiting { get; set; } = new();
        public List<CommunityStaffRoomRowDto> Rooms { get; set; } = new();
    }

    public sealed class CommunityStaffRoomDetailDto
    {
        public CommunityStaffRoomRowDto Row { get; set; } = new();
        public string? Rules { get; set; }
        public int SlowModeSeconds { get; set; }
        public bool AllowLinks { get; set; }
        public bool AllowImages { get; set; }
        public DateTime CreatedUtc { get; set; }
        public string? PauseReason { get; set; }
        public List<CommunityRoomMemberDto> Members { get; set; } = new();
        public List<CommunityReportRowDto> Reports { get; set; } = new();
        public List<CommunityReportEventDto> Activity { get; set; } = new();
    }

    public sealed class CommunityStaffRoomActionRequest
    {
        /// <summary>
        /// Kind names the staff room action; Reason and Text are optional extras it may use.
        /// </summary>
        public string Kind { get; set; } = string.Empty;
        public string? Reason { get; set; }
        public string? Text { get; set; }
    }

    public sealed class CommunityStaffMessagePageDto
    {
        /// <summary>
        /// Staff message page; HasOlder and LatestId work as they do on the member page.
        /// </summary>
        public List<CommunityMessageDto> Messages { get; set; } = new();
        public bool HasOlder { get; set; }
        public long LatestId { get; set; }
    }
}
