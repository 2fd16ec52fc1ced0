using Raldalio.Application.DTOs.Teams;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// Carries a loaded team into the update request the API requires in full.
///
/// Every team write goes through here rather than building the request from scratch, because a
/// carried-along field left at its default would overwrite what is stored.
/// </summary>
public static class TeamRequests
{
    public static UpdateTeamRequest Update(TeamDetailDto team, Action<UpdateTeamRequest> change)
    {
        var request = new UpdateTeamRequest
        {
            Name = team.Name,
            Description = team.Description,
            ParentTeamId = team.ParentTeamId,
            TeamLeaderId = team.TeamLeaderId ?? 0,
            TeamType = team.TeamType,
            SortOrder = team.SortOrder,
            IconId = team.IconId,
            BadgeInitials = team.BadgeInitials,
            ColorId = team.ColorId,
            IsActive = team.IsActive,
        };
        // Applied last, so only the fields the caller sets differ from the loaded values.
        change(request);
        return request;
    }
}
