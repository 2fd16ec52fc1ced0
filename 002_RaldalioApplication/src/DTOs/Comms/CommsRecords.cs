namespace Raldalio.Application.DTOs.Comms;

public sealed class ChangeCommsGroupRequest
{
    public List<string> AddKeys { get; set; } = new();
    /// <summary>Null when the sharing is unchanged.</summary>
    public bool? IsShared { get; set; }
    public List<string> LeaveOutKeys { get; set; } = new();
    /// <summary>Null when the name is unchanged.</summary>
    public string? Name { get; set; }
    public List<string> PutBackKeys { get; set; } = new();
    public List<string> RemoveKeys { get; set; } = new();
    public CommsGroupRulesDto? Rules { get; set; }
}

public sealed class CommsDnsRecordDto
{
    public string Type { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}

public sealed class CommsFileContentDto
{
    public string ContentType { get; set; } = string.Empty;
    public string Base64 { get; set; } = string.Empty;
}

public sealed class CommsFileDto
{
    public long Bytes { get; set; }
    public int Id { get; set; }
    public string ContentType { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
}

public sealed class CommsGroupFilterDto
{
    public List<string> LeftOut { get; set; } = new();
    /// <summary>The tiles picked, by column.</summary>
    public Dictionary<string, List<string>> Picks { get; set; } = new();
    /// <summary>The range typed, by column.</summary>
    public Dictionary<string, CommsGroupRangeDto> Ranges { get; set; } = new();
    /// <summary>The search typed over the tiles.</summary>
    public string? Query { get; set; }
}

/// <summary>One person's copy of a letter, to be handed to Outlook.</summary>
public sealed class CommsOutlookCopyDto
{
    public int MessageId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string To { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Html { get; set; } = string.Empty;
}

/// <summary>A file sent with every Outlook copy: inline (with its content id) or attached.</summary>
public sealed class CommsOutlookFileDto
{
    public string FileName { get; set; } = string.Empty;
    public byte[] Content { get; set; } = [];
    public string? ContentId { get; set; }
}

public sealed class CommsSignatureDto
{
    public bool Cleared { get; set; }
    public string? Email { get; set; }
    public int? ImageFileId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public string? Position { get; set; }
    public string Saved { get; set; } = string.Empty;
    public string SignOff { get; set; } = string.Empty;
}

public sealed class SendCommsRequest
{
    /// <summary>The keys of the people ticked to send to.</summary>
    public List<string> Keys { get; set; } = new();
    public int LetterId { get; set; }
    /// <summary>The booked time; null sends now.</summary>
    public DateTime? SendAt { get; set; }
    public bool ThroughOutlook { get; set; }
}
