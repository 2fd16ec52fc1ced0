/*
 * Builds a dashboard board for a role from saved or built-in tabs plus any tabs given by others,
 * tracks which tab is open, and turns that tab's layout into rendered cells. OnInitialized picks
 * the tab set and the open tab, and opens straight into arranging when a default is being set up.
 * OnParametersSet reopens a tab when the Tab parameter changes outside arranging. Rebuild is the
 * shared step: it places the layout, filters it for the viewer unless arranging, flows it, and
 * fills the row, cell and host state. Cell then chooses a slot, gone, placeholder or live body for
 * each cell, and Body switches on the card id to pick the component.
 */
using Raldalio.Core;
using Raldalio.Core.Dashboards;
using Raldalio.Client;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Comms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using static Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers;
using EvtaRel.UI.Profile;
using Cell = EvtaRel.UI.Components.DsCardGrid.Cell;

namespace EvtaRel.UI.Manager;

public partial class DashboardBoard : ComponentBase
{
    /// <summary>
    /// The role whose dashboard this is. It feeds the built-in tabs, the viewer that decides which
    /// cards show, the press rules and the role page card.
    /// </summary>
    [Parameter, EditorRequired] public PersonalDashboard? Role { get; set; }

    [Parameter] public bool Client { get; set; }

    /// <summary>
    /// Saved tabs. They are used only when they hold at least one tab; otherwise the built-in set
    /// for Role and Client is used.
    /// </summary>
    [Parameter] public DashboardTabs? Kept { get; set; }

    [Parameter] public bool MayShare { get; set; }

    [Parameter] public string? Area { get; set; }

    [Parameter] public string? Scope { get; set; }

    [Parameter] public int? Journal { get; set; }

    /// <summary>
    /// When set, the board edits a default for the named target. It opens in arranging, drops given
    /// tabs and shows placeholders instead of live card bodies.
    /// </summary>
    [Parameter] public string? DefaultFor { get; set; }

    /// <summary>The tab a direct link lands on.</summary>
    [Parameter] public string? Tab { get; set; }

    [Parameter] public bool Alone { get; set; }

    [Parameter] public bool Locked { get; set; }

    [Parameter] public bool SetsDefaults { get; set; }

    /// <summary>
    /// Arranging is offered only when the board is neither Alone nor Locked.
    /// </summary>
    private bool MayArrange => !Alone && !Locked;

    /// <summary>
    /// A card can be requested only on one's own board, not while setting up a default.
    /// </summary>
    private bool MayRequest => MayArrange && DefaultFor is null;

    private void RequestCard()
    {
        // Titles of the cards on the open tab; cells whose card id is not found give null and are
        // dropped by OfType.
        var titles = _layout.Cells.Select(c => DashboardCards.Find(c.Card)?.Title).OfType<string>();
        // Only the two known origins get a phrase; any other value, including null, gives null.
        var from = _tabs.From switch
        {
            "position" => "their position",
            "band" => "their band",
            _ => null
        };
        // The feedback task is discarded, so the request opens without waiting for it.
        _ = ShellActs.FeedbackAsync(CardRequest.Opening(titles, _kept, from));
    }

    [Parameter] public string? Target { get; set; }

    [Parameter] public EventCallback<DashboardTabs?> Closed { get; set; }

    /// <summary>
    /// A new viewer is built on every read, so card checks always use the current Role, Holds,
    /// Leads and Client.
    /// </summary>
    private DashboardViewer Viewer => new(Role, Holds) { Leads = Leads, Client = Client };

    [Parameter] public bool Leads { get; set; }

    /// <summary>
    /// The given tab matching the open id, or null when the open tab is one's own.
    /// </summary>
    private GivenTab? _givenOpen => _given.FirstOrDefault(g => g.Id == _tabId);

    /// <summary>
    /// A given tab wins; otherwise DashboardTabRules.Open resolves the id among one's own tabs.
    /// </summary>
    private DashboardTab _tab => _givenOpen?.Tab ?? DashboardTabRules.Open(_tabs, _tabId);

    private DashboardLayout _layout => _tab.Layout;

    private string HeaderTitle => DashboardTabRules.Title(_tab);

    /// <summary>
    /// Priority order: the default label, then the giver, then the shared note, which shows only
    /// when not arranging and MayShare is set.
    /// </summary>
    private string? HeaderState
    {
        get
        {
            if (DefaultFor is not null) return "Default for " + DefaultFor;
            if (_givenOpen is { } given) return "From " + given.From;
            return _tab.Shared && MayShare && !_editing ? "Shared with the people who report to you" : null;
        }
    }

    private string HeaderLine
    {
        get
        {
            // Counts the empty boxes on the open layout.
            var empty = DashboardPresets.Empty(_layout);
            // Example: 2 gives "2 empty boxes", 1 gives "1 empty box"; nothing is said while not
            // arranging.
            if (_editing && empty > 0)
                return $"{empty} empty {(empty == 1 ? "box" : "boxes")}: press one to choose its card. An empty box is not kept.";
            if (_editing && !_layout.ShowHeader)
                return "The header is hidden. It shows while you arrange.";
            // Falls back to today's long date, as weekday, day, month name and year.
            return _layout.Line ?? DateTime.Today.ToString("dddd d MMMM yyyy");
        }
    }

    /// <summary>
    /// Example: one own tab and one given tab make 2, so the bar shows; while arranging it always
    /// shows, and when Alone it never does.
    /// </summary>
    private bool ShowsTabBar => !Alone && (_editing || _tabs.Tabs.Count + _given.Count > 1);

    private IReadOnlyList<DsTabBar.Tab> BarTabs
    {
        get
        {
            var tabs = new List<DsTabBar.Tab>();
            // Given tabs come first and only outside arranging, since only their giver can change
            // them.
            if (!_editing)
                tabs.AddRange(_given.Select(g => new DsTabBar.Tab(g.Id, g.Tab.Name, null, null, false, false,
                    "From " + g.From + ". Only they can change it.", false, false)));
            // The seventh argument carries the shared note; the eighth is true only for the first
            // own tab when given tabs come before it.
            tabs.AddRange(_tabs.Tabs.Select((t, i) => new DsTabBar.Tab(t.Id, t.Name, null, null, false, false,
                t.Shared && MayShare ? "Shared with the people who report to you" : null,
                i == 0 && !_editing && _given.Count > 0, false)));
            return tabs;
        }
    }

    /// <summary>
    /// A given tab's id is kept as is; any other id, including null or unknown, is resolved by
    /// DashboardTabRules.Open among one's own tabs.
    /// </summary>
    private string OpenId(string? id)
        => _given.Any(g => g.Id == id) ? id! : DashboardTabRules.Open(_tabs, id).Id;

    protected override void OnInitialized()
    {
        // Saved tabs with a count of zero are treated as none.
        var kept = Kept is { Tabs.Count: > 0 } ? Kept : null;
        // True only when saved tabs exist and have no From origin.
        _kept = kept is not null && kept.From is null;
        _tabs = kept ?? DashboardTabRules.BuiltIn(Role, Client);
        // Given tabs are dropped while setting up a default.
        _given = DefaultFor is null ? Kept?.Given ?? [] : [];
        _tabId = OpenId(Tab);

        // Records the Tab value applied so OnParametersSet acts only when it changes.
        _appliedTab = Tab;
        // The template always opens on arranging.
        if (DefaultFor is not null) { _before = _tabs; _editing = true; }
        // Runs last because Rebuild reads _tabId and _editing through _layout.
        Rebuild();
    }

    protected override void OnParametersSet()
    {
        // While arranging, a new Tab is not applied and _appliedTab stays old, so a Tab that still
        // differs is applied on a parameter set after arranging ends.
        if (_editing || Tab == _appliedTab) return;

        _appliedTab = Tab;
        _tabId = OpenId(Tab);
        // The open sheet and anything opened from the old tab are closed before the new tab is
        // built.
        _sheet = Sheets.None;
        ShutWhatOpened();
        Rebuild();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The flag is cleared before the tour starts, so it runs at most once per request.
        if (_tourOnArrange && _editing && _tour is not null) { _tourOnArrange = false; await _tour.StartIfNewAsync(); }

        // Focus waits until the pressed element has a rendered reference; without one the request
        // stays pending for a later render.
        if (_focusPress is { } press && _pressRefs.TryGetValue(press, out var el))
        {
            _focusPress = null;
            // Focusing can fail if the element or connection is gone; these errors are swallowed.
            try { await el.FocusAsync(); }
            catch (Exception e) when (e is InvalidOperationException or JSException or TaskCanceledException) { }
        }
    }

    private void ShutWhatOpened()
    {
        _showing = null;
        _beside = null;
        _side = null;
        _level = null;
        _shift = null;
        _picked = null;
    }

    /// <summary>
    /// Checks against the cells from the last Rebuild.
    /// </summary>
    private bool OnBoard(string card) => _cells.Any(c => c.Key == card);

    private void Rebuild()
    {
        // While arranging every placed cell shows; otherwise the viewer filters them.
        var laid = DashboardLayoutRules.Placed(_layout);
        var shown = _editing ? laid.Cells : DashboardLayoutRules.Showing(laid, Viewer);
        // Cells whose card is unknown are dropped; empty slots survive only while arranging.
        var cells = shown
            .Where(c => DashboardCards.Find(c.Card) is not null
                        || (_editing && DashboardPresets.IsSlot(c.Card))).ToList();

        // A single Box cell 24 wide, outside arranging, is shown bare.
        _bare = !_editing && cells is [{ Size: DashboardSize.Box, W: 24 }];
        // Outside arranging the cells are reflowed to fit; while arranging placed positions are
        // kept.
        if (!_editing && !_bare) cells = DashboardLayoutRules.Flow(cells, _fits);

        _rows = DashboardLayoutRules.Rows(cells);
        _marked = Showing(cells)?.Card;
        _cells = cells.Select(c => Cell(c, cells)).ToList();
        // Callbacks are null where the board does not allow them, so the host can hide those
        // actions.
        _host = new()
        {
            OnBoard = _cells.Select(c => c.Key).ToHashSet(),
            Arrange = MayArrange ? Arrange : null,
            HeaderShown = _layout.ShowHeader || _editing,
            // Shown only where the header is not.
            Buttons = _layout.ShowHeader || _editing ? null : HeaderButtons,
            Defaults = MayArrange && SetsDefaults && DefaultFor is null
                     ? () => Nav.NavigateTo("/admin?tab=positions&view=dashboards")
                     : null,
            RequestCard = MayRequest ? RequestCard : null
        };
    }

    /// <summary>
    /// The non-null assertion below relies on Rebuild passing only found cards or slots.
    /// </summary>
    private Cell Cell(DashboardCell cell, IReadOnlyList<DashboardCell> cells)
    {
        if (DashboardPresets.IsSlot(cell.Card))
        {
            // Empty slots take the Plate minimum shape, whatever their own size.
            var (slotAcross, slotDown) = DashboardCards.MinShape(DashboardSize.Plate);
            return new Cell(cell.Card, "Empty box", cell.W, cell.H, Slot(cell)) with
            { X = cell.X, Y = cell.Y, MinAcross = slotAcross, MinDown = slotDown, Shows = "an empty box" };
        }

        var def = DashboardCards.Find(cell.Card)!;
        int across = cell.W, down = cell.H;
        // Minimum shape comes from the card's first listed size.
        var (minAcross, minDown) = DashboardCards.MinShape(def, def.Sizes[0]);
        // Copies position, minimums and a size word onto whichever cell is built below.
        var at = (Cell c) => c with
        {
            X = cell.X, Y = cell.Y, MinAcross = minAcross, MinDown = minDown,
            Shows = cell.ContentCard ? "the content card" : DashboardCards.SizeWord(cell.Size)
        };

        // Off for this person now.
        if (!def.Allowed(Viewer)) return at(new Cell(def.Id, def.Title, across, down, Gone(def)));

        // Setting a card up for someone does not put it through to them.
        if (DefaultFor is not null)
            return at(new Cell(def.Id, def.Title, across, down, Placeholder(def, cell)));

        return at(new Cell(def.Id, def.Title, across, down, Body(cell, cells), Empty(def.Id)));
    }

    /// <summary>
    /// Returns null when no content card is on the board. Otherwise, among cells whose press opens
    /// content and whose figure opens an area, it prefers the one in _showing, else the first; with
    /// _showing null the first wins.
    /// </summary>
    private DashboardCell? Showing(IReadOnlyList<DashboardCell> cells)
    {
        if (!cells.Any(c => c.ContentCard)) return null;

        var area = cells
            .Where(c => DashboardLayoutRules.Press(_layout, c, Role) == DashboardPress.Content
                        && DashboardCards.Find(c.Card)?.PageFigure?.Opens is not null).ToList();

        return area.FirstOrDefault(c => c.Card == _showing) ?? area.FirstOrDefault();
    }

    /// <summary>
    /// Renders the figure's page card popped open on its area.
    /// </summary>
    private static RenderFragment AreaOf(RoleFigure figure) => b =>
    {
        b.OpenComponent<RolePageCard>(0);
        b.AddComponentParameter(1, "Role", (PersonalDashboard?)figure.Page);
        b.AddComponentParameter(2, "Popped", true);
        b.AddComponentParameter(3, "Area", figure.Opens);
        b.CloseComponent();
    };

    /// <summary>
    /// Wraps the area in a fixed cascading flag named DashAreaHosted so the inner components can
    /// tell they are hosted.
    /// </summary>
    private static RenderFragment Hosted(RoleFigure figure) => b =>
    {
        b.OpenComponent<CascadingValue<bool>>(0);
        b.AddComponentParameter(1, "Name", "DashAreaHosted");
        b.AddComponentParameter(2, "Value", true);
        b.AddComponentParameter(3, "IsFixed", true);
        b.AddComponentParameter(4, "ChildContent", AreaOf(figure));
        b.CloseComponent();
    };

    // One figure of a role dashboard, in its cell. A press opens its area as the cell's press says;
    // Go to its screen is the figure's own way there.
    private RenderFragment FigureCell(DashboardCell cell, RoleFigure figure, DashboardPress? press) => b =>
    {
        b.OpenComponent<RolePageCard>(0);
        b.AddComponentParameter(1, "Role", (PersonalDashboard?)figure.Page);
        b.AddComponentParameter(2, "Figure", figure.Key);
        b.AddComponentParameter(3, "FigureLabel", DashboardCards.Find(cell.Card)?.Title ?? "");
        b.AddComponentParameter(4, "FigureWide", cell.Size != DashboardSize.Figure);
        // An open callback is added only for a press other than Nothing or Screen; a null press
        // adds none.
        if (press is { } p and not (DashboardPress.Nothing or DashboardPress.Screen))
            b.AddComponentParameter(5, "OnFigureOpen", EventCallback.Factory.Create(this, () => Pressed(cell.Card, figure, p)));
        b.CloseComponent();
    };

    /// <summary>
    /// Title of the role area whose page and opened area match the figure, or null when none does.
    /// </summary>
    private static string? AreaTitle(RoleFigure figure)
        => DashboardCards.RoleAreas.FirstOrDefault(
                a => a.PageArea == new RoleArea(figure.Page, figure.Opens))?.Title;

    /// <summary>
    /// Example: a cell 6 wide and 4 high reads "6 by 4 squares".
    /// </summary>
    private static RenderFragment Slot(DashboardCell cell) => b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dsb-ph dsb-slot");
        b.AddMarkupContent(2, "<span class=\"dsb-ph-t\">Empty box</span>\r\n            ");
        b.AddMarkupContent(3, "<span class=\"dsb-ph-l\">Press to choose its card.</span>\r\n            ");
        b.OpenElement(4, "span");
        b.AddAttribute(5, "class", "dsb-ph-s");
        b.AddContent(6, $"{cell.W} by {cell.H} squares");
        b.CloseElement();
        b.CloseElement();
    };
    /// <summary>
    /// Pressing a slot opens the Add sheet and remembers which slot to fill; any other card is
    /// marked as picked.
    /// </summary>
    private void Pick(string key)
    {
        if (DashboardPresets.IsSlot(key))
        {
            OpenSetting(Sheets.Add);
            _fillSlot = key;
            return;
        }

        _picked = key;
        Tour("card-picked");
    }

    /// <summary>
    /// The wording depends on whether a default is being set up.
    /// </summary>
    private RenderFragment Gone(DashboardCardDef def) => b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dsb-gone");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "dsb-ph-t");
        b.AddContent(4, def.Title);
        b.CloseElement();
        b.AddMarkupContent(5, "\r\n            ");
        b.OpenElement(6, "span");
        b.AddAttribute(7, "class", "dsb-ph-l");
        b.AddContent(8, DefaultFor is null
            ? "No longer available to you. Remove it, or it stays off your dashboard."
            : $"Not available to {DefaultFor}. Remove it, or it stays off their dashboard.");
        b.CloseElement();
        b.CloseElement();
    };

    /// <summary>
    /// The last line gives the size word or "Content card", followed by the press word when the
    /// cell has a press.
    /// </summary>
    private RenderFragment Placeholder(DashboardCardDef def, DashboardCell cell) => b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "dsb-ph");
        b.OpenElement(2, "span");
        b.AddAttribute(3, "class", "dsb-ph-t");
        b.AddContent(4, def.Title);
        b.CloseElement();
        b.AddMarkupContent(5, "\r\n            ");
        b.OpenElement(6, "span");
        b.AddAttribute(7, "class", "dsb-ph-l");
        b.AddContent(8, def.Line);
        b.CloseElement();
        b.AddMarkupContent(9, "\r\n            ");
        b.OpenElement(10, "span");
        b.AddAttribute(11, "class", "dsb-ph-s");
        b.AddContent(12, cell.ContentCard ? "Content card" : DashboardCards.SizeWord(cell.Size));
        b.AddContent(13, DashboardLayoutRules.Press(_layout, cell, Role) is { } p ? " · " + DashboardCards.PressWord(p) : "");
        b.CloseElement();
        b.CloseElement();
    };

    /// <summary>
    /// Fixed card ids are matched first, then cards with a Home, then the content card, a page area
    /// and a page figure, in that order; anything else renders nothing.
    /// </summary>
    private RenderFragment Body(DashboardCell cell, IReadOnlyList<DashboardCell> cells)
    {
        var size = cell.Size;
        // The press is worked out once and captured by the fragments below.
        var press = DashboardLayoutRules.Press(_layout, cell, Role);
        return cell.Card switch
        {
            "role-page" => b =>
            {
                b.OpenComponent<RolePageCard>(0);
                b.AddComponentParameter(1, "Role", Role);
                b.CloseComponent();
            },
            "my-dashboard" => b =>
            {
                b.OpenComponent<EvtaRel.UI.Profile.UserProfile>(0);
                b.AddComponentParameter(1, "OnDashboard", true);
                b.CloseComponent();
            },
            "to-do-list" => b =>
            {
                b.OpenComponent<ToDoListFigureCard>(0);
                b.AddComponentParameter(1, "Kinds", CardPrefs(cell.Card));
                b.AddComponentParameter(2, "Wide", size != DashboardSize.Figure);
                // A card that does nothing on press is a figure only, not a way to the To do list.
                b.AddComponentParameter(3, "Quiet", press == DashboardPress.Nothing);
                b.CloseComponent();
            },
            "to-do-list-list" => b =>
            {
                b.OpenComponent<ToDoListListCard>(0);
                b.AddComponentParameter(1, "Kinds", CardPrefs(cell.Card));
                b.CloseComponent();
            },
            "your-shift" => b => { b.OpenComponent<MyVisitCard>(0); b.CloseComponent(); },
            "reminders" => b => { b.OpenComponent<Reminders>(0); b.CloseComponent(); },
            "broadcasts" => b => { b.OpenComponent<BroadcastCards>(0); b.CloseComponent(); },
            "critical-incidents" => b => { b.OpenComponent<CriticalIncidents>(0); b.CloseComponent(); },
            _ when DashboardCards.Find(cell.Card) is { Home: not null } home => v =>
            {
                v.OpenComponent<AreaCard>(0);
                v.AddComponentParameter(1, "Card", home);
                v.AddComponentParameter(2, "Size", size);
                v.AddComponentParameter(3, "Scope", cell.Scope);
                v.AddComponentParameter(4, "Press", press);
                // Opening a level clears the side and beside views first.
                v.AddComponentParameter(5, "OnSide", EventCallback.Factory.Create<AreaLevel>(this, level => OpenLevel(cell.Card, level)));
                v.AddComponentParameter(6, "OnShift", EventCallback.Factory.Create<int>(this, OpenShiftAsync));
                v.AddComponentParameter(7, "Changed", _changed);
                v.CloseComponent();
            },
            _ when cell.ContentCard && Showing(cells) is { } area
                    && DashboardCards.Find(area.Card)?.PageFigure is { } page => AreaOf(page),
            _ when DashboardCards.Find(cell.Card)?.PageArea is { } area
                    => x =>
                    {
                        x.OpenComponent<RoleAreaCard>(0);
                        x.AddComponentParameter(1, "AreaId", area);
                        // The area shows popped unless the cell's press opens it as content.
                        x.AddComponentParameter(2, "Popped", press != DashboardPress.Content);
                        x.CloseComponent();
                    },
            _ when DashboardCards.Find(cell.Card)?.PageFigure is { } figure
                    => FigureCell(cell, figure, press),
            _ => x => { }
        };
    }

    private void OpenLevel(string card, AreaLevel level)
    {
        _side = null;
        _beside = null;
        _level = (card, level);
    }

    /// <summary>
    /// A row with a shift opens it; otherwise a page link navigates; a row with neither does
    /// nothing.
    /// </summary>
    private async Task LevelRow(AreaLevelRow row)
    {
        if (row.Shift is { } s) await OpenShiftAsync(s);
        else if (row.Opens is { } page) Nav.NavigateTo(page);
    }

    private void Screen(string to) => Nav.NavigateTo(to);
}
