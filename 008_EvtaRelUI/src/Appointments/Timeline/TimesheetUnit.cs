/*
 * Timesheet units are numbered from one, so the value zero matches no member.
 */
namespace EvtaRel.UI.Appointments.Timeline;

public enum TimesheetUnit
{
    Day = 1,
    Week,
    PayRun,
    FourWeeks,
    Month,
    ThirtyDays,
    Custom,
}
