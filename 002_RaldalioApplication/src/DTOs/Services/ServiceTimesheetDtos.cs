using Raldalio.Application.DTOs.Teams;

namespace Raldalio.Application.DTOs.Services;

/// <summary>The managers over a service, and the teams they share.</summary>
public sealed class ServiceManagerGroupDto
{
    public int Id { get; set; }
    public int ServiceId { get; set; }
    public List<ServiceManagerDto> Managers { get; set; } = [];
    public List<ServiceTeamRef> Teams { get; set; } = [];
}

/// <summary>One manager of a group.</summary>
public sealed class ServiceManagerDto
{
    public int UserId { get; set; }
}

/// <summary>One person's line on a team's weekly timesheet, as its supervisor approves it.</summary>
public sealed class TimesheetApprovalLineDto
{
    public int UserId { get; set; }
    public decimal RosteredHours { get; set; }
}

/// <summary>A team roster's own summary of its timesheet.</summary>
public sealed class TimesheetSummaryDto
{
    /// <summary>One subtotal a line; null when the roster has not summed its lines.</summary>
    public List<TimesheetLineSubtotalDto>? LineSubtotals { get; set; }
}

/// <summary>One line's hours, in its parts and in total.</summary>
public sealed class TimesheetLineSubtotalDto
{
    public decimal Ordinary { get; set; }
    public decimal Extra { get; set; }
    public decimal Total { get; set; }
}
