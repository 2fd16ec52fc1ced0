namespace Raldalio.Application.DTOs.Teams;

/// <summary>A team of a service: the same value under another service is another team.</summary>
public sealed record ServiceTeamRef
{
    /// <summary>The team's id.</summary>
    public int Id { get; init; }
    public int? ServiceId { get; init; }

    /// <summary>The team's key as the service names it.</summary>
    public string Value { get; init; } = string.Empty;

    /// <summary>True when the team's roster has a summary of its own.</summary>
    public bool HasSales { get; init; }
}

/// <summary>A team's learners on open courses this cycle.</summary>
public sealed class TeamParticipationDto
{
    /// <summary>Learners of the team on open courses.</summary>
    public int LearnersLead { get; set; }

    /// <summary>True when fewer take part than the team's limit asks.</summary>
    public bool BelowLimit { get; set; }
}
