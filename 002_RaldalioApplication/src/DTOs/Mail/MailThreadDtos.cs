namespace Raldalio.Application.DTOs.Mail
{
    // ---- The list of threads ----

    /// <summary>Which threads to list (View: "all", "asks", "asked", "away"...), a page of them.</summary>
    public sealed class MailListRequest
    {
        public string View { get; set; } = "all";
        public string? Search { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
        /// <summary>Threads sent together as one send are listed as one row.</summary>
        public bool GathersSends { get; set; }
    }

    public sealed class MailListDto
    {
        public MailCountsDto Counts { get; set; } = new();
        public List<MailThreadRowDto> Rows { get; set; } = new();
        /// <summary>How many rows the view holds in all, of which Rows is one page.</summary>
        public int Total { get; set; }
    }

    /// <summary>How many threads there are in each view of the inbox.</summary>
    public sealed class MailCountsDto
    {
        public int All { get; set; }
        public int Unread { get; set; }
        public int Waiting { get; set; }
        public int AsksYou { get; set; }
        public int YouAsked { get; set; }
        public int Away { get; set; }
    }

    public sealed class MailThreadRowDto
    {
        public int Id { get; set; }
        public string Subject { get; set; } = string.Empty;
        public DateTime Activity { get; set; }
        public string? LastLine { get; set; }
        public string? LastLineBy { get; set; }
        /// <summary>The first names of the others on the thread.</summary>
        public List<string> People { get; set; } = new();
        public string? AddedYouBy { get; set; }
        public bool Unread { get; set; }
        public bool AsksYou { get; set; }
        public bool YouAsked { get; set; }
        public bool Answered { get; set; }
        public bool Pending { get; set; }
        public bool AwayIdle { get; set; }
        /// <summary>The send this thread is one copy of, when it was sent to several people each on their own.</summary>
        public MailThreadSendDto? Send { get; set; }
    }

    // ---- One thread ----

    public sealed class MailThreadDto
    {
        public int Id { get; set; }
        public string Subject { get; set; } = string.Empty;
        public string? ClientName { get; set; }
        public bool YouAreTheClient { get; set; }
        public List<MailPersonPickDto> People { get; set; } = new();
        public List<MailItemDto> Items { get; set; } = new();
        public List<MailAskWaitingDto> AsksYou { get; set; } = new();
        /// <summary>The messages a reply answers unless the writer picks others.</summary>
        public List<int> ReplyingToDefault { get; set; } = new();
        public int? FirstNewMessageId { get; set; }
        public int SentMessages { get; set; }
        public int SentFiles { get; set; }
        public DateTime? FirstSentAt { get; set; }
        public MailThreadSendDto? Send { get; set; }
        public bool Closed { get; set; }
        /// <summary>Put away from your list; AwayIdle when it was put away for being idle.</summary>
        public bool Away { get; set; }
        public bool AwayIdle { get; set; }
        public bool CanAddPeople { get; set; }
    }

    /// <summary>
    /// One line of a thread: a message (Kind "message") or what happened on it ("added",
    /// "left"...).
    /// </summary>
    public sealed class MailItemDto
    {
        public string Kind { get; set; } = "message";
        public int? MessageId { get; set; }
        public DateTime At { get; set; }
        public string? SenderName { get; set; }
        public string? SenderPosition { get; set; }
        public string? Body { get; set; }
        public bool IsYours { get; set; }
        public bool IsNew { get; set; }
        /// <summary>Written but held back until ReleaseAt, so it can still be taken back.</summary>
        public bool Pending { get; set; }
        public DateTime? ReleaseAt { get; set; }
        public bool AsksReply { get; set; }
        public MailAskedDto? Asked { get; set; }
        public List<MailReplyToDto> RepliesTo { get; set; } = new();
        public List<MailFileDto>? Files { get; set; }
        public List<MailLinkDto>? Links { get; set; }
        public List<MailOpenDto> Opens { get; set; } = new();
        public string? PersonName { get; set; }
        public string? PersonFirstName { get; set; }
        public bool PersonIsYou { get; set; }
        public string? ByName { get; set; }
        public bool ByIsYou { get; set; }
    }

    /// <summary>A message this one replies to: stated by the writer, or carried over as taken.</summary>
    public sealed class MailReplyToDto
    {
        public int AskMessageId { get; set; }
        public bool Carried { get; set; }
        public bool AskerIsYou { get; set; }
        public string? AskerName { get; set; }
    }

    /// <summary>Who a message asked for a reply, and where each of them stands.</summary>
    public sealed class MailAskedDto
    {
        /// <summary>You are asked and have not replied.</summary>
        public bool AsksYou { get; set; }
        /// <summary>You asked, and may stop asking.</summary>
        public bool CanStop { get; set; }
        public bool Hook { get; set; }
        public List<MailAskedPersonDto> People { get; set; } = new();
        public DateTime? StoppedAt { get; set; }
        public string? StoppedByName { get; set; }
        public bool StoppedByYou { get; set; }
        public bool AskerLeft { get; set; }
    }

    /// <summary>State: "asked", "replied" or "left".</summary>
    public sealed class MailAskedPersonDto
    {
        public int UserId { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool IsYou { get; set; }
        public string State { get; set; } = "asked";
        /// <summary>Your own reply, written and not sent yet.</summary>
        public bool Pending { get; set; }
        public DateTime? At { get; set; }
    }

    /// <summary>A message that asks you for a reply.</summary>
    public sealed class MailAskWaitingDto
    {
        public int MessageId { get; set; }
        public string AskerName { get; set; } = string.Empty;
        public DateTime At { get; set; }
        /// <summary>The start of the message.</summary>
        public string Start { get; set; } = string.Empty;
    }

    /// <summary>Who opened a message, and when.</summary>
    public sealed class MailOpenDto
    {
        public string Name { get; set; } = string.Empty;
        public DateTime At { get; set; }
    }

    public sealed class MailPersonDto
    {
        public int UserId { get; set; }
        public string Name { get; set; } = string.Empty;
        public bool IsYou { get; set; }
    }

    // ---- Writing ----

    public sealed class MailStartRequest
    {
        /// <summary>Set once per message, so a resend is not sent twice.</summary>
        public Guid SendKey { get; set; }
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public List<int> ToUserIds { get; set; } = new();
        public List<int> SeenByUserIds { get; set; } = new();
        public bool AsksReply { get; set; }
        public List<int> AskedUserIds { get; set; } = new();
        /// <summary>Each person gets a thread of their own.</summary>
        public bool Separate { get; set; }
        public List<int> FileIds { get; set; } = new();
        public List<MailLinkRequest> Links { get; set; } = new();
    }

    public sealed class MailReplyRequest
    {
        public Guid SendKey { get; set; }
        public string Body { get; set; } = string.Empty;
        public List<int> RepliesTo { get; set; } = new();
        public bool AsksReply { get; set; }
        public List<int> AskedUserIds { get; set; } = new();
        public List<int> FileIds { get; set; } = new();
        public List<MailLinkRequest> Links { get; set; } = new();
    }

    public sealed class MailSendWriteRequest
    {
        public Guid SendKey { get; set; }
        public string Body { get; set; } = string.Empty;
        public bool AsksReply { get; set; }
        public List<int> FileIds { get; set; } = new();
        public List<MailLinkRequest> Links { get; set; } = new();
    }

    public sealed class MailAddPeopleRequest
    {
        public Guid SendKey { get; set; }
        public List<int> UserIds { get; set; } = new();
    }

    /// <summary>What was written: the thread (or, sent separately, the send) and when it goes.</summary>
    public sealed class MailSentDto
    {
        public int ThreadId { get; set; }
        public int? SendId { get; set; }
        public int MessageId { get; set; }
        public DateTime ReleaseAt { get; set; }
    }

    /// <summary>A message taken back before it went, to be written again.</summary>
    public sealed class MailTakenBackDto
    {
        public string? Body { get; set; }
        public bool AsksReply { get; set; }
        public List<int> AskedUserIds { get; set; } = new();
        public List<MailFileDto> Files { get; set; } = new();
        public List<MailLinkDto> Links { get; set; } = new();
        /// <summary>Set when the message taken back started its thread.</summary>
        public MailSendStartDto? Start { get; set; }
        public int? SendId { get; set; }
        public bool SendGone { get; set; }
        public List<int> RepliesTo { get; set; } = new();
        public int? ThreadId { get; set; }
        public bool ThreadGone { get; set; }
    }

    /// <summary>The start of a thread, as it was, so it can be written again.</summary>
    public sealed class MailSendStartDto
    {
        public string Subject { get; set; } = string.Empty;
        public List<MailPersonPickDto> To { get; set; } = new();
        public List<MailPersonPickDto> SeenBy { get; set; } = new();
    }

    public sealed class MailAskStopDto
    {
        public int MessageId { get; set; }
        public int Stopped { get; set; }
    }

    // ---- Sent together ----

    public sealed class MailThreadSendDto
    {
        public int SendId { get; set; }
        public int Copies { get; set; }
        public string StarterName { get; set; } = string.Empty;
        public bool StarterIsYou { get; set; }
        /// <summary>Whether this copy is for you rather than started by you.</summary>
        public bool YouAreFor { get; set; }
        public string ForName { get; set; } = string.Empty;
        public DateTime CreatedAt { get; set; }
        /// <summary>How many of the copies are not read yet.</summary>
        public int UnreadCopies { get; set; }
    }

    public sealed class MailSendDto
    {
        public int SendId { get; set; }
        public string Subject { get; set; } = string.Empty;
        public int Copies { get; set; }
        public string StarterName { get; set; } = string.Empty;
        public bool StarterIsYou { get; set; }
        public DateTime CreatedAt { get; set; }
        public List<MailSendMessageDto> Messages { get; set; } = new();
        public List<MailSendRowDto> Rows { get; set; } = new();
        /// <summary>How many copies are still open to write on (those whose person has not left).</summary>
        public int WriteTo { get; set; }
        public int UnreadCopies { get; set; }
        /// <summary>Whether the send's threads are put away.</summary>
        public bool Away { get; set; }
        /// <summary>Whether one of your asks on it can still be stopped.</summary>
        public bool CanStopAsking { get; set; }
        /// <summary>Those besides the people it was sent to who have read it.</summary>
        public List<MailPersonDto> SeenBy { get; set; } = new();
    }

    public sealed class MailSendMessageDto
    {
        public int MessageId { get; set; }
        public DateTime At { get; set; }
        public string? SenderName { get; set; }
        public string? Body { get; set; }
        public bool IsYours { get; set; }
        public bool Pending { get; set; }
        public DateTime? ReleaseAt { get; set; }
        public int Copies { get; set; }
        public MailSendAskedDto? Asked { get; set; }
        public List<int> RepliesTo { get; set; } = new();
        public List<MailFileDto>? Files { get; set; }
        public List<MailLinkDto>? Links { get; set; }
    }

    /// <summary>Counts over every copy of a send: asked, replied, stopped, and who is still to reply.</summary>
    public sealed class MailSendAskedDto
    {
        public int People { get; set; }
        public int Replied { get; set; }
        public int Stopped { get; set; }
        public List<string> StillToReply { get; set; } = new();
        public bool CanStop { get; set; }
    }

    /// <summary>One copy of a send: the person's thread and where it stands.</summary>
    public sealed class MailSendRowDto
    {
        public int ThreadId { get; set; }
        public string Name { get; set; } = string.Empty;
        public DateTime? RepliedAt { get; set; }
        public bool Unanswered { get; set; }
        public bool StillToReply { get; set; }
        public bool Left { get; set; }
        public bool Unread { get; set; }
        public string? Position { get; set; }
        /// <summary>The start of the person's reply, shown under their name.</summary>
        public string? ReplyStart { get; set; }
        public bool AsksYou { get; set; }
        public bool Away { get; set; }
    }

    // ---- People and groups to write to ----

    public sealed class MailPersonPickDto
    {
        public int UserId { get; set; }
        public string Name { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string? Position { get; set; }
        public bool IsClient { get; set; }
        public bool IsYou { get; set; }
    }

    /// <summary>A group, team or own group to write to (Kind "mine", "group", "team", "system").</summary>
    public sealed class MailGroupChoiceDto
    {
        public string Kind { get; set; } = string.Empty;
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? OfficeName { get; set; }
        /// <summary>The team's leader, for a team.</summary>
        public string? Under { get; set; }
        public int? People { get; set; }
    }

    public sealed class MailGroupPeopleDto
    {
        public string Kind { get; set; } = string.Empty;
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public List<MailPersonPickDto> People { get; set; } = new();
        /// <summary>How many of the group the server left out.</summary>
        public int LeftOut { get; set; }
    }

    public sealed class MailOwnGroupRequest
    {
        public int? Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public List<int> UserIds { get; set; } = new();
    }

    /// <summary>The people around a client's plan, and why each is offered.</summary>
    public sealed class MailPlanPeopleDto
    {
        public int ClientId { get; set; }
        public string ClientName { get; set; } = string.Empty;
        /// <summary>Whether the client is the caller's own.</summary>
        public bool Yours { get; set; }
        public List<MailPlanPersonDto> People { get; set; } = new();
    }

    public sealed class MailPlanPersonDto
    {
        public MailPersonPickDto Person { get; set; } = new();
        public bool TeamLeader { get; set; }
        public bool Assessed { get; set; }
        public bool AssessmentOpen { get; set; }
        public int? JournalDaysAgo { get; set; }
    }

    // ---- Files and links ----

    public sealed class MailFileDto
    {
        public int Id { get; set; }
        public string FileName { get; set; } = string.Empty;
        public string ContentType { get; set; } = string.Empty;
        public long Bytes { get; set; }
        public int? Width { get; set; }
        public int? Height { get; set; }
        /// <summary>When the file stops being kept.</summary>
        public DateTime? ExpiresAt { get; set; }
    }

    public sealed class MailFileContentDto
    {
        public byte[] Bytes { get; set; } = [];
        public string ContentType { get; set; } = "application/octet-stream";
        public string FileName { get; set; } = string.Empty;
    }

    /// <summary>A record named in a message: its kind and key, and what the reader may see of it.</summary>
    public sealed class MailLinkDto
    {
        public string Kind { get; set; } = string.Empty;
        public string RecordKey { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        public string? Detail { get; set; }
        public bool CanOpen { get; set; }
    }

    public sealed class MailLinkRequest
    {
        public string Kind { get; set; } = string.Empty;
        public string RecordKey { get; set; } = string.Empty;
    }

    public sealed class MailLinksRequest
    {
        public List<MailLinkRequest> Links { get; set; } = new();
    }

    // ---- Writing help ----

    public sealed class MailAssistRequest
    {
        public MailAssistMode Mode { get; set; }
        public string Body { get; set; } = string.Empty;
        public string? Instruction { get; set; }
        public string? Previous { get; set; }
    }

    public sealed class MailAssistResultDto
    {
        public string Body { get; set; } = string.Empty;
        public string? Note { get; set; }
        /// <summary>Why nothing was written, when the assistant could not.</summary>
        public string? Problem { get; set; }
    }
}
