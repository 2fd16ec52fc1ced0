/*
 * Renders the per-card controls that choose whose figures a dashboard card counts: everyone the
 * viewer can see, or a chosen set of teams. ScopeControls reads the shared fields _teams,
 * _teamsRead, _teamsFailed, _scopeTeamsFor and _scopeListOpen. On a render where the teams have
 * not been read yet, it starts reading them. It then stops early with a notice for a default
 * dashboard, a failed read, or a viewer with at most one team. Otherwise it draws the
 * Everyone/Teams radio pair and, when Teams applies, the chips, the list toggle, the filter and
 * the counts.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Teams;
using Raldalio.Core.Dashboards;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

/// <summary>
/// A dashboard board: a grid of work cards, kept as <see cref="DashboardTabs"/>.
/// </summary>
public partial class DashboardBoard : ComponentBase
{
    /// <summary>
    /// Until a parent sets it, every string gets false.
    /// </summary>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;

    [Inject] private ReminderList ReminderPanel { get; set; } = default!;
    [Inject] private IRecordPopout Popout { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    private readonly Dictionary<DashboardPress, ElementReference> _pressRefs = new();

    private DashboardTabs _tabs = new();
    private DashboardTabs _before = new();
    private string _tabId = "main";
    private IReadOnlyList<DsCardGrid.Cell> _cells = [];
    private int _rows = 1;
    private int _fits = 24;
    private IReadOnlyList<GivenTab> _given = [];
    private string _teamFind = "";
    /// <summary>
    /// Static and read-only, so every board instance shares these two options, keyed "fit" and
    /// "scroll".
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> FitOptions = new DsSegment.Option[]
    {
        new("fit", "Fit the window", Title: "Fit the window: no scrolling"),
        new("scroll", "Let it scroll", Title: "Let the dashboard scroll"),
    };

    private sealed record HeaderButton(string Label, string Icon, Action Press);

    // Whose figures a card counts: everyone the viewer can see, or chosen teams.
    private RenderFragment ScopeControls(DashboardCardDef def, DashboardCell cell) => __builder =>
    {
        var everyone = SeesEveryone ? "The whole organisation" : "Everyone you can see";
        // Teams counts as chosen when the cell already holds a scope, or when _scopeTeamsFor names
        // this card. The radio can therefore show Teams checked while the cell's scope is still
        // null.
        var teamed = cell.Scope is not null || _scopeTeamsFor == def.Id;
        if (!_teamsRead)
        {
            // The task is discarded, so this render does not wait for the read and goes on with
            // whatever _teams holds now.
            _ = InvokeAsync(ReadTeamsAsync);
        }
        // Each sequence number is a fixed literal for one spot in the code, which lets the
        // renderer match elements between renders. The loop below reuses its numbers on each pass,
        // as each pass is the same spot in the code.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dgroup");
        __builder.AddMarkupContent(2, "<span id=\"dsb-set-scope\">Whose</span>");
        __builder.OpenElement(3, "span");
        // The heading always names the current choice: the scope's team names when one is set,
        // otherwise the everyone label chosen above.
        __builder.AddContent(4, cell.Scope is not null ? DashboardScopeRules.Say(ScopeNames(cell.Scope)) : everyone);
        __builder.CloseElement();
        __builder.CloseElement();
        // When DefaultFor is set, only the heading and this notice render. No radios or chips
        // appear, whatever the cell holds.
        if (DefaultFor is not null)
        {
            __builder.OpenElement(5, "p");
            __builder.AddAttribute(6, "class", "dhint");
            __builder.AddContent(7, $"Each person in {DefaultFor} sees everyone they can see. Teams are chosen on a person's own dashboard.");
            __builder.CloseElement();
            return;
        }
        if (_teamsFailed)
        {
            __builder.AddMarkupContent(8, "<p class=\"dhint\">Your teams could not be read just now, so this card counts everyone you can see.</p>");
            return;
        }
        // A null _teams fails this pattern, so a viewer whose teams are not read yet still gets
        // the radio group. A cell that already has a scope also gets it, even with one team, so
        // that scope can still be seen and removed.
        if (_teams is { Count: <= 1 } && cell.Scope is null)
        {
            // One team is the truth for this person: no set is offered, and saying so is all there is to do
            __builder.AddMarkupContent(9, "<p class=\"dhint\">This card shows everyone you can see. You see one team, so there is nothing to narrow it to.</p>");
            return;
        }
        __builder.AddMarkupContent(10, "<p class=\"dhint\">Whose figures the card counts. It never shows more than you can see; it only narrows.</p>");
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "dsb-set-ways");
        __builder.AddAttribute(13, "role", "radiogroup");
        __builder.AddAttribute(14, "aria-labelledby", "dsb-set-scope");

        __builder.OpenElement(15, "button");
        __builder.AddAttribute(16, "type", "button");
        __builder.AddAttribute(17, "class", "dtoggle");
        __builder.AddAttribute(18, "role", "radio");
        __builder.AddAttribute(19, "aria-checked", !teamed ? "true" : "false");
        // The lambda captures def.Id, so each card's button acts on its own card.
        __builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScopeEveryone(def.Id)));
        __builder.AddMarkupContent(21, "<b>✓</b>");
        __builder.OpenElement(22, "span");
        __builder.AddAttribute(23, "class", "dtoggle-say");
        __builder.OpenElement(24, "span");
        __builder.AddAttribute(25, "class", "dtoggle-t");
        __builder.AddContent(26, everyone);
        __builder.CloseElement();
        __builder.OpenElement(27, "span");
        __builder.AddAttribute(28, "class", "dtoggle-d");
        __builder.AddContent(29, SeesEveryone ? "Every team, and people in no team." : "Everyone in the teams you can see.");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(30, "button");
        __builder.AddAttribute(31, "type", "button");
        __builder.AddAttribute(32, "class", "dtoggle");
        __builder.AddAttribute(33, "role", "radio");
        __builder.AddAttribute(34, "aria-checked", teamed ? "true" : "false");
        __builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScopeTeams(def.Id, cell)));
        __builder.AddMarkupContent(36, "<b>✓</b>");
        __builder.AddMarkupContent(37, "<span class=\"dtoggle-say\"><span class=\"dtoggle-t\">Teams</span>\r\n                    <span class=\"dtoggle-d\">One or more teams. Each includes the teams under it.</span></span>");
        __builder.CloseElement();
        __builder.CloseElement();

        // With Everyone chosen, rendering ends after the two radios.
        if (!teamed)
        {
            return;
        }
        __builder.OpenElement(38, "div");
        __builder.AddAttribute(39, "class", "dsb-scope-set");
        if (cell.Scope is { } built)
        {
            __builder.OpenElement(40, "div");
            __builder.AddAttribute(41, "class", "dsb-scope-chips");
            foreach (var keep in built.Teams)
            {
                var team = _teams?.FirstOrDefault(x => x.Id == keep.Id);
                var name = team?.Name ?? keep.Name;
                // A team is marked gone only when the team list is known and lacks its id. While
                // _teams is null, the stored name shows with no mark.
                var gone = team is null && _teams is not null;
                // The team is resolved on its own and one is taken off the id count for the team
                // itself. A resolve giving 3 ids reads "Sales and 2 teams under it", and 2 ids
                // reads "and 1 team".
                var under = team is null || _teams is null
                    ? 0
                    : CardScopeTeams.Resolve(new DashboardScope { Teams = new List<DashboardScopeTeam> { keep } }, _teams).Ids.Count - 1;
                __builder.OpenElement(42, "span");
                __builder.AddAttribute(43, "class", "dsb-scope-chip");
                // A null value leaves the data-gone attribute out entirely, rather than rendering
                // it empty.
                __builder.AddAttribute(44, "data-gone", gone ? "1" : null);
                __builder.OpenElement(45, "span");
                __builder.AddContent(46, gone ? $"{name}: deleted, or you can no longer see it"
                    : under == 0 ? name : $"{name} and {under} team{(under == 1 ? "" : "s")} under it");
                __builder.CloseElement();
                __builder.OpenElement(47, "button");
                __builder.AddAttribute(48, "type", "button");
                __builder.AddAttribute(49, "class", "dsb-scope-x");
                __builder.AddAttribute(50, "aria-label", $"Take {name} off this card");
                // Each foreach pass has its own keep variable, so every ✕ button removes the team
                // of its own chip.
                __builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ScopeRemove(def.Id, cell, keep)));
                __builder.AddMarkupContent(52, "✕");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.OpenElement(53, "span");
        __builder.AddAttribute(54, "class", "dsb-tab-acts");
        __builder.OpenComponent<DsButtonControl>(55);
        // The label follows state in order: an open list offers to close, a cell with no scope
        // offers to choose, and anything else offers to change.
        __builder.AddComponentParameter(56, "Label", _scopeListOpen ? "Close the list" : cell.Scope is null ? "Choose teams" : "Change");
        // The handler only flips the flag. ComponentBase re-renders after the event, which shows
        // or hides the filter below.
        __builder.AddComponentParameter(57, "OnClick", EventCallback.Factory.Create(this, () => _scopeListOpen = !_scopeListOpen));
        __builder.CloseComponent();
        __builder.CloseElement();
        if (_scopeListOpen)
        {
            __builder.AddContent(58, RenderScopeFilter(def, cell));
        }
        // The counts line appears only when both a scope and the team list exist. aria-live lets
        // screen readers announce it as it changes.
        if (cell.Scope is { } narrowed && _teams is not null)
        {
            __builder.OpenElement(59, "p");
            __builder.AddAttribute(60, "class", "dhint");
            __builder.AddAttribute(61, "aria-live", "polite");
            __builder.AddContent(62, CardScopeTeams.Counts(narrowed, _teams));
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };
}
