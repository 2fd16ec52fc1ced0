using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// The plain whole-block card. The line's is <see cref="HoursLineCard"/>.
/// </summary>
public partial class HoursCard : ComponentBase
{
    /// <summary>
    /// Its Tone sets the card's data-t attribute.
    /// </summary>
    [Parameter, EditorRequired] public PanelCard Card { get; set; } = default!;
}
