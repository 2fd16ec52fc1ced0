using Raldalio.Core;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Manager;

public partial class RolePageCard
{
    /// <summary>
    /// The role the user selected. When cleared the card renders no
    /// inner dashboard.
    /// </summary>
    [Parameter, EditorRequired] public PersonalDashboard? Role { get; set; }

    /// <summary>
    /// When true, forwards <see cref="Area"/> to the dashboard's
    /// Area parameter; otherwise the dashboard gets no area.
    /// </summary>
    [Parameter] public bool Popped { get; set; }

    /// <summary>
    /// Admin, assistant and supply master dashboards always receive this as their initial view; the
    /// GM dashboard gets it only through Area, so it sees it only when Popped is true.
    /// </summary>
    [Parameter] public string? Area { get; set; }

    /// <summary>
    /// Initial scope for a GM dashboard.
    /// </summary>
    [Parameter] public string? Scope { get; set; }

    /// <summary>
    /// Initial journal for a supply master dashboard.
    /// </summary>
    [Parameter] public int? Journal { get; set; }

    /// <summary>
    /// Passes through to the inner dashboard.
    /// </summary>
    [Parameter] public string Figure { get; set; }

    [Parameter] public string? FigureLabel { get; set; } = "";

    [Parameter] public bool FigureWide { get; set; }

    /// <summary>
    /// Handed unchanged to whichever dashboard is shown, so it raises when that dashboard's figure
    /// is opened.
    /// </summary>
    [Parameter] public EventCallback OnFigureOpen { get; set; }
}
