namespace EvtaRel.UI.Appointments.Grid;

using Raldalio.Client.Appointments;
using static Raldalio.Client.Appointments.RosterLayout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

// The agenda column: bands for cars, open space and zones behind the day's cards.
public partial class GridDay : ComponentBase
{
    /// <summary>The day's cards.</summary>
    [Parameter, EditorRequired] public GridColumn Column { get; set; } = null!;
    [Parameter, EditorRequired] public GridLayout Grid { get; set; } = null!;
    [Parameter, EditorRequired] public RosterContext Context { get; set; } = null!;
    /// <summary>Markings over this day's row.</summary>
    [Parameter] public IReadOnlyList<RosterZones.Band> Zones { get; set; } = Array.Empty<RosterZones.Band>();
    /// <summary>Cars over this day's row.</summary>
    [Parameter] public IReadOnlyList<GridCars.Band> Cars { get; set; } = Array.Empty<GridCars.Band>();
    /// <summary>Open space over this day's row; the cards are given the same list.</summary>
    [Parameter] public IReadOnlyList<GridSpare.Band> Spares { get; set; } = Array.Empty<GridSpare.Band>();

    [Parameter] public GridCards.DraftPiece? Draft { get; set; }
    [Parameter] public bool CanCreate { get; set; }
    [Parameter] public EventCallback<RosterCardModel.Content> OnOpen { get; set; }
    [Parameter] public EventCallback<RosterCardModel.Content> OnPick { get; set; }
    [Parameter] public EventCallback<RosterMenuRequest> OnContext { get; set; }
    /// <summary>Opens a gap; without a handler the gap buttons are disabled.</summary>
    [Parameter] public EventCallback<GridSpare.Band> OnGap { get; set; }

    /// <summary>
    /// Without a handler the click completes at once and does nothing. The markup also drops the
    /// button from the tab order and marks it aria-disabled.
    /// </summary>
    private Task OpenGapAsync(GridSpare.Band band)
        => OnGap.HasDelegate ? OnGap.InvokeAsync(band) : Task.CompletedTask;
    /// <summary>
    /// Defaults to an empty set, so the Contains check per card needs no null test unless a caller
    /// passes null.
    /// </summary>
    [Parameter] public IReadOnlySet<string> Picked { get; set; } = new HashSet<string>();
    /// <summary>The page's move scope (<see cref="RosterMoveScope"/>). While there is one,
    /// the drag ghost is painted.</summary>
    [CascadingParameter(Name = "RosterMoves")] public RosterMoveScope? Moves { get; set; }

    /// <summary>
    /// A null tip leaves the title attribute out, so no hover text appears when shifts cannot be
    /// created.
    /// </summary>
    private string? Tip => CanCreate ? "Drag over empty time to add a shift" : null;
}
