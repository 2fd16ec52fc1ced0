namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// Team data for copy tray preview. Maps to hr_employee_team.
/// </summary>
public sealed record CopyTeam
{
    /// <summary>The team ID.</summary>
    public required int TeamId { get; init; }

    /// <summary>The team name for display.</summary>
    public required string TeamName { get; init; } = string.Empty;

    /// <summary>Whether this is the primary team.</summary>
    public required bool IsPrimaryTeam { get; init; }
}
