using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// A line of the hours, the headline over its words and bar and rows.
///
/// A line with nothing to show says it whole in the line's own <c>Empty</c>.
/// </summary>
public partial class HoursLineCard : ComponentBase
{
    /// <summary>
    /// Its Empty, when set, replaces the headline, bar and rows.
    /// </summary>
    [Parameter, EditorRequired] public PanelLine Line { get; set; } = default!;
    /// <summary>
    /// On the rail the bar is left out.
    /// </summary>
    [Parameter] public bool Rail { get; set; }
}
