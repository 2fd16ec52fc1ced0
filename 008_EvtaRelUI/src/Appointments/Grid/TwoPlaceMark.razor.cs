using Microsoft.AspNetCore.Components;
using Raldalio.Client.Appointments;
using static Raldalio.Client.Appointments.RosterTwoPlaces;

namespace EvtaRel.UI.Appointments.Grid;

/// <summary>The little mark a two-places visit carries on its face, titled with the words for its first visit.</summary>
public partial class TwoPlaceMark : ComponentBase
{
    /// <summary>
    /// Required; its first member supplies the mark's title when the mark shows.
    /// </summary>
    [Parameter, EditorRequired] public RosterCardModel.Content Card { get; set; } = null!;
}
