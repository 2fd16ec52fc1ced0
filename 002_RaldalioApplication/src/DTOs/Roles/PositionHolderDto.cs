using System;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// One person holding a position.
/// </summary>
public class PositionHolderDto
{
    /// <summary>
    /// Identifies the holder; Name, Team and Since describe that one holding.
    /// </summary>
    public int UserId { get; set; }

    /// <summary>Their sign-in.</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>The team they are holding this position in, where known.</summary>
    public string? Team { get; set; }

    /// <summary>
    /// When they started holding it, where that is on record.
    /// </summary>
    public DateTime? Since { get; set; }
}
