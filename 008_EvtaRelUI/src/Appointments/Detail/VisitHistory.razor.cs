using Raldalio.Application.DTOs.AppointmentCentre;
using Micro = Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// <para>A pop-over's history rows. Renders nothing when
/// the shift has none.</para>
/// </summary>
public partial class VisitHistory : Micro.ComponentBase
{
    /// <summary>
    /// Required by the markup, which reads its history count with no null check.
    /// </summary>
    [Micro.Parameter, Micro.EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;
}
