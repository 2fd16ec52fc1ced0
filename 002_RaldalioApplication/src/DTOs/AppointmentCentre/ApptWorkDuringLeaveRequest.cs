namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Ask for one of a member of staff's leave stretches to be worked
/// instead of taken.
/// </summary>
public sealed class ApptWorkDuringLeaveRequest
{
    /// <summary>
    /// Key and Version identify the leave stretch and the state it was read in.
    /// </summary>
    public string Key { get; set; } = "";
    public int Version { get; set; }

    /// <summary>
    /// The stretch's every remaining date in that house, or just the one
    /// day's own hours.  Asking for a run stops at the first day it
    /// could not be put down, works everything before it, and reports
    /// back which days were not done and why.
    /// </summary>
    public bool Series { get; set; }
}
