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
    public List<int> AskedUserIds { get; set; } = new();
    public bool AsksReply { get; set; }
    public string? Body { get; set; }
    public string Bytes { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;
    public DateTime? ExpiresAt { get; set; }
    public string FileName { get; set; } = string.Empty;
    public int Files { get; set; }
    public int Height { get; set; }
    public int Id { get; set; }
    public string Links { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool SendGone { get; set; }
    public int SendId { get; set; }
    public int Size { get; set; }
    public string Start { get; set; } = string.Empty;
    public int Width { get; set; }
}

public sealed class MailGroupChoiceDto
{
    public bool Id { get; set; }
    public bool Kind { get; set; }
    public string Name { get; set; } = string.Empty;
    public string OfficeName { get; set; } = string.Empty;
    public int People { get; set; }
    public string Under { get; set; } = string.Empty;
    public int UserId { get; set; }
}

public sealed class MailGroupPeopleDto
{
}

public sealed class MailLinkDto
{
    public List<int> AskedUserIds { get; set; } = new();
    public bool AsksReply { get; set; }
    public string? Body { get; set; }
    public bool CanOpen { get; set; }
    public string? Detail { get; set; }
    public int Files { get; set; }
    public string Kind { get; set; } = string.Empty;
    public string Links { get; set; } = string.Empty;
    public string RecordKey { get; set; } = string.Empty;
    public bool SendGone { get; set; }
    public int SendId { get; set; }
    public string Start { get; set; } = string.Empty;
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
    public string GathersSends { get; set; } = string.Empty;
    public string Search { get; set; } = string.Empty;
    public string Skip { get; set; } = string.Empty;
    public string Take { get; set; } = string.Empty;
    public string View { get; set; } = string.Empty;
}

public sealed class MailOwnGroupRequest
{
    public string Name { get; set; } = string.Empty;
    public List<int> UserIds { get; set; } = new();
}

public sealed class MailPersonPickDto
{
    public string Band { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public bool HasTyping { get; set; }
    public bool Id { get; set; }
    public string InManagers { get; set; } = string.Empty;
    public int InStaff { get; set; }
    public bool IsClient { get; set; }
    public bool IsYou { get; set; }
    public bool Kind { get; set; }
    public string Name { get; set; } = string.Empty;
    public string NotOffered { get; set; } = string.Empty;
    public string OfficeName { get; set; } = string.Empty;
    public int People { get; set; }
    public bool Position { get; set; }
    public int RoleId { get; set; }
    public string Under { get; set; } = string.Empty;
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
    public string ForName { get; set; } = string.Empty;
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
    public int SendId { get; set; }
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
    public string Separate { get; set; } = string.Empty;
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
    public int SendId { get; set; }
    public string Start { get; set; } = string.Empty;
}

public sealed class MailThreadDto
{
    public List<string> AsksYou { get; set; } = new();
    public string ClientName { get; set; } = string.Empty;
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
