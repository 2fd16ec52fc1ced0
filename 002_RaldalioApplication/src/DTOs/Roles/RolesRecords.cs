namespace Raldalio.Application.DTOs.Roles;

public sealed class AccessDeciderDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Position { get; set; }
}

public sealed class BandDefaultsDto
{
    public string AuthorityLevel { get; set; } = string.Empty;
    public List<string> Keys { get; set; } = new();
    public bool CanEdit { get; set; }
}

public sealed class PermissionDto
{
}

public sealed class PermissionSubjectDto
{
    public string AuthorityLevel { get; set; } = string.Empty;
    public int Rank { get; set; }
    public int RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public int HolderCount { get; set; }
    public List<string> Keys { get; set; } = new();
    /// <summary>Whether the position administers; null leaves it to the band and rank test.</summary>
    public bool? Administers { get; set; }
    public bool CanEdit { get; set; }
}

public sealed class PermissionUsageDto
{
}

public sealed class PositionRecordAccessDto
{
    public List<string> Held { get; set; } = new();
    public List<string> Reason { get; set; } = new();
    public List<string> Request { get; set; } = new();
    public int RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public string AuthorityLevel { get; set; } = string.Empty;
    public int Rank { get; set; }
    /// <summary>How many people hold the position.</summary>
    public int People { get; set; }
}

public sealed class ProfileSectionAccessDto
{
    public string Centre { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    /// <summary>Whose records the section reaches among the viewer's own people: "led", "below" or "rank".</summary>
    public string OwnPeople { get; set; } = string.Empty;
    /// <summary>Until when the reader's approval for the section runs; null when none is held.</summary>
    public DateTime? ApprovedUntil { get; set; }
}

public sealed class RoleUsageDto
{
}

public sealed class WhoSeesWhatAreaDto
{
}
