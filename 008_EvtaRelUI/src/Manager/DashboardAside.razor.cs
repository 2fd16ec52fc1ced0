using EvtaRel.UI.Comms;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The notifications column on the dashboard: the shift card, broadcasts and reminders,
/// stacked in that order. Any card the colleague has moved onto the board is left out here.
/// </summary>
public class DashboardAside : ComponentBase
{
    [CascadingParameter] public DashboardBoardHost? Board { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rm-col");
        // Fixed sequence numbers per card keep each one's identity stable when others are hidden
        // or shown.
        if (!Elsewhere("your-shift"))
        {
            builder.OpenComponent<MyVisitCard>(2);
            builder.CloseComponent();
        }
        if (!Elsewhere("broadcasts"))
        {
            builder.OpenComponent<BroadcastCards>(3);
            builder.CloseComponent();
        }
        if (!Elsewhere("reminders"))
        {
            builder.OpenComponent<Reminders>(4);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// With no cascaded board every card counts as not moved, so the column shows all three.
    /// </summary>
    private bool Elsewhere(string card) => Board?.OnBoard.Contains(card) ?? false;
}
