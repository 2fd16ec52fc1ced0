using Raldalio.Application.DTOs.Dashboard.Charts;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Dashboard chart data queries.
/// </summary>
public interface IDashboardChartService
{
    /// <summary>The client check-ins chart data.</summary>
    Task<CheckInsChartDto> GetCheckInsChartAsync();

    /// <summary>The routines done chart data.</summary>
    Task<RoutinesDoneChartDto> GetRoutinesDoneChartAsync();

    /// <summary>Hours worked over time.</summary>
    Task<HoursTrendChartDto> GetHoursTrendAsync();

    /// <summary>Roster hours by kind per week.</summary>
    Task<RosterHoursByKindDto> GetRosterHoursByKindAsync();

    /// <summary>Shifts cancelled per week.</summary>
    Task<RosterCancellationsDto> GetRosterCancellationsAsync();

    /// <summary>The shifts of one week's cancellations.</summary>
    Task<RosterCancellationShiftsDto> GetRosterCancellationShiftsAsync(DateTime week);

    /// <summary>Training required.</summary>
    Task<TrainingRequiredChartDto> GetTrainingRequiredAsync();
}
