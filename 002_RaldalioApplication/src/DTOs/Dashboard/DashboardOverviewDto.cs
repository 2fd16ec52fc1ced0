using Raldalio.Application.DTOs.Teams;

namespace Raldalio.Application.DTOs.Dashboard;

/// <summary>The home overview: the teams the viewer can see, and the service manager groups.</summary>
public sealed class DashboardOverviewDto
{
    public List<DashboardOverviewTeamDto> Teams { get; set; } = [];
    public List<DashboardManagerGroupDto> ManagerGroups { get; set; } = [];
}

/// <summary>One team on the overview, with its manager and this week's timesheet lines.</summary>
public sealed class DashboardOverviewTeamDto
{
    /// <summary>Null when the overview row is not a team of a service.</summary>
    public ServiceTeamRef? Team { get; set; }
    public string TeamName { get; set; } = string.Empty;
    public int? ServiceId { get; set; }
    public int? ManagerId { get; set; }
    public int People { get; set; }

    /// <summary>True when the team's roster has a summary of its own.</summary>
    public bool HasSales => Team?.HasSales == true;

    public int TimesheetWorkers { get; set; }
    public int TimesheetSupervisors { get; set; }
    public int TimesheetLines { get; set; }
    public int TimesheetSignedLines { get; set; }

    /// <summary>True when the week's timesheets cannot be sent as they stand.</summary>
    public bool TimesheetBlocksSubmission { get; set; }
}

/// <summary>A group of managers over a service, by the name of the one it is held under.</summary>
public sealed class DashboardManagerGroupDto
{
    public int Id { get; set; }

    /// <summary>The name of the person the group is held under, or blank.</summary>
    public string UserNameOrBlank { get; set; } = string.Empty;
}
