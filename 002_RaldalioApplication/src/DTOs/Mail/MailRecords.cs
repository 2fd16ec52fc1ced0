namespace Raldalio.Application.DTOs.Mail;

public sealed class MailAddPeopleRequest
{
    public string SendKey { get; set; } = string.Empty;
    public List<int> UserIds { get; set; } = new();
}

public sealed class MailAskStopDto
{
}

public sealed class MailAssistRequest
{
    public string Body { get; set; } = string.Empty;
    public string Instruction { get; set; } = string.Empty;
    public string Mode { get; set; } = string.Empty;
    public string Previous { get; set; } = string.Empty;
}

public sealed class MailAssistResultDto
{
    public string Body { get; set; } = string.Empty;
    public string? Note { get; set; }
}

public sealed class MailFileContentDto
{
    public string Bytes { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;
}

public sealed class MailFileDto
{
    public string Bytes { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;
    public DateTime? ExpiresAt { get; set; }
    public string FileName { get; set; } = string.Empty;
    public int Height { get; set; }
    public int Id { get; set; }
    public int Width { get; set; }
}

public sealed class MailGroupChoiceDto
{
    public int Id { get; set; }
    public string Kind { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? OfficeName { get; set; }
    public string? People { get; set; }
    public string? Under { get; set; }
    public int UserId { get; set; }
}

public sealed class MailGroupPeopleDto
{
}

public sealed class MailLinkDto
{
    public bool CanOpen { get; set; }
    public string Detail { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public string RecordKey { get; set; } = string.Empty;
    public string? Title { get; set; }
}

public sealed class MailLinksRequest
{
    public string Links { get; set; } = string.Empty;
}

public sealed class MailListDto
{
    public string Counts { get; set; } = string.Empty;
    public List<string> Rows { get; set; } = new();
}

public sealed class MailListRequest
{
    public bool GathersSends { get; set; }
    public string Search { get; set; } = string.Empty;
    public int Skip { get; set; }
    public int Take { get; set; }
    public string View { get; set; } = string.Empty;
}

public sealed class MailOwnGroupRequest
{
    public string Name { get; set; } = string.Empty;
    public List<int> UserIds { get; set; } = new();
}

public sealed class MailPersonPickDto
{
    public string FirstName { get; set; } = string.Empty;
    public bool IsClient { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Position { get; set; }
    public int RoleId { get; set; }
    public int UserId { get; set; }
}

public sealed class MailPlanPeopleDto
{
}

public sealed class MailReplyRequest
{
    public string SendKey { get; set; } = string.Empty;
}

public sealed class MailSendDto
{
    public int Copies { get; set; }
    public DateTime CreatedAt { get; set; }
    public int Messages { get; set; }
    public int SendId { get; set; }
    public bool StarterIsYou { get; set; }
    public string StarterName { get; set; } = string.Empty;
}

public sealed class MailSendWriteRequest
{
    public string SendKey { get; set; } = string.Empty;
}

public sealed class MailSentDto
{
    public DateTime ReleaseAt { get; set; }
    public int? SendId { get; set; }
    public int ThreadId { get; set; }
}

public sealed class MailStartRequest
{
    public List<int> AskedUserIds { get; set; } = new();
    public string AsksReply { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public List<int> FileIds { get; set; } = new();
    public string Links { get; set; } = string.Empty;
    public List<int> SeenByUserIds { get; set; } = new();
    public string SendKey { get; set; } = string.Empty;
    public bool Separate { get; set; }
    public string Subject { get; set; } = string.Empty;
    public List<int> ToUserIds { get; set; } = new();
}

public sealed class MailTakenBackDto
{
    public List<int> AskedUserIds { get; set; } = new();
    public bool AsksReply { get; set; }
    public string? Body { get; set; }
    public int Files { get; set; }
    public string Links { get; set; } = string.Empty;
    public bool SendGone { get; set; }
    public int? SendId { get; set; }
    public string? Start { get; set; }
}

public sealed class MailThreadDto
{
    public List<string> AsksYou { get; set; } = new();
    public string? ClientName { get; set; }
    public int? FirstNewMessageId { get; set; }
    public DateTime FirstSentAt { get; set; }
    public int Id { get; set; }
    public List<string> Items { get; set; } = new();
    public List<string> People { get; set; } = new();
    public List<string> ReplyingToDefault { get; set; } = new();
    public string Send { get; set; } = string.Empty;
    public int SentFiles { get; set; }
    public int SentMessages { get; set; }
    public string Subject { get; set; } = string.Empty;
    public bool YouAreTheClient { get; set; }
}
