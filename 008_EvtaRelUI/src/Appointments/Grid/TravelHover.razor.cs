using Microsoft.AspNetCore.Components;
using static Raldalio.Client.Appointments.GridSpare;

namespace EvtaRel.UI.Appointments.Grid;

/// <summary>A drive-time band's hover: the fit as its heading, then the travel time.</summary>
public partial class TravelHover : ComponentBase
{
    /// <summary>
    /// Supplies the heading (from its fit) and the travel label; required.
    /// </summary>
    [Parameter, EditorRequired] public Band Band { get; set; } = null!;
}
