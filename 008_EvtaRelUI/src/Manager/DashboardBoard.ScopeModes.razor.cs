using Raldalio.Core;
using Raldalio.Core.Dashboards;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Manager;

// Another design of the board's settings, kept aside: the Shows group with its person and
// anywhere modes (built: ScopeControls in DashboardBoard.cs, RenderScopeFilter in .7) and the
// action pick of a card (built: ActionChoice in .6).
public partial class DashboardBoard
{
    private RenderFragment ScopeGroup(DashboardCardDef def, DashboardCell cell) => builder =>
    {
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "dgroup");
        builder.AddMarkupContent(109, "<span id=\"dsb-set-scope\">Shows</span>");
        builder.OpenElement(110, "span");
        builder.AddAttribute(111, "aria-live", "polite");
        // The title tooltip waits until the teams have been read, because Label on the scope may
        // need team names.
        builder.AddAttribute(112, "title", _teams == null ? null : cell.Scope?.Label());
        builder.AddContent(113, DashboardCards.ScopeWord(cell.Scope));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(114, "\r\n        ");
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "dsb-set-people");
        builder.AddAttribute(117, "role", "radiogroup");
        builder.AddAttribute(118, "aria-labelledby", "dsb-set-scope");
        builder.OpenElement(119, "button");
        builder.AddAttribute(120, "type", "button");
        builder.AddAttribute(121, "class", "dtoggle");
        builder.AddAttribute(122, "role", "radio");
        builder.AddAttribute(123, "aria-checked", cell.Scope == null ? "true" : "false");
        builder.AddAttribute(124, "tabindex", cell.Scope == null ? "0" : "-1");
        builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            ScopeEveryone(def.Id)));
        builder.AddMarkupContent(126, "<b>✓</b>\r\n                    ");
        builder.AddMarkupContent(127, "<span class=\"dtoggle-say\"><span class=\"dtoggle-t\">Everyone</span>\r\n                        <span class=\"dtoggle-d\">Every user's tab.</span></span>");
        builder.CloseElement();

        builder.AddContent(128, ScopeButton("teams", "You only"));
        builder.CloseElement();

        // The checks run in order: first whether team data may be shown at all, then the loading
        // state, then failure, then an empty list. Only when all of these pass is the team list
        // shown.
        builder.AddContent(129, !SeesEveryone && !Holds(UserPermissions.TeamsRead) ? EmptyNote("Ask your IT team how your team is recorded.")
            : _teams == null ? EmptyNote(_teamsFailed ? "Their teams could not be read just now." : "Reading their teams…")
            : _teams.Count == 0 ? EmptyNote("No teams are recorded.")
            : TeamList(def, cell));

        builder.AddContent(130, ScopeGroupAll(def, cell));
    };

    private RenderFragment TeamList(DashboardCardDef def, DashboardCell cell) => builder =>
    {
        var scope = cell.Scope;
        var manual = DashboardScopeRules.Manual(scope);
        var hereToo = scope == null || DashboardScopeRules.HereToo(scope);
        builder.OpenElement(131, "span");
        builder.AddAttribute(132, "class", "dsb-tab-acts");
        if (scope is { Mode: DashboardScopeMode.Person })
        {
            builder.AddMarkupContent(133, "<span></span>");
        }
        else
        {
            builder.AddContent(134, ScopeButton("teams", "Teams"));
        }

        builder.CloseElement();
        // The team options appear only while the list is open, the teams have been read and the
        // scope is in Teams mode.
        if (!_scopeListOpen || _teams is not { } teams || scope is not { Mode: DashboardScopeMode.Teams })
            return;

        builder.OpenComponent<EvtaRel.UI.Components.DsButtonControl>(135);
        builder.AddComponentParameter(136, "Icon", "check");
        builder.AddComponentParameter(137, "Label", "Shows on their teams, and anywhere they choose");
        builder.AddComponentParameter(138, "IsOn", hereToo);
        builder.AddComponentParameter(139, "OnClick", EventCallback.Factory.Create(this, () =>
            Change(DashboardLayoutRules.SetScope(_layout, def.Id, (manual ?? new()) with
            {
                Mode = hereToo ? DashboardScopeMode.Teams : DashboardScopeMode.Anywhere
            }))));
        builder.CloseComponent();
        builder.AddMarkupContent(140, "\r\n            ");
        builder.OpenComponent<EvtaRel.UI.Components.DsButtonControl>(141);
        builder.AddComponentParameter(142, "Icon", "check");
        builder.AddComponentParameter(143, "Label", "Someone added or moved, so the card shows theirs too");
        builder.AddComponentParameter(144, "IsOn", manual == null || manual.Anywhere);
        builder.AddComponentParameter(145, "OnClick", EventCallback.Factory.Create(this, () =>
            Change(DashboardLayoutRules.SetScope(_layout, def.Id, manual == null
                ? new() { Mode = DashboardScopeMode.Teams, Anywhere = false }
                : DashboardScopeRules.Kept(manual with
                {
                    Anywhere = !manual.Anywhere,
                    Mode = manual.Anywhere && hereToo ? DashboardScopeMode.Teams : manual.Mode
                })))));
        builder.CloseComponent();
        builder.AddMarkupContent(146, "\r\n            ");
        builder.OpenElement(147, "div");
        builder.AddAttribute(148, "class", "dsb-set-teams");
        builder.AddAttribute(149, "role", "group");
        builder.AddAttribute(150, "aria-labelledby", "dsb-set-teams");
        // The viewer's own team is listed first, then the rest in name order. Aggregate joins each
        // row fragment onto an empty starting fragment.
        builder.AddContent(151, teams.OrderByDescending(t => LoadedUser.EmployeeTeamId == t.Id)
            .ThenBy(t => t.Name)
            .Aggregate((RenderFragment)(_ => { }), (every, t) => every + TeamRow(def, cell, t)));
        builder.CloseElement();
    };

    private RenderFragment? RenderActionPick() => builder =>
    {
        // An action lives on one screen; pulling it onto another would
        // leave it with no home, so it is only offered where it is used.
        IReadOnlyList<DashboardAction> offered = DefaultFor is null
            ? _actions.Where(a => a.Screen == Tab && IsFor(a)).ToList()
            : Registry.All.Values.Where(k => k.Screen == Tab && IsFor(k)).ToList();
        var label = "See something";
        var id = "dbActPick";
        var hint = "These run on the screen you are viewing. Nothing runs until you add one to a card.";
        var value = _picked ?? "";
        // Choosing "None" posts an empty value, which is stored as null rather than as an empty
        // id.
        var pick = EventCallback.Factory.Create<ChangeEventArgs>(this, e => _picked = e.Value as string is { Length: > 0 } s ? s : null);
        // Other tabs are offered only for a manager's own layout. A default has no tabs of the
        // manager's to point at, so that group is left out.
        var tabs = DefaultFor is null
            ? _tabs.Tabs.Where(t => t.Id != _tabId).ToList()
            : [];
        builder.OpenComponent<EvtaRel.UI.Components.DsFormField>(626);
        builder.AddComponentParameter(627, "Label", label);
        builder.AddComponentParameter(628, "For", id);
        builder.AddComponentParameter(629, "Hint", hint);
        builder.AddAttribute(630, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(631, "select");
            __builder2.AddAttribute(632, "id", id);
            __builder2.AddAttribute(633, "class", "dsb-act-s");
            __builder2.AddAttribute(634, "value", value);
            __builder2.AddAttribute(635, "onchange", pick);
            __builder2.OpenElement(636, "option");
            __builder2.AddAttribute(637, "value");
            __builder2.AddContent(638, "None");
            __builder2.CloseElement();
            __builder2.AddMarkupContent(639, "\r\n                ");
            __builder2.OpenElement(640, "optgroup");
            __builder2.AddAttribute(641, "label", "Start something");
            foreach (var wiz in offered.Where(a => a.Starts))
            {
                __builder2.OpenElement(642, "option");
                __builder2.AddAttribute(643, "value", wiz.Id);
                __builder2.AddContent(644, wiz.Label);
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            __builder2.AddMarkupContent(645, "\r\n                ");
            __builder2.OpenElement(646, "optgroup");
            __builder2.AddAttribute(647, "label", "Go to a screen");
            foreach (var go in offered.Where(a => !a.Starts))
            {
                __builder2.OpenElement(648, "option");
                __builder2.AddAttribute(649, "value", go.Id);
                __builder2.AddContent(650, go.Label);
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
            if (tabs.Count > 0)
            {
                __builder2.OpenElement(651, "optgroup");
                __builder2.AddAttribute(652, "label", "Go to one of your tabs");
                foreach (var t in tabs)
                {
                    __builder2.OpenElement(653, "option");
                    // Tab choices carry a "tab:" prefix, so they can be told apart from action ids
                    // in the same select.
                    __builder2.AddAttribute(654, "value", "tab:" + t.Id);
                    __builder2.AddContent(655, t.Name);
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
        }));
        builder.CloseComponent();
    };
}
