using Raldalio.Core;

namespace Raldalio.Application.DTOs.Teams;

/// <summary>
/// One ask of a crowd member to cover another team manager's leave — where it
/// stands now.
///
/// It names the manager the ask came from and the cover asked of, since "will
/// you cover my team" is meaningless to anyone else.
/// </summary>
public sealed record LeaveCoverDto
{
    /// <summary>The ask's id.</summary>
    [SafeToRecord]
    public int Id { get; init; }

    /// <summary>The ask's logical id.</summary>
    [SafeToRecord]
    public Guid AskId { get; init; }

    /// <summary>The team the leave is off.</summary>
    [SafeToRecord]
    public int TeamId { get; init; }

    /// <summary>The team's name as it stands now.</summary>
    [SafeToRecord]
    public string TeamName { get; init; } = string.Empty;

    /// <summary>Whose leave it is — the team's manager.</summary>
    [SafeToRecord]
    public int ManagerUserId { get; init; }

    /// <summary>The manager's name as it stands now.</summary>
    [SafeToRecord]
    public string ManagerName { get; init; } = string.Empty;

    /// <summary>Who the ask is of.</summary>
    [SafeToRecord]
    public int CoverUserId { get; init; }

    /// <summary>The crowd member's name as it stands now.</summary>
    [SafeToRecord]
    public string CoverName { get; init; } = string.Empty;

    /// <summary>
    /// The crowd member's job title as it stands now, or blank where they have
    /// none.
    /// </summary>
    [SafeToRecord]
    public string? CoverRole { get; init; }

    /// <summary>First date the manager is off.</summary>
    [SafeToRecord]
    public DateTime FromDate { get; init; }

    /// <summary>Last date the manager is off.</summary>
    [SafeToRecord]
    public DateTime ToDate { get; init; }

    /// <summary>Last day of the cover.</summary>
    [SafeToRecord]
    public DateTime LastDay { get; init; }
    
    /// <summary>Who put the ask in.</summary>
    [SafeToRecord]
    public int AskedByUserId { get; init; }

    /// <summary>The asker's name as it stands now.</summary>
    [SafeToRecord]
    public string AskedByName { get; init; } = string.Empty;

    /// <summary>When the ask was put in.</summary>
    [SafeToRecord]
    public DateTime AskedAt { get; init; }

    /// <summary>Where the ask stands.</summary>
    [SafeToRecord]
    public LeaveCoverState State { get; init; }

    /// <summary>
    /// Whether the leave has already started.
    /// </summary>
    [SafeToRecord]
    public bool Running { get; init; }

    /// <summary>Whether the accepted cover was later handed back.</summary>
    [SafeToRecord]
    public bool Withdrawn { get; init; }

    /// <summary>When the cover accepted or refused.</summary>
    [SafeToRecord]
    public DateTime? AnsweredAt { get; init; }

    /// <summary>Why the cover refused.</summary>
    [SafeToRecord]
    public string? DeclineReason { get; init; }

    /// <summary>When the cover was ended early, where it was.</summary>
    [SafeToRecord]
    public DateTime? EndedAfter { get; init; }

    /// <summary>Who ended the cover early. Blank where not ended early.</summary>
    [SafeToRecord]
    public string? EndedByName { get; init; }

    /// <summary>Staff in the team.</summary>
    [SafeToRecord]
    public int StaffCount { get; init; }

    /// <summary>Clients in the team.</summary>
    [SafeToRecord]
    public int ClientCount { get; init; }
}
