/*
 * Gathers what the appointment centre loads at once: the viewer, the teams, kinds, client shift
 * types, leave types and block reasons, and the settings.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// The appointment-centre's one load: the setting-backed values it draws on,
/// taken together.
/// </summary>
public sealed class ApptCentreDto
{
    public bool Notify { get; set; }
    public DateTime Now { get; set; }

    /// <summary>
    /// Viewer and Settings start as new instances and every list starts empty, so a fresh object
    /// has no null member of these.
    /// </summary>
    public ApptViewerDto Viewer { get; set; } = new();

    public List<ApptTeamDto> Teams { get; set; } = new();
    public List<ApptKindDto> Kinds { get; set; } = new();
    public List<ApptClientShiftTypeDto> ClientShiftTypes { get; set; } = new();
    public List<ApptLeaveTypeDto> LeaveTypes { get; set; } = new();
    public List<ApptBlockReasonDto> BlockReasons { get; set; } = new();

    public ApptSettingsDto Settings { get; set; } = new();
}

public sealed class ApptTeamDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}
