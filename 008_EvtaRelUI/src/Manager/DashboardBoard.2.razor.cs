using Raldalio.Core.Dashboards;

namespace EvtaRel.UI.Manager;

public partial class DashboardBoard
{
    /// <summary>The kinds of work a To do list card on this tab is narrowed to; null for all of them.</summary>
    private IReadOnlyList<string>? CardPrefs(string card) =>
        DashboardCards.KeptKinds(_layout.Cells.FirstOrDefault(c => c.Card == card)?.Kinds?.OfType<string>());

    /// <summary>Takes one team off a card's own filter; the card counts everyone once none is left.</summary>
    private void ScopeRemove(string card, DashboardCell cell, DashboardScopeTeam team) =>
        Change(DashboardLayoutRules.SetScope(_layout, card, DashboardScopeRules.Toggle(cell.Scope, team.Id, team.Name, false)));
}
