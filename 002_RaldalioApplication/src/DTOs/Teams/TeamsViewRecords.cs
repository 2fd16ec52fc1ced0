namespace Raldalio.Application.DTOs.Teams;

public sealed class LeaveCoverAskRequest
{
    public DateTime FromDate { get; set; }
    public int ManagerUserId { get; set; }
    public List<LeaveCoverAskTeam> Teams { get; set; } = new();
    public DateTime ToDate { get; set; }
}

/// <summary>One team the leave is covered in, and who covers it.</summary>
public sealed record LeaveCoverAskTeam(int TeamId, int CoverUserId);

public sealed class LeaveCoverKindDto
{
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool Moves { get; set; }
    public bool Default { get; set; }
    public string? Tag { get; set; }
}

public sealed class LeaveCoverSettingsDto
{
    public List<string> AlwaysStays { get; set; } = new();
    public List<LeaveCoverKindDto> Kinds { get; set; } = new();
}

/// <summary>One kind of leave cover switched: whether it moves to the cover.</summary>
public sealed record LeaveCoverKindChange(string Key, bool Moves);

public sealed record UpdateLeaveCoverSettingsRequest(List<LeaveCoverKindChange> Kinds);
