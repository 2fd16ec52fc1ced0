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
}

public sealed class CommsFileDto
{
    public string Bytes { get; set; } = string.Empty;
    public int Id { get; set; }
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

public sealed class CommsOutlookCopyDto
{
}

public sealed class CommsOutlookFileDto
{
}

public sealed class CommsSignatureDto
{
    public bool Cleared { get; set; }
    public string? Email { get; set; }
    public int? ImageFileId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Phone { get; set; }
    public bool Position { get; set; }
    public string Saved { get; set; } = string.Empty;
    public string SignOff { get; set; } = string.Empty;
}

public sealed class SendCommsRequest
{
    public string Keys { get; set; } = string.Empty;
    public int LetterId { get; set; }
    public DateTime SendAt { get; set; }
    public bool ThroughOutlook { get; set; }
}
