namespace Raldalio.Application.DTOs.Roles;

/// <summary>Where an alert of one kind goes for one person, and the steps that worked it out.</summary>
public sealed class AlertWhereDto
{
    public string Goes { get; set; } = string.Empty;
    public string Note { get; set; } = string.Empty;
    public List<string> Steps { get; set; } = new();
}

public sealed class BundleDto
{
    public string Domain { get; set; } = string.Empty;
    public int Id { get; set; }
    public bool IsPlatformOnly { get; set; }
    public string Name { get; set; } = string.Empty;
    public List<string> PermissionKeys { get; set; } = new();
    /// <summary>How many positions hold the bundle.</summary>
    public int HeldByPositions { get; set; }
    public int SortOrder { get; set; }
    /// <summary>What the bundle is for, in a line.</summary>
    public string Intent { get; set; } = string.Empty;
}

/// <summary>The keys a position or band holds once a key set is saved.</summary>
public sealed class KeySetResultDto
{
    public List<string> Keys { get; set; } = new();
}

public sealed class MoveHoldersRequest
{
    public int ToRoleId { get; set; }
    public List<int> UserIds { get; set; } = new();
}

public sealed class MyAlertSwitchesDto
{
    public List<string> Locked { get; set; } = new();
    public List<string> Off { get; set; } = new();
    public List<string> WholeTeam { get; set; } = new();
}

public sealed class PositionBundlesDto
{
    public string AuthorityLevel { get; set; } = string.Empty;
    public List<BundleDto> Bundles { get; set; } = new();
    public List<string> EffectiveKeys { get; set; } = new();
    public int HolderCount { get; set; }
    public Dictionary<string, PermissionLineDto> Lines { get; set; } = new();
    public int Rank { get; set; }
    public int RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    /// <summary>Where the position came from; see PositionPaneRules.IsTenantAdded.</summary>
    public string? Source { get; set; }
    /// <summary>The names of those who hold it.</summary>
    public List<string> Holders { get; set; } = new();
}

public sealed class RoleUserDto
{
    public string Email { get; set; } = string.Empty;
    public string FullName { get; set; } = string.Empty;
    public bool IsActive { get; set; }
    public int UserId { get; set; }
}

public sealed class SendAccessRequestRequest
{
    public int Days { get; set; }
    public int DeciderUserId { get; set; }
    public string Reason { get; set; } = string.Empty;
    public List<string> SectionKeys { get; set; } = new();
    public bool WholeProfile { get; set; }
}

public sealed class UpdateKeySetRequest
{
    public List<string> Keys { get; set; } = new();
}

public sealed class WhoSeesWhatPersonDto
{
    public List<string> Leads { get; set; } = new();
    public List<string> MemberOf { get; set; } = new();
    public List<WhoSeesWhatReachDto> Reaches { get; set; } = new();
    public List<WhoSeesWhatTeamDto> Teams { get; set; } = new();
}

public sealed class WhoSeesWhatReachDto
{
    public List<string> Areas { get; set; } = new();
    public int? Depth { get; set; }
    public bool Everyone { get; set; }
    public List<string> LacksKey { get; set; } = new();
    public int People { get; set; }
    /// <summary>Team id to the ReachWhy name it is reached for.</summary>
    public Dictionary<int, string> Teams { get; set; } = new();
    public string Label { get; set; } = string.Empty;
}
