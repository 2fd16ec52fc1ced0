using Microsoft.AspNetCore.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>Visit detail → "Check-in and check-out": the recorded check-in/out with
/// the CHK pill in the heading and the staff note. Reads the presentation model in
/// <c>Raldalio.Client.Appointments.DetailAttendance</c>; renders only when that model says it shows.</summary>
public partial class VisitAttendance
{
    /// <summary>
    /// Required and assumed non-null: the markup reads it without a null check, and it is passed,
    /// with one shared now, to the shows test and the attendance model.
    /// </summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;
    /// <summary>Id on the heading, which can take focus.</summary>
    [Parameter] public string? HeadId { get; set; }
}
