namespace Raldalio.Application.DTOs.Roles;

public sealed class AccessDeciderDto
{
}

public sealed class BandDefaultsDto
{
    public string AuthorityLevel { get; set; } = string.Empty;
}

public sealed class PermissionDto
{
}

public sealed class PermissionSubjectDto
{
    public string AuthorityLevel { get; set; } = string.Empty;
}

public sealed class PermissionUsageDto
{
}

public sealed class PositionRecordAccessDto
{
    public string AuthorityLevel { get; set; } = string.Empty;
    public List<string> Held { get; set; } = new();
    public int People { get; set; }
    public List<string> Reason { get; set; } = new();
    public List<string> Request { get; set; } = new();
    public int RoleId { get; set; }
    public List<string> RoleName { get; set; } = new();
}

public sealed class ProfileSectionAccessDto
{
    public string Centre { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public bool Id { get; set; }
    public bool IsDefault { get; set; }
    public bool IsPrimary { get; set; }
    public string Key { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public int Number { get; set; }
    public bool State { get; set; }
}

public sealed class RoleUsageDto
{
}

public sealed class WhoSeesWhatAreaDto
{
}
