namespace Raldalio.Application.DTOs.Comms;

public sealed class ChangeCommsGroupRequest
{
    public string AddKeys { get; set; } = string.Empty;
    public bool IsShared { get; set; }
    public string LeaveOutKeys { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string PutBackKeys { get; set; } = string.Empty;
    public string RemoveKeys { get; set; } = string.Empty;
    public string Rules { get; set; } = string.Empty;
}

public sealed class CommsDnsRecordDto
{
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
    public List<string> Picks { get; set; } = new();
    public List<string> Ranges { get; set; } = new();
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
    public string? Position { get; set; }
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
