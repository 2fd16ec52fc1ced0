namespace Raldalio.Client.Appointments;

/// <summary>The timesheet row act values its users name.</summary>
public enum TimesheetRowAct
{
    Approve,
    Edit,
    Open,
    LeaveForMakeUp,
}
