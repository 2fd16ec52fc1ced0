using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments.Panel;

/// <summary>
/// The bar under a figure, and under a row of it. <see cref="Hidden"/> says it repeats the words
/// said above.
///
/// Blazor's markup writer drops an attribute whose value is null. So hidden or not is said once
/// and the role and aria-hidden are never on together.
/// </summary>
public partial class HoursBar : ComponentBase
{
    /// <summary>
    /// Null renders nothing.
    /// </summary>
    [Parameter] public PanelBar? Bar { get; set; }
    /// <summary>
    /// True when the words already appear as text, so the bar is hidden from assistive technology.
    /// </summary>
    [Parameter] public bool Hidden { get; set; }
}
