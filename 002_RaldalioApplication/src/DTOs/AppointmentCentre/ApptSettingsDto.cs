/*
 * Holds the appointment centre's minute limits and step sizes, a notice suggestion that starts at
 * 24 hours, and three group enums that start as NoCap, ByHours and NextAppointment.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptSettingsDto
{
    public int ChangeCutoffMinutes { get; set; }
    public int GroupMinMinutesPerClient { get; set; }
    public int TravelCapMinutes { get; set; }
    public int TravelRoundUpMinutes { get; set; }

    public int NoticeSuggestHours { get; set; } = 24;

    public int DurationStepMinutes { get; set; }
    public int StartStepMinutes { get; set; }
    public GroupTravelCap GroupTravelCap { get; set; } = GroupTravelCap.NoCap;
    public GroupShareSplit GroupShareSplit { get; set; } = GroupShareSplit.ByHours;
    public GroupShareCharge GroupShareCharge { get; set; } = GroupShareCharge.NextAppointment;
}
