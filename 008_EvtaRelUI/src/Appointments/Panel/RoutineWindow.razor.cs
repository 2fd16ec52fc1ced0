using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// One window of the <b>ROUTINES</b> panel, with its routines.
/// </summary>
public partial class RoutineWindow : ComponentBase
{
    /// <summary>The view built for this window.</summary>
    [Parameter, EditorRequired] public PanelWindow View { get; set; } = default!;
}
