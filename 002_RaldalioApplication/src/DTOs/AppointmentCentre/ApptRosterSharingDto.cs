using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>The teams and people a leader can pick from.</summary>
public sealed class ApptTeamPeopleDto
{
    /// <summary>
    /// These are ids only; their names come from the Teams and People lists.
    /// </summary>
    public List<int> SharedWithYou { get; set; } = [];
    public List<ApptPickTeamDto> Teams { get; set; } = [];
    public List<ApptPersonDto> People { get; set; } = [];
}

/// <summary>Whose roster was shared with whom.</summary>
public sealed class ApptRosterSharingDto
{
    /// <summary>One row per leader → team-or-leader pairing.</summary>
    public List<ApptRosterShareDto> Shares { get; set; } = [];

    public List<ApptRosterShareChoiceDto> Teams { get; set; } = [];

    public List<ApptRosterShareChoiceDto> People { get; set; } = [];
}

/// <summary>Puts a team's or a person's roster one leader's way. <c>TeamId</c> or <c>PersonId</c> is
/// null for "leave this one unchosen".</summary>
public sealed class ApptRosterShareRequest
{
    /// <summary>
    /// Giving only one of TeamId or PersonId picks a team or a person, and leaving both null picks
    /// neither.
    /// </summary>
    public int? TeamId { get; set; }
    public int? PersonId { get; set; }
}

/// <summary>The whole list afterwards.</summary>
public sealed class ApptRosterShareResultDto
{
    /// <summary>Filled in when the request was refused.</summary>
    public string? Problem { get; set; }
    public ApptRosterSharingDto? Sharing { get; set; }
}
