/*
 * Builds two parts of the dashboard editor by hand with a RenderTreeBuilder, and saves the edited
 * tabs. The scope filter lists the teams in _teams, narrowed by a search box, as checkbox-like
 * buttons that call ToggleTeam. The action picker offers actions for the current screen plus jumps
 * to other tabs, and stores the choice in _picked. SaveAsync sends either a default layout for a
 * target or the user's own dashboard, then resets the editing state and rebuilds. The fields
 * _teamFind, _picked, _sheet and _tabs are shared by these methods and the rest of the partial
 * class.
 */
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Client;
using Raldalio.Client.Teams;
using Raldalio.Core.Dashboards;

namespace EvtaRel.UI.Manager;

public partial class DashboardBoard : ComponentBase
{
    /// <summary>
    /// Which sheet the editor shows; None is the closed state, and a successful personal save sets
    /// it back to None.
    /// </summary>
    private enum Sheets
    {
        None,
        Add,
        Header,
        Area,
        NewTab,
        TabSettings,
    }

    private RenderFragment? RenderScopeFilter(DashboardCardDef def, DashboardCell cell) => builder =>
    {
        // While _teams is null only a waiting hint is drawn, and the search box and list appear on
        // a later render once it is set.
        if (_teams is null)
        {
            builder.AddMarkupContent(497, "<p class=\"dhint\">Reading your teams</p>");
            return;
        }

        var teams      = _teams;
        // An empty or all-space search shows every team; otherwise a team matches if the text
        // appears, ignoring case, in its path joined with spaces or in its leader's name, so
        // 'sales' finds a team under 'Sales', 'North'.
        var find       = _teamFind.Trim();
        // Rows are sorted by the full path joined with ' › ', so 'Sales' comes before 'Sales ›
        // North'.
        var visible = teams.Select(t => (Team: t, Path: CardScopeTeams.Path(t, teams)))
                           .Where(r => find.Length == 0
                                  || string.Join(" ", r.Path).Contains(find, System.StringComparison.CurrentCultureIgnoreCase)
                                  || (r.Team.TeamLeaderName ?? "").Contains(find, System.StringComparison.CurrentCultureIgnoreCase))
                           .OrderBy(r => string.Join(" › ", r.Path), System.StringComparer.CurrentCultureIgnoreCase)
                           .ToList();

        builder.OpenElement(498, "div");
        builder.AddAttribute(499, "class", "dsb-scope-list");
        builder.OpenElement(500, "input");
        builder.AddAttribute(501, "class", "dsb-scope-find");
        builder.AddAttribute(502, "type", "search");
        builder.AddAttribute(503, "placeholder", "Find a team");
        builder.AddAttribute(504, "aria-label", "Find a team");
        builder.AddAttribute(505, "value", _teamFind);
        // The handler only stores the text; the callback re-renders this component, which filters
        // the list again against the new text.
        builder.AddAttribute(506, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _teamFind = e.Value?.ToString() ?? ""));
        builder.CloseElement();
        builder.AddMarkupContent(507, "\r\n            ");
        builder.OpenElement(508, "div");
        builder.AddAttribute(509, "role", "group");
        builder.AddAttribute(510, "aria-label", "Teams you can see");

        // The hint is drawn inside the group, and the loop below then adds no rows.
        if (visible.Count == 0)
        {
            builder.AddMarkupContent(511, "<p class=\"dhint\">No team matches.</p>");
        }

        foreach (var (t, path) in visible)
        {
            // A team is on only when the cell's own scope lists it by id; a null scope counts as
            // listing none.
            var on = cell.Scope?.Teams.Any(x => x.Id == t.Id) == true;
            // CountedWith is asked only for teams that are not on; a non-null answer marks the row
            // checked but disabled, and its text replaces the usual description line.
            var @with = on ? null : CardScopeTeams.CountedWith(t, cell.Scope, teams);
            builder.OpenElement(512, "button");
            builder.AddAttribute(513, "type", "button");
            builder.AddAttribute(514, "class", "dtoggle dsb-scope-row");
            builder.AddAttribute(515, "role", "checkbox");
            builder.AddAttribute(516, "aria-checked", (on || @with is not null) ? "true" : "false");
            // A null value leaves aria-disabled and data-with off the element, so only rows
            // counted with another carry them.
            builder.AddAttribute(517, "aria-disabled", @with is not null ? "true" : null);
            builder.AddAttribute(518, "data-with", @with is not null ? "1" : null);
            // The click passes !on as the wanted state and passes @with along, including for rows
            // counted with another.
            builder.AddAttribute(519, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTeam(def.Id, cell, t, !on, @with)));
            builder.AddMarkupContent(520, "<b>✓</b>\r\n                        ");
            builder.OpenElement(521, "span");
            builder.AddAttribute(522, "class", "dtoggle-say");
            // The chain above the team, so two teams with one name can be
            // told apart in one list.
            builder.OpenElement(523, "span");
            builder.AddAttribute(524, "class", "dtoggle-t");
            // Every path entry but the last is an ancestor drawn as a prefix, so a path of
            // 'Sales', 'North' shows 'Sales › ' and then 'North'.
            foreach (var above in path.Take(path.Count - 1))
            {
                builder.OpenElement(525, "span");
                builder.AddAttribute(526, "class", "dsb-scope-path");
                builder.AddContent(527, above + " › ");
                builder.CloseElement();
            }
            builder.AddContent(528, path[^1]);
            builder.CloseElement();
            builder.AddMarkupContent(529, "\r\n                            ");
            builder.OpenElement(530, "span");
            builder.AddAttribute(531, "class", "dtoggle-d");
            builder.AddContent(532, @with is not null ? $"Counted with {@with}" : TeamRowLine(t));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// With DefaultFor null the choices come from _actions, otherwise from every Registry entry;
    /// both are narrowed to the current Tab and to IsFor, and other tabs are listed only in the
    /// first case.
    /// </summary>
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
        // An empty value shows the 'None' option when nothing is picked.
        var value = _picked ?? "";
        // Any value that is not a non-empty string clears the pick to null, so choosing 'None'
        // leaves nothing picked.
        var pick = EventCallback.Factory.Create<ChangeEventArgs>(this, e => _picked = e.Value as string is { Length: > 0 } s ? s : null);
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
            // Actions whose Starts is true go under 'Start something' and all others go under 'Go
            // to a screen'.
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
            // The tab group is left out when there is no other tab, and always when editing a
            // default, because tabs is empty then.
            if (tabs.Count > 0)
            {
                __builder2.OpenElement(651, "optgroup");
                __builder2.AddAttribute(652, "label", "Go to one of your tabs");
                foreach (var t in tabs)
                {
                    __builder2.OpenElement(653, "option");
                    // The 'tab:' prefix keeps a tab jump's value apart from an action id in
                    // _picked.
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

    /// <summary>
    /// The finally block clears _saving and calls Rebuild after every path, including the early
    /// return and a failure.
    /// </summary>
    private async Task SaveAsync()
    {
        _saving = true;
        _problem = null;
        try
        {
            // A default is saved only when both DefaultFor and Target are set; Closed then
            // receives the server's result, and the editing flags are left unchanged.
            if (DefaultFor is not null && Target is { } forTab)
            {
                // A default is saved without a square of its own.
                var forTabs = _tabs with { Square = null };
                // The with expression makes a copy, so _tabs keeps its square and only the sent
                // value has none.
                var sent = await Api.SetDashboardDefaultAsync(forTab, forTabs);
                await Closed.InvokeAsync(sent);
                return;
            }

            // WindowSquare is filled in only when the tabs have no square yet, so an existing one
            // is kept.
            var tabs = _tabs.Square is not null ? _tabs : _tabs with { Square = WindowSquare };
            var set = await Api.SetMyDashboardAsync(tabs);
            // Tabs takes in what the server sent back before the editing flags are reset.
            Tabs(set);
            _kept = true;
            _editing = false;
            _picked = null;
            _sheet = Sheets.None;
            // This device now shows what it saved.
            _appliedTab = Tab;
        }
        catch (Exception ex)
        {
            // On failure the editing flags stay as they were and only the message is kept in
            // _problem.
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
            Rebuild();
        }
    }
}
