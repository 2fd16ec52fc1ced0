/*
 * Renders the settings panel for a selected dashboard card, the team scope picker, the add-card
 * sheet and the slide-out drawer used while editing a dashboard. Each control builds its new
 * layout through DashboardLayoutRules or DashboardScopeRules and passes it to Change, so the
 * render code itself never assigns _layout. Team names come from ReadTeamsAsync, which fills
 * _teams or sets _teamsFailed, and the scope views choose a reading, failed, empty or list state
 * from those two fields. Which sheet is open is held in _sheet, and SheetTitle, SheetContent and
 * Setting each map it to what the drawer shows.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Core;
using Raldalio.Core.Dashboards;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net.Http;
using Raldalio.Client.Teams;

namespace EvtaRel.UI.Manager;

public partial class DashboardBoard
{
    /// <summary>
    /// True for the administrator role or the TEAMS_MANAGE permission; ScopeGroup shows team lists
    /// when this or TeamsRead holds.
    /// </summary>
    private bool SeesEveryone =>
        Role == PersonalDashboard.Administrator || Holds("TEAMS_MANAGE");

    // Reads the active teams once; a failed read is remembered rather than retried.
    private async Task ReadTeamsAsync()
    {
        if (_teamsRead)
            return;
        // The flag is set before the await, so a second call made while the first request is still
        // in flight returns at once instead of starting another read.
        _teamsRead = true;
        try
        {
            // Inactive teams are filtered out here, so they never appear in TeamList, and
            // ScopeNames falls back to a scope's stored name for them.
            _teams = (await Api.GetTeamsAsync()).Where(t => t.IsActive).ToList();
        }
        catch (Exception e) when (e is Raldalio.Client.ApiException or HttpRequestException or TaskCanceledException)
        {
            // Only these client, network and cancellation failures are caught; any other exception
            // propagates. The flag changes the scope note from "Reading their teams…" to the
            // could-not-be-read message.
            _teamsFailed = true;
        }
        // Re-renders after the await so the scope views pick up the new _teams or the failure.
        StateHasChanged();
    }

    /// <summary>
    /// Groups render in a fixed order: what the card shows, a resize hint, an availability warning,
    /// press choices, To do kinds, scope, the role-page split and the content-card switch. Each
    /// builder call keeps its own constant sequence number, including calls inside branches,
    /// because Blazor's diff matches frames by those numbers across renders.
    /// </summary>
    private RenderFragment Settings(DashboardCardDef def, DashboardCell cell) => builder =>
    {
        // ways are the presses this card may offer for the current Role; chosen is the press this
        // cell uses now, and both are captured for the handlers below.
        var ways = DashboardLayoutRules.Presses(_layout, def.Id, Role);
        var chosen = DashboardLayoutRules.Press(_layout, cell, Role);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dgroup");
        builder.AddMarkupContent(2, "<span>Shows</span>");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "aria-live", "polite");
        // A content card names itself rather than its size, since it holds other figures' areas.
        builder.AddContent(5, cell.ContentCard
            ? "The content card"
            : DashboardCards.SizeWord(cell.Size));
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(6, "\r\n        ");
        builder.OpenElement(7, "p");
        builder.AddAttribute(8, "class", "dhint");

        // Sizes are listed only when there is a choice; with two sizes the hint names both, joined
        // by a comma.
        if (def.Sizes.Count > 1)
            builder.AddContent(9,
                $"Drag its edges to change what it shows: {string.Join(", ", def.Sizes.Select(DashboardCards.SizeWord))}. Drag the card to move it.");
        else
            builder.AddContent(10, "Drag its edges to change its shape, and the card to move it.");

        builder.CloseElement();
        // A card the viewer may no longer use stays in the layout but gets a warning. A null
        // DefaultFor means the viewer's own dashboard; otherwise it names whose default is being
        // edited.
        if (!def.Allowed(Viewer))
        {
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "dhint");
            builder.AddContent(13,
                DefaultFor == null
                    ? "No longer available to you. Remove it, or it stays off your dashboard."
                    : $"Not available to {DefaultFor}. Remove it, or it stays off their dashboard.");
            builder.CloseElement();
        }

        // With no ways, the whole press group and its content-card offer are skipped.
        if (ways.Count > 0)
        {
            builder.AddMarkupContent(14, "<div class=\"dgroup\"><span id=\"dsb-set-press\">When pressed</span><span></span></div>\r\n            ");
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "dsb-set-ways");
            builder.AddAttribute(17, "role", "radiogroup");
            builder.AddAttribute(18, "aria-labelledby", "dsb-set-press");
            // Arrow keys are handled once on the radiogroup rather than per button, using the ways
            // and chosen captured at this render.
            builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => WayKey(e, def.Id, ways, chosen)));
            foreach (var d in ways)
            {
                var w = d;
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "type", "button");
                builder.AddAttribute(22, "class", "dtoggle");
                builder.AddAttribute(23, "role", "radio");
                builder.AddAttribute(24, "aria-checked", w == chosen ? "true" : "false");
                // Roving tab stop: only the chosen press button is reachable with Tab, and the
                // arrow keys move between the rest.
                builder.AddAttribute(25, "tabindex", w == chosen ? "0" : "-1");
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetPress(def.Id, w)));
                // References are kept per press, so the button named by _focusPress can be looked
                // up after the re-render.
                builder.AddElementReferenceCapture(27, __value => _pressRefs[w] = __value);
                builder.AddMarkupContent(28, "<b>✓</b>\r\n                        ");
                builder.OpenElement(29, "span");
                builder.AddAttribute(30, "class", "dtoggle-say");
                builder.OpenElement(31, "span");
                builder.AddAttribute(32, "class", "dtoggle-t");
                builder.AddContent(33, DashboardCards.PressWord(w));
                builder.CloseElement();
                builder.AddMarkupContent(34, "\r\n                            ");
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "dtoggle-d");
                builder.AddContent(37, DashboardCards.PressLine(w));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            // The content-card offer appears only when pressing cannot already show content, an
            // area card exists for this card, and the viewer may use that area card.
            if (!ways.Contains(DashboardPress.Content) &&
                DashboardLayoutRules.AreaCardFor(def.Id) is { } area &&
                area.Allowed(Viewer))
            {
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "class", "dsb-tab-acts");
                builder.OpenComponent<EvtaRel.UI.Components.DsButtonControl>(40);
                builder.AddComponentParameter(41, "Icon", "plus");
                builder.AddComponentParameter(42, "Label", "Show in a content card");
                builder.AddComponentParameter(43, "OnClick",
                    EventCallback.Factory.Create(this, () =>
                        Change(DashboardLayoutRules.ShowInContentCard(_layout, def.Id, Viewer))));
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(44, "\r\n                ");
                builder.OpenElement(45, "p");
                builder.AddAttribute(46, "class", "dhint");
                // Wording depends on whether the area card is already placed on this tab, in which
                // case it is promoted rather than added.
                builder.AddContent(47,
                    _layout.Cells.Any(c => c.Card == area.Id)
                        ? $"This tab has no content card. This makes {area.Title}, already on it, the content card, and shows this figure's area there when it is pressed."
                        : $"This tab has no content card. This adds {area.Title} as the content card, in the biggest empty box it fits or else under your cards, and shows this figure's area there when it is pressed. Other figures can then show theirs in it too.");
                builder.CloseElement();
            }
        }

        // For cards that take kinds, a null cell.Kinds means every kind is shown, and a list means
        // only those kinds.
        if (DashboardCards.TakesKinds(def.Id))
        {
            builder.OpenElement(48, "div");
            builder.AddAttribute(49, "class", "dgroup");
            builder.AddMarkupContent(50, "<span id=\"dsb-set-kinds\">Shows</span>");
            builder.OpenElement(51, "span");
            builder.AddContent(52, ToDoListCardKinds.Showing(cell.Kinds));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(53, "\r\n            ");
            builder.AddMarkupContent(54, "<p class=\"dhint\">Every kind in your To do list, or only the kinds you turn on here. The numbers are what is waiting now.</p>\r\n            ");
            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "dsb-set-kinds");
            builder.AddAttribute(57, "role", "group");
            builder.AddAttribute(58, "aria-labelledby", "dsb-set-kinds");
            builder.OpenElement(59, "button");
            builder.AddAttribute(60, "type", "button");
            builder.AddAttribute(61, "class", "dtoggle");
            builder.AddAttribute(62, "role", "switch");
            // "Every kind" is on exactly when Kinds is null, and pressing it resets Kinds to null.
            builder.AddAttribute(63, "aria-checked", cell.Kinds == null ? "true" : "false");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                Change(DashboardLayoutRules.SetKinds(_layout, def.Id, null))));
            builder.AddMarkupContent(65, "<b>✓</b>\r\n                    ");
            builder.AddMarkupContent(66, "<span class=\"dtoggle-say\"><span class=\"dtoggle-t\">Every kind</span></span>");
            builder.CloseElement();
            foreach (var (kind, waiting) in ToDoListCardKinds.Offered(ToDoListRowsNow, cell.Kinds))
            {
                var k = kind;
                // With Kinds null each single-kind switch shows off, even though every kind is
                // shown.
                var on = cell.Kinds?.Contains(k) == true;
                builder.OpenElement(67, "button");
                builder.AddAttribute(68, "type", "button");
                builder.AddAttribute(69, "class", "dtoggle");
                builder.AddAttribute(70, "role", "switch");
                builder.AddAttribute(71, "aria-checked", on ? "true" : "false");
                builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    Change(DashboardLayoutRules.SetKinds(_layout, def.Id, ToDoListCardKinds.Toggle(cell.Kinds, k, !on)))));
                builder.AddMarkupContent(73, "<b>✓</b>\r\n                        ");
                builder.OpenElement(74, "span");
                builder.AddAttribute(75, "class", "dtoggle-say");
                builder.OpenElement(76, "span");
                builder.AddAttribute(77, "class", "dtoggle-t");
                builder.AddContent(78, k);
                builder.CloseElement();
                builder.AddMarkupContent(79, "\r\n                            ");
                builder.OpenElement(80, "span");
                builder.AddAttribute(81, "class", "dtoggle-d");
                // Zero reads "None waiting now"; 1234 reads "1,234 waiting now" with the N0 group
                // separator of the current culture.
                builder.AddContent(82, waiting == 0 ? "None waiting now" : $"{waiting:N0} waiting now");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        if (DashboardCards.TakesScope(def.Id))
            // ScopeGroup is another design of the same group; ScopeControls, the fuller, also picks a card's first team
            builder.AddContent(83, ScopeControls(def, cell));

        // Only the role-page card offers a split, and only when Role is set; page captures that
        // role for SplitPage.
        if (def.Id == "role-page" && Role is { } page)
        {
            builder.AddMarkupContent(84, "<div class=\"dgroup\"><span>In its own cards</span><span></span></div>\r\n            ");
            builder.OpenElement(85, "span");
            builder.AddAttribute(86, "class", "dsb-tab-acts");
            builder.OpenComponent<EvtaRel.UI.Components.DsButtonControl>(87);
            builder.AddComponentParameter(88, "Label", "Split into its cards");
            builder.AddComponentParameter(89, "OnClick", EventCallback.Factory.Create(this, () => SplitPage(page)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(90, "\r\n            ");
            builder.OpenElement(91, "p");
            builder.AddAttribute(92, "class", "dhint");
            builder.AddContent(93, "Puts each of its figures, its main area and its column on this tab as cards of their own, to move, size and remove one by one. Nothing is kept until you press ");
            // Names the button that commits the change: Done for the viewer's own dashboard, Save
            // default when editing someone's default.
            builder.AddContent(94, DefaultFor == null ? "Done" : "Save default");
            builder.AddContent(95, ".");
            builder.CloseElement();
        }

        // The switch passes the opposite of the cell's current ContentCard flag to SetContentCard.
        if (DashboardCards.HoldsContent(def))
        {
            builder.AddMarkupContent(96, "<div class=\"dgroup\"><span>Content card</span><span></span></div>\r\n            ");
            builder.OpenElement(97, "button");
            builder.AddAttribute(98, "type", "button");
            builder.AddAttribute(99, "class", "dtoggle");
            builder.AddAttribute(100, "role", "switch");
            builder.AddAttribute(101, "aria-checked", cell.ContentCard ? "true" : "false");
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                Change(DashboardLayoutRules.SetContentCard(_layout, def.Id, !cell.ContentCard))));
            builder.AddMarkupContent(103, "<b>✓</b>\r\n                ");
            builder.AddMarkupContent(104, "<span class=\"dtoggle-say\"><span class=\"dtoggle-t\">This tab's content card</span>\r\n                    <span class=\"dtoggle-d\">Figures set to Show in the content card show their area here, as the position dashboards do. A tab has one: choosing this card stops any other being it.</span></span>");
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Every press change, from a click or from WayKey, goes through the same layout rule and
    /// Change.
    /// </summary>
    private void SetPress(string card, DashboardPress press) =>
        Change(DashboardLayoutRules.SetPress(_layout, card, press));

    // Arrow keys move the chosen press within the radio group, wrapping at either end.
    private void WayKey(KeyboardEventArgs e, string card, IReadOnlyList<DashboardPress> ways, DashboardPress? chosen)
    {
        // Down and Right step forward, Up and Left step back, and any other key returns without
        // change.
        var step = e.Key switch
        {
            "ArrowDown" or "ArrowRight" => 1,
            "ArrowUp" or "ArrowLeft" => -1,
            _ => 0,
        };
        if (step == 0 || ways.Count == 0)
            return;
        // If chosen is null, or not found so IndexOf gives -1, the walk starts at index 0.
        var at = chosen is { } now ? Math.Max(0, ways.ToList().IndexOf(now)) : 0;
        // Adding ways.Count keeps the left operand non-negative, since C# % keeps the dividend's
        // sign. With 3 ways, at 0 and step -1: (0 - 1 + 3) % 3 = 2, the last press.
        var next = ways[(at + step + ways.Count) % ways.Count];
        // Set before SetPress so the re-render triggered by Change knows which button should take
        // focus.
        _focusPress = next;
        SetPress(card, next);
    }

    /// <summary>
    /// Header with the current scope word, a radio pair of Everyone and a ScopeButton, then a note
    /// or the team list, then ScopeGroupAll.
    /// </summary>
    private RenderFragment ScopeGroup(DashboardCardDef def, DashboardCell cell) => builder =>
    {
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "dgroup");
        builder.AddMarkupContent(109, "<span id=\"dsb-set-scope\">Shows</span>");
        builder.OpenElement(110, "span");
        builder.AddAttribute(111, "aria-live", "polite");
        // The full label is shown as a tooltip only once teams have been read; a null value makes
        // Blazor leave the title attribute out.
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

        // Checked in order: without SeesEveryone or TeamsRead, ask IT; teams not read yet, reading
        // or failed; none active, no teams; otherwise the list.
        builder.AddContent(129, !SeesEveryone && !Holds(UserPermissions.TeamsRead) ? EmptyNote("Ask your IT team how your team is recorded.")
            : _teams == null ? EmptyNote(_teamsFailed ? "Their teams could not be read just now." : "Reading their teams…")
            : _teams.Count == 0 ? EmptyNote("No teams are recorded.")
            : TeamList(def, cell));

        builder.AddContent(130, ScopeGroupAll(def, cell));
    };

    /// <summary>
    /// Clears the open team picker as well as the scope, so reopening starts closed.
    /// </summary>
    private void ScopeEveryone(string card)
    {
        _scopeTeamsFor = null;
        _scopeListOpen = false;
        Change(DashboardLayoutRules.SetScope(_layout, card, null));
    }

    /// <summary>
    /// Changes no layout: it only marks this card's team picker and opens the list when the card
    /// has no scope yet.
    /// </summary>
    private void ScopeTeams(string card, DashboardCell cell)
    {
        _scopeTeamsFor = card;
        _scopeListOpen = cell.Scope is null;
    }

    /// <summary>
    /// Prefers the current name of a team matched by id in _teams, so renamed teams show their new
    /// name; teams not in _teams keep the name saved in the scope.
    /// </summary>
    private IReadOnlyList<string> ScopeNames(DashboardScope scope) =>
        [.. scope.Teams.Select(t => _teams?.FirstOrDefault(x => x.Id == t.Id)?.Name ?? t.Name)];

    private RenderFragment TeamList(DashboardCardDef def, DashboardCell cell) => builder =>
    {
        var scope = cell.Scope;
        // hereToo counts as true with no scope, so both switches below start on.
        var manual = DashboardScopeRules.Manual(scope);
        var hereToo = scope == null || DashboardScopeRules.HereToo(scope);
        builder.OpenElement(131, "span");
        builder.AddAttribute(132, "class", "dsb-tab-acts");
        // A person scope shows an empty placeholder span in place of the Teams button, keeping the
        // row's layout.
        if (scope is { Mode: DashboardScopeMode.Person })
        {
            builder.AddMarkupContent(133, "<span></span>");
        }
        else
        {
            builder.AddContent(134, ScopeButton("teams", "Teams"));
        }

        builder.CloseElement();
        // The switches and team rows follow only when the list is open, teams are read and the
        // scope is in Teams mode.
        if (!_scopeListOpen || _teams is not { } teams || scope is not { Mode: DashboardScopeMode.Teams })
            return;

        builder.OpenComponent<EvtaRel.UI.Components.DsButtonControl>(135);
        builder.AddComponentParameter(136, "Icon", "check");
        builder.AddComponentParameter(137, "Label", "Shows on their teams, and anywhere they choose");
        builder.AddComponentParameter(138, "IsOn", hereToo);
        // Flips between Teams and Anywhere modes, starting from a blank scope when there is no
        // manual one.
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
        // With no manual scope, the press makes one in Teams mode with Anywhere off. Otherwise it
        // flips Anywhere, and when turning it off while hereToo holds, forces Teams mode; e.g.
        // Anywhere true and hereToo true gives Anywhere false and Mode Teams.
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
        // Descending on a bool puts the viewer's own team first, then the rest by name. Aggregate
        // joins the row fragments onto an empty one, so it never runs on an empty seed and renders
        // rows in that order.
        builder.AddContent(151, teams.OrderByDescending(t => LoadedUser.EmployeeTeamId == t.Id)
            .ThenBy(t => t.Name)
            .Aggregate((RenderFragment)(_ => { }), (every, t) => every + TeamRow(def, cell, t)));
        builder.CloseElement();
    };

    // A team's leader and how many people it holds.
    private static string TeamRowLine(TeamListDto t) =>
        $"{(string.IsNullOrWhiteSpace(t.TeamLeaderName) ? "No leader" : t.TeamLeaderName)} · {(t.MemberCount == 1 ? "1 person" : $"{t.MemberCount:N0} people")}";

    private void ToggleTeam(string card, DashboardCell cell, TeamListDto team, bool on, string? countedWith)
    {
        // A team already counted with another picked team cannot be toggled on its own.
        if (countedWith is not null)
            return;
        // Toggle adds or removes the team by id and may return null when nothing is left picked.
        var scope = DashboardScopeRules.Toggle(cell.Scope, team.Id, team.Name, on);

        // Teams already counted with another picked team are dropped from the scope.
        if (on && scope is not null && _teams is { } teams)
            scope = DashboardScopeRules.Kept(scope with
            {
                Teams = [..scope.Teams.Where(t =>
                    teams.FirstOrDefault(x => x.Id == t.Id) is not { } found ||
                    Raldalio.Client.Teams.CardScopeTeams.CountedWith(found, scope, teams) is null)]
            });
        // A null scope here clears the card's scope, as with Everyone.
        Change(DashboardLayoutRules.SetScope(_layout, card, scope));
    }

    /// <summary>
    /// A title is given only for the area sheet with an area chosen; other sheets take theirs from
    /// Setting.
    /// </summary>
    private string? SheetTitle =>
        _sheet == Sheets.Area && _sheetArea is { } area ? AreaTitle(area) : null;

    /// <summary>
    /// Content needs an area that opens something; otherwise the area sheet has no hosted body.
    /// </summary>
    private RenderFragment? SheetContent =>
        _sheet == Sheets.Area && _sheetArea is { Opens: not null } area ? Hosted(area) : null;

    /// <summary>
    /// Eyebrow, title, width and body for the editing sheets; any other _sheet value, including the
    /// area sheet, yields null.
    /// </summary>
    private (string Eyebrow, string Title, bool Wide, RenderFragment Content)? Setting => _sheet switch
    {
        Sheets.Add => ("Edit dashboard", FillingSlot == null ? "Add a card" : "Choose a card for this box", true, AddSheet),
        Sheets.Header => ("Edit dashboard", "The header", false, HeaderSheet),
        Sheets.NewTab => ("Edit dashboard", "New tab", true, NewTabSheet),
        Sheets.TabSettings => ("This tab", _tab.Name, false, TabSheet),
        _ => null,
    };

    /// <summary>
    /// The drawer is always rendered open; closing is left to the close action, and Wide is passed
    /// as 1 or 0.
    /// </summary>
    private RenderFragment Slideout(string? kicker, string title, bool wide, RenderFragment body, Action close) => builder =>
    {
        builder.OpenComponent<EvtaRel.UI.Components.DsDrawer>(533);
        builder.AddComponentParameter(534, "Open", true);
        builder.AddComponentParameter(535, "OnClose", EventCallback.Factory.Create(this, close));
        builder.AddComponentParameter(536, "Kicker", kicker);
        builder.AddComponentParameter(537, "Title", title);
        builder.AddComponentParameter(538, "Wide", wide ? 1 : 0);
        // Wraps the body as ChildContent so the drawer lays out its own frame around it.
        builder.AddAttribute(539, "ChildContent", (RenderFragment)(inner => inner.AddContent(540, body)));
        builder.CloseComponent();
    };

    // The empty box the add sheet is filling, if any.
    private DashboardCell? FillingSlot =>
        _fillSlot is { } slot ? _layout.Cells.FirstOrDefault(c => c.Card == slot) : null;

    /// <summary>
    /// A box being filled is handled first and returns early; otherwise the sheet checks for
    /// nothing addable, then for a full tab, before listing cards.
    /// </summary>
    private RenderFragment AddSheet => builder =>
    {
        var addable = DashboardLayoutRules.Addable(_layout, Viewer);
        var box = FillingSlot;
        if (box != null)
        {
            // Only cards that fit the box's current W by H are listed, so the user drags the box
            // larger to widen the choice.
            var fits = addable.Where(d => DashboardPresets.Fits(d, box)).ToList();
            builder.OpenElement(541, "p");
            builder.AddAttribute(542, "class", "dsb-sh-none");
            builder.AddContent(543, $"This box is {box.W} squares across and {box.H} down. The cards listed fit it as it is: drag the box bigger for more. Each card shows the version its shape holds.");
            builder.CloseElement();
            builder.AddMarkupContent(544, "\r\n            ");
            builder.OpenElement(545, "span");
            builder.AddAttribute(546, "class", "dsb-tab-acts dsb-slot-acts");
            builder.OpenComponent<EvtaRel.UI.Components.DsButtonControl>(547);
            builder.AddComponentParameter(548, "Icon", "trash");
            builder.AddComponentParameter(549, "Label", "Remove this box");
            builder.AddComponentParameter(550, "OnClick", EventCallback.Factory.Create(this, () => RemoveSlot(box.Card)));
            builder.CloseComponent();
            builder.CloseElement();
            // The remove button is still rendered above this message, so the box can be cleared
            // even when nothing fits.
            if (fits.Count == 0)
            {
                builder.AddMarkupContent(551, "<p class=\"dsb-sh-none\">No card you can add fits this box. Drag it bigger, or remove it.</p>");
                return;
            }

            builder.AddContent(552, CardPicker(fits, AddCard));
            return;
        }

        if (addable.Count == 0)
        {
            builder.AddMarkupContent(553, "<p class=\"dsb-sh-none\">Every card you can add is on this tab.</p>");
            return;
        }

        // A tab holds at most 24 cells. Filling an existing box returns earlier and never reaches
        // this limit, and an empty addable list reports first.
        if (_layout.Cells.Count >= 24)
        {
            builder.OpenElement(554, "p");
            builder.AddAttribute(555, "class", "dsb-sh-none");
            builder.AddContent(556, "A tab holds ");
            builder.AddContent(557, 24);
            builder.AddContent(558, " cards. Remove one to add another.");
            builder.CloseElement();
            return;
        }

        builder.AddContent(559, CardPicker(addable, AddCard));
    };
}
