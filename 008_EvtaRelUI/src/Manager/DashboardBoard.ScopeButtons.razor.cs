using Raldalio.Application.DTOs.Teams;
using Raldalio.Client.Teams;
using Raldalio.Core.Dashboards;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

public partial class DashboardBoard
{
    /// <summary>The kinds of work a To do list card on this tab is narrowed to; null for all of them.</summary>
    private IReadOnlyList<string>? CardPrefs(string card) =>
        DashboardCards.KeptKinds(_layout.Cells.FirstOrDefault(c => c.Card == card)?.Kinds?.OfType<string>());

    /// <summary>Takes one team off a card's own filter; the card counts everyone once none is left.</summary>
    private void ScopeRemove(string card, DashboardCell cell, DashboardScopeTeam team) =>
        Change(DashboardLayoutRules.SetScope(_layout, card, DashboardScopeRules.Toggle(cell.Scope, team.Id, team.Name, false)));

    /// <summary>The signed-in person as the team list orders it: their own team first.</summary>
    private sealed record Viewed(int? EmployeeTeamId);

    private Viewed LoadedUser { get; } = new((int?)null);

    // The rest of the Shows group: whose figures the card counts, by teams (ScopeControls).
    private RenderFragment ScopeGroupAll(DashboardCardDef def, DashboardCell cell) => ScopeControls(def, cell);

    private static RenderFragment EmptyNote(string note) => b =>
    {
        b.OpenElement(0, "p");
        b.AddAttribute(1, "class", "dhint");
        b.AddContent(2, note);
        b.CloseElement();
    };

    // A way beside Everyone for the open card; "teams" marks it for teams and opens the list (ScopeTeams).
    private RenderFragment ScopeButton(string way, string label) => b =>
    {
        if (_picked is not { } card || _layout.Cells.FirstOrDefault(c => c.Card == card) is not { } cell) return;
        var on = way == "teams" && (cell.Scope is not null || _scopeTeamsFor == card);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "dtoggle");
        b.AddAttribute(3, "role", "radio");
        b.AddAttribute(4, "aria-checked", on ? "true" : "false");
        b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScopeTeams(card, cell)));
        b.AddMarkupContent(6, "<b>✓</b>");
        b.OpenElement(7, "span");
        b.AddAttribute(8, "class", "dtoggle-t");
        b.AddContent(9, label);
        b.CloseElement();
        b.CloseElement();
    };

    // One team of the list, turned on or off for the card (ToggleTeam).
    private RenderFragment TeamRow(DashboardCardDef def, DashboardCell cell, TeamListDto t) => b =>
    {
        var on = cell.Scope?.Teams.Any(x => x.Id == t.Id) == true;
        var with = on || _teams is null ? null : CardScopeTeams.CountedWith(t, cell.Scope, _teams);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "class", "dtoggle");
        b.AddAttribute(3, "role", "checkbox");
        b.AddAttribute(4, "aria-checked", on || with is not null ? "true" : "false");
        b.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTeam(def.Id, cell, t, !on, with)));
        b.AddMarkupContent(6, "<b>✓</b>");
        b.OpenElement(7, "span");
        b.AddAttribute(8, "class", "dtoggle-say");
        b.OpenElement(9, "span");
        b.AddAttribute(10, "class", "dtoggle-t");
        b.AddContent(11, t.Name);
        b.CloseElement();
        b.OpenElement(12, "span");
        b.AddAttribute(13, "class", "dtoggle-d");
        b.AddContent(14, with is not null ? $"Counted with {with}" : TeamRowLine(t));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    };

    // The shortcuts this viewer may use (DashboardActions.Offered), and every shortcut by its id.
    private IReadOnlyList<DashboardAction> _actions => DashboardActions.Offered(Viewer);

    private bool IsFor(DashboardAction action) => action.Allowed(Viewer);

    private static class Registry
    {
        public static readonly IReadOnlyDictionary<string, DashboardAction> All =
            DashboardActions.All.GroupBy(a => a.Id).ToDictionary(g => g.Key, g => g.First());
    }
}
