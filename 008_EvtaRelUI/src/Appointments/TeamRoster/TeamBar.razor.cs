namespace EvtaRel.UI.Appointments.TeamRoster;

using Raldalio.Client.Appointments;
using EvtaRel.UI.Appointments.Grid;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

/// <summary>One team-roster chip.</summary>
public partial class TeamBar : ComponentBase
{
    /// <summary>The placed chip.</summary>
    [Parameter, EditorRequired] public RosterTeamLayout.Bar Bar { get; set; } = null!;

    /// <summary>The style variable marking where the unpaid share of the chip starts.</summary>
    private string UnpaidStyle => Content.UnpaidKey == "p" && Content.UnpaidFrom is { } u
        ? ";--up:" + (u * 100).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%"
        : "";

    /// <summary>Which side this row is, a drag knows which calendar it crossed.</summary>
    [Parameter, EditorRequired] public RosterContext Context { get; set; } = null!;

    /// <summary>The spare bands, for the hover's travel line.</summary>
    [Parameter] public IReadOnlyList<GridSpare.Band> Spares { get; set; } = Array.Empty<GridSpare.Band>();

    /// <summary>Whether this card is chosen for grouping.</summary>
    [Parameter] public bool Picked { get; set; }

    /// <summary>The request to open the card.</summary>
    [Parameter] public EventCallback<RosterCardModel.Content> OnOpen { get; set; }

    /// <summary>A card chosen for grouping.</summary>
    [Parameter] public EventCallback<RosterCardModel.Content> OnPick { get; set; }

    /// <summary>The request to open the card's menu.</summary>
    [Parameter] public EventCallback<RosterMenuRequest> OnContext { get; set; }

    /// <summary>A grouped week, a plain click picks instead of opening.</summary>
    [CascadingParameter(Name = "RosterGrouping")] public bool Grouping { get; set; }

    /// <summary>The roster's move scope, for drags and the drag hint.</summary>
    [CascadingParameter(Name = "RosterMoves")] public RosterMoveScope? Moves { get; set; }

    /// <summary>Whether a drag can touch this card, its handles are its markup.</summary>
    private bool Movable => Moves?.Can(Content, Context) ?? false;

    /// <summary>The card the chip shows.</summary>
    private RosterCardModel.Content Content => Bar.Content;

    /// <summary>What the chip shows of its card.</summary>
    private RosterCardModel.Face Face => Bar.Face;

    /// <summary>How a series is drawn on the chip.</summary>
    private string Shape => Context.SeriesShape switch
    {
        SeriesShape.Stack => "stack",
        SeriesShape.Icon => "icon",
        _ => "notch",
    };

    /// <summary>
    /// Grouping comes before the Ctrl or Cmd check, so in a grouped week any plain click on a card
    /// that doesn't open a popup only picks it and never opens it.
    /// </summary>
    private async Task ClickAsync(MouseEventArgs e)
    {
        // While grouping, a plain click picks the card unless it opens a popup.
        if (Grouping && OnPick.HasDelegate && !Content.OpensPopup)
        {
            await OnPick.InvokeAsync(Content);
            return;
        }

        // Ctrl or Cmd picks only where GridCards.Pickable allows it. Otherwise, or when no pick
        // handler is bound, the click falls through and opens the card.
        if ((e.CtrlKey || e.MetaKey) && OnPick.HasDelegate && GridCards.Pickable(Content, Context)) { await OnPick.InvokeAsync(Content); return; }
        await OnOpen.InvokeAsync(Content);
    }

    /// <summary>
    /// The browser's own menu is always suppressed in markup, so when MenuWords gives no key or no
    /// one listens, a right-click does nothing at all.
    /// </summary>
    private async Task MenuAsync(MouseEventArgs e)
    {
        var (key, word) = TeamLanes.MenuWords(Content, Context);
        if (key is null || !OnContext.HasDelegate) return;
        // Members[0] is read without a check, so a card with no members throws here. On a client
        // row the menu targets Context.ClientId, and the first member's worker only when there's
        // no client.
        var member = Content.Members[0];
        await OnContext.InvokeAsync(new RosterMenuRequest(
            Content.Key, null, Context.ClientId ?? member.WorkerId, e.ClientX, e.ClientY, key, word,
            Content.Kind == RosterCardModel.CardKind.Shift && Context.Side == RosterSide.Worker,
            member.IsOpen,
            Content.OpenAsClient ? Context.ClientId : null));
    }
}
