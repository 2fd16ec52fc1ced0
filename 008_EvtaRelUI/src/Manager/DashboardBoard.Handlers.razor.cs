using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Dashboards;
using EvtaRel.UI.Components;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using System.Net.Http;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The dashboard: the person's tabs of cards, and the board for arranging them.
/// </summary>
public partial class DashboardBoard
{
    // the shift's screen needs the appointment centre, fetched once. A client, or a fetch that failed, has nothing to go by,
    // and the shift then opens on its own page.
    async Task OpenShiftAsync(int shift)
    {
        var key = "s" + shift;
        // Only a centre whose viewer is not a client is kept. A failed fetch or a client's centre
        // leaves the field null, so the next press asks again and, meanwhile, the shift opens on
        // its own page.
        if (_shiftCentre is null) { try { var a = await Api.GetAppointmentCentreAsync(); if (!a.Viewer.IsClient) { _shiftCentre = a; } } catch (Exception e) when (e is ApiException or HttpRequestException or TaskCanceledException) { } }
        if (_shiftCentre is null) { Nav.NavigateTo(RosterLinks.Shift(key)); return; }
        _shift = new VisitSlide(key);
        StateHasChanged();
    }

    /// <summary>
    /// What pressing a card does once it is not arranging. Naming the card is not enough: two cards may make one kind, so the
    /// figure it was pressed on goes with it.
    /// </summary>
    void Pressed(string card, RoleFigure figure, DashboardPress press)
    {
        // Both side views are cleared first so that at most one of them shows after any press.
        _beside = null;
        _side = null;
        switch (press)
        {
            case DashboardPress.Content: _showing = card; Rebuild(); break;
            case DashboardPress.Side: _side = figure; break;
            case DashboardPress.Beside: _beside = (card, figure); break;
            // Only when popping out is possible; otherwise the press falls to the default and
            // opens the area here. The default returns before StateHasChanged.
            case DashboardPress.Window when Popout.CanPopOut: Popout.OpenPage("/dashboard?area=" + Uri.EscapeDataString(figure.Opens), AreaTitle(figure) ?? "Dashboard"); break;
            default: OpenArea(figure); return;
        }
        StateHasChanged();
    }

    /// <summary>
    /// What a card with nothing to show says instead. Null is a card that says nothing of its own.
    /// </summary>
    static string? Empty(string card) => card switch
    {
        "your-shift" => "No shift to check in or out of now",
        "broadcasts" => "No broadcasts showing",
        "critical-incidents" => "No open critical incidents",
        _ => null,
    };

    /// <summary>Goes to the page the action opens; reminders open their panel instead while the dashboard is not alone.</summary>
    void Press(DashboardAction action)
    {
        // Only while the dashboard is not alone does the panel open. Alone, reminders go to their
        // route like any other action.
        if (!Alone && action.Id == "reminders") { ReminderPanel.SetPanel(true); return; }
        if (!Alone && action.Id == "new-reminder") { ReminderPanel.OpenNew(); return; }
        Nav.NavigateTo(action.Route);
    }

    RenderFragment HeaderButtons => __builder =>
    {
        // The secondary button renders before the main one. The sequence numbers are fixed so both
        // stay stable across renders.
        var second = Button(_layout.Second);
        if (second is not null)
        {
            __builder.OpenComponent<DsButtonControl>(0);
            __builder.AddComponentParameter(1, "Icon", second.Icon);
            __builder.AddComponentParameter(2, "Label", second.Label);
            __builder.AddComponentParameter(3, "OnClick", EventCallback.Factory.Create(this, () => second.Press()));
            __builder.CloseComponent();
        }
        var main = Button(_layout.Main);
        if (main is not null)
        {
            __builder.OpenComponent<DsButtonOutlinePrimary>(4);
            __builder.AddComponentParameter(5, "Icon", main.Icon);
            __builder.AddComponentParameter(6, "Label", main.Label);
            __builder.AddComponentParameter(7, "OnClick", EventCallback.Factory.Create(this, () => main.Press()));
            __builder.CloseComponent();
        }
    };

    /// <summary>What a header button is the day it shows: a tab opens that tab, and an action opens what the action opens.</summary>
    HeaderButton? Button(string? id)
    {
        var tabId = DashboardActions.TabOf(id);
        if (tabId is not null)
        {
            // while a given tab is open, a tab button stays off the row.
            if (_givenOpen is not null) { return null; }
            var tab = _tabs.Tabs.FirstOrDefault(t => t.Id == tabId);
            return tab is null ? null : new(tab.Name, "dashboard", () => PickTab(tab.Id));
        }
        var action = DashboardActions.Find(id);
        // An unknown action, or one the viewer may not use, shows no button.
        return action is null || !action.Allowed(Viewer) ? null : new(action.Label, action.Icon, () => Press(action));
    }

    /// <summary>Opens another tab; outside arranging, the address follows it in place of the current one.</summary>
    void PickTab(string id)
    {
        // Picking the open tab again does nothing, so what is open on it stays open.
        if (id == _tabId) { return; }
        _tabId = id;
        _sheet = Sheets.None;
        ShutWhatOpened();
        Rebuild();
        // The first tab has the bare address, so it is stored as null. replace keeps tab switches
        // out of the browser history.
        if (!_editing) { _appliedTab = id == _tabs.Tabs[0].Id ? null : id; Nav.NavigateTo(_appliedTab is null ? "/dashboard" : "/dashboard?tab=" + id, replace: true); }
    }

    /// <summary>Opens this tab in a window of its own.</summary>
    void PopOutTab() => Popout.OpenPage("/dashboard?tab=" + _tabId, _tab.Name);

    /// <param name="sheet">What opens in the drawer.</param>
    void OpenSetting(Sheets sheet)
    {
        // a box drawn for a card and never filled goes when another sheet opens.
        var drawn = _drawn;
        // The box is removed only if it is still in the layout; it may already have been filled or
        // removed.
        if (drawn is not null && _layout.Cells.Any(c => c.Card == drawn)) { Change(DashboardLayoutRules.Remove(_layout, drawn)); }
        _drawn = null;
        _pickArea = null;
        _fillSlot = null;
        _picked = null;
        _sheet = sheet;
        StateHasChanged();
        Tour($"open:{sheet}");
    }

    /// <summary>How many squares the page gives this window across, handed up by the canvas measuring it.</summary>
    void Measured(DsCardGrid.Measure measure)
    {
        // The count across is held to 1..24. A measure of 30 gives 24, and 0 gives 1.
        var fits = Math.Clamp(measure.Fits, 1, 24);
        if (fits == _fits && measure.FitSquare == _fitSquare) { return; }
        // Only a change in the count across lays the cards out again; a new square size alone is
        // just stored.
        var redraw = fits != _fits;
        _fits = fits;
        _fitSquare = measure.FitSquare;
        if (redraw) { Rebuild(); }
    }

    /// <summary>
    /// The square this window holds the dashboard at. Null on the measure that finds nothing to fit in, where there is no
    /// size to say.
    /// </summary>
    int? WindowSquare => _fitSquare > 0 ? DashboardLayoutRules.KeptSquare(_fitSquare) : null;
    /// <summary>
    /// A difference of one square is treated as the same size. Kept 40 against 41 does not differ;
    /// against 43 it does.
    /// </summary>
    bool SizeDiffers => _tabs.Square is { } kept && WindowSquare is { } mine && Math.Abs(kept - mine) > 1;

    /// <summary>
    /// The window size this dashboard is made for, in words, or null before the page is measured.
    /// </summary>
    string? SizeLine
    {
        get
        {
            if (_fitSquare <= 0) { return null; }
            // Reaching this branch means _fitSquare is above zero, so WindowSquare has a value.
            if (_tabs.Square is { } kept) { return SizeDiffers ? (kept > WindowSquare!.Value ? $"Made for a bigger window. This one holds {_fits} of its {24} squares across, so once you press {KeepWord} the cards move to fit." : "Made for a smaller window. In this one the space past the cards stays empty.") : "Made for this window size. A smaller window moves the cards under one another."; }
            return DefaultFor is null ? "Arrange your dashboard at the window size you usually use. It is made for that size when you press Done, and a smaller window moves the cards under one another." : "A default takes each person's own window size: a smaller window moves the cards under one another.";
        }
    }

    void DesignForWindow()
    {
        // the square this window holds the dashboard at.
        if (WindowSquare is { } square) { Tabs(_tabs with { Square = square }); }
    }

    /// <summary>The one place the tabs are changed, so the finding that one of them is wherever the person is goes with every change.</summary>
    void Tabs(DashboardTabs tabs, string? open = null)
    {
        _tabs = tabs;
        if (open is not null) { _tabId = open; }
        // If the open tab is no longer among the tabs, the first one opens. This relies on there
        // always being at least one tab.
        if (_tabs.Tabs.All(t => t.Id != _tabId)) { _tabId = _tabs.Tabs[0].Id; }
        Rebuild();
    }

    /// <summary>Makes a tab from the sheet's choice and opens it.</summary>
    void NewTab(DashboardTabRules.Start start)
    {
        var (tabs, fresh) = DashboardTabRules.Add(_tabs, start, _tab, Role, Client);
        Tabs(tabs, fresh);
        // The sheet closes after the switch so the new tab shows without it.
        _sheet = Sheets.None;
        Tour("tab-made");
    }

    /// <summary>Measures the rows the page fits and opens the choices for a new tab.</summary>
    async Task OpenNewTab()
    {
        // With no grid yet, 0 rows is passed on.
        _fitRows = _grid is null ? 0 : await _grid.FitRowsAsync();
        OpenSetting(Sheets.NewTab);
    }

    async Task NewPresetTab(DashboardPreset preset)
    {
        // With no grid yet, 0 is passed on.
        var across = _grid is null ? 0 : await _grid.FitRowsAsync();
        var (tabs, fresh) = DashboardTabRules.AddPreset(_tabs, preset, across);
        Tabs(tabs, fresh);
        _sheet = Sheets.None;
        Tour("tab-made");
    }

    /// <summary>A tab that holds the one card.</summary>
    void NewOneCardTab(string card)
    {
        var (tabs, fresh) = DashboardTabRules.AddOneCard(_tabs, card);
        Tabs(tabs, fresh);
        _sheet = Sheets.None;
        Tour("tab-made");
    }

    /// <summary>Deletes the open tab once it has been confirmed.</summary>
    void DeleteTab()
    {
        _confirmDelete = false;
        // Whatever sheet was open belonged to the deleted tab.
        _sheet = Sheets.None; // the tab goes with what was open on it
        Tabs(DashboardTabRules.Remove(_tabs, _tabId));
    }

    void Arrange()
    {
        if (Alone) { return; } // a dashboard one opens to see is not arranged: opening the app does not begin the work of making one

        // a given tab is not arranged: arranging opens the person's own first tab.
        if (_givenOpen is not null) { _tabId = _tabs.Tabs[0].Id; }
        // The snapshot Cancel and AskCancel go back to. It is taken after any switch away from a
        // given tab.
        _before = _tabs;
        _editing = true;
        _problem = null;
        _tourOnArrange = true;
        ShutWhatOpened();
        Rebuild();
        StateHasChanged();
    }

    /// <summary>Shuts a card's settings and tells the tour.</summary>
    void CloseSettings()
    {
        _picked = null;
        Tour("settings-closed");
    }

    /// <summary>Plays the guided tour again.</summary>
    async Task PlayTour()
    {
        _picked = null;
        _sheet = Sheets.None;
        // Any open settings and sheet are shut first so the tour's first step can be seen.
        if (_tour is not null) { await _tour.StartAsync(); }
    }

    /// <summary>The card the tour points at: the one just added, or any card.</summary>
    string TourCard => _tourCard is null ? ".dsb .dcg-cell" : ".dsb .dcg-cell[data-card='" + _tourCard + "']";

    /// <summary>Tells the tour what was just done, so a step waiting for it goes on.</summary>
    void Tour(string what)
    {
        // Not awaited, so a slow tour never holds up the change that was just made.
        if (_tour is not null) { _ = _tour.DidAsync(what); }
    }

    /// <summary>What the button that keeps the arranging is called.</summary>
    string KeepWord => DefaultFor is null ? "Done" : "Save default";

    /// <summary>The guided tour's steps, each on what it points at.</summary>
    IReadOnlyList<DsTour.Step> TourSteps =>
    [
        new(".dsb .dcg-grid",
            "Your cards",
            "This is your dashboard while you arrange it: its squares, and each card at its real size. This tour has you add a card, size it and make a tab. Anything you make is kept only if you press " + KeepWord + " at the top of the dashboard when you finish.",
            true, null, null, null
        ),

        new("[data-tour='add']",
            "Add a card",
            "Press Add a card.",
            false, $"open:{Sheets.Add}", null, null
        ),

        new(".dwrap[data-open='1'] > .drw",
            "Choose a card",
            "These are the cards you may see, from every part of Raldalio you work in. Use the row above them to show one part only. Press a card to put it on your dashboard.",
            false, "card-added", null, null
        ),

        new(TourCard,
            "Your new card",
            "It went in the first space it fits, at its smallest size. Press the card, without dragging it, to open its settings.",
            false, "card-picked", null, null
        ),

        new(".dsf",
            "The card's settings",
            "Shows names the size the card shows now. When pressed is what pressing the card does once you are not arranging, such as going to its screen. Remove from this tab takes it off. Press Done to close the settings.",
            false, "settings-closed", null, null
        ),

        new(TourCard,
            "Move it and size it",
            "Drag the card to move it, or drag its right edge, bottom edge or corner to make it bigger. It snaps to the squares. From the keyboard, the arrow keys move it, and with Shift they size it.",
            false, "card-placed", null, null
        ),

        new(TourCard,
            "Bigger shows more",
            "A card shows the most its shape has room for: a figure, then a summary with its line, then a list of its rows. Keep sizing it until it looks right, then press Next.",
            false, null, null, null
        ),

        new("[data-tour='header']",
            "The header",
            "Your own title and line at the top of this tab and the buttons beside them, or no header at all.",
            false, null, null, null
        ),

        new("[data-tour='fit']",
            "Fit the window or let it scroll",
            "Fit the window keeps every card in view with no scrolling. Let it scroll gives the dashboard rows of a set height, for more cards than the window holds.",
            false, null, null, null
        ),

        new("[data-tour='size']",
            "Made for your window",
            "The squares keep one size. Arrange your dashboard at the window size you usually use. In a smaller window the cards move under one another, and Design for this window size makes it for the window you are in now.",
            false, null, "[data-tour='size']", null
        ),

        new("[data-tour='new-tab']",
            "A new tab",
            "Tabs keep more than one dashboard, such as one for your team meetings. Press New tab.",
            false, $"open:{Sheets.NewTab}", "[data-tour='new-tab']", null
        ),

        new(".dwrap[data-open='1'] > .drw",
            "How it starts",
            "Blank is empty. A copy starts from this tab. A design lays out empty boxes: press a box and choose the card that goes in it. Press one to make the tab.",
            false, "tab-made", "[data-tour='new-tab']", null
        ),

        new(".dsb .dsb-tabs",
            "Your tabs",
            "Your new tab is in the row of tabs, open. Press a tab to go to it. This tab renames, moves, duplicates or deletes the tab you are on, and the first tab is where the Dashboard opens.",
            true, null, null, null
        ),

        new("[data-tour='done']",
            KeepWord + " or Cancel",
            KeepWord + ", lit here at the top of the dashboard, keeps everything, what you made in this tour as well. Cancel puts it all back as it was, and asks first. The Done on this card only ends the tour, and you carry on arranging. You can play this tour again from Tour.",
            false, null, null, null
        ),
    ];

    /// <summary>
    /// Every layout change goes through Tabs, so the open tab stays valid and the board is rebuilt.
    /// </summary>
    void Change(DashboardLayout layout) => Tabs(DashboardTabRules.Set(_tabs, _tabId, layout));

    /// <summary>What the to-do list card holds just now, or nothing while a default is being arranged.</summary>
    IReadOnlyList<ToDoListRow>? ToDoListRowsNow => DefaultFor is null ? ToDoListNow.Latest : null;

    /// <summary>Splits the role page, applied at once, and closes the card's settings.</summary>
    void SplitPage(PersonalDashboard page)
    {
        CloseSettings();
        // Settings are closed first, so the split is not shown with a card's settings still open.
        Change(DashboardLayoutRules.SplitRolePage(_layout, page));
    }

    void SetFit(bool fit) => Change(_layout with { Fit = fit });

    void Place(DsCardGrid.Placement at)
    {
        Change(DashboardLayoutRules.Place(_layout, at.Key, at.X, at.Y, at.Across, at.Down));
        Tour("card-placed");
    }

    void AddFromEmpty()
    {
        // Arranging starts first, so the Add drawer opens on the board.
        Arrange();
        OpenAdd();
    }

    /// <summary>Opens the drawer of cards to add.</summary>
    void OpenAdd() => OpenSetting(Sheets.Add);

    /// <summary>Cancel asks first only when there is something to lose.</summary>
    void AskCancel()
    {
        // When nothing changed since arranging began, Cancel runs without asking.
        if (DashboardTabRules.Same(_tabs, _before)) { Cancel(); return; }
        _picked = null;
        _sheet = Sheets.None;
        _confirmCancel = true;
    }

    /// <summary>Back to what the page showed before arranging.</summary>
    void Cancel()
    {
        _confirmCancel = false;
        // While a default is arranged, cancelling hands control back through Closed. The page
        // state is left as it is.
        if (DefaultFor is not null) { Closed.InvokeAsync(null); return; } // a default closes with nothing kept
        _editing = false;
        _sheet = Sheets.None;
        _problem = null;
        _picked = null;
        Tabs(_before);
    }

    /// <summary>
    /// Reset, after confirming: puts the dashboard back to the role's.
    /// </summary>
    async Task ResetAsync()
    {
        _confirmReset = false;
        _problem = null;
        try
        {
            await Api.ResetMyDashboardAsync();
            // asked for again, so that this page shows the dashboard it now falls back to.
            DashboardTabs? fallback = null;
            // A failed fetch here does not undo the reset, which has already gone through.
            try { fallback = await Api.GetMyDashboardAsync(); } catch (Exception e) when (e is ApiException or HttpRequestException or TaskCanceledException) { }
            _kept = false;
            _editing = false;
            _sheet = Sheets.None;
            // When the fetch failed, the given tabs already held stay.
            _given = fallback?.Given ?? _given;
            // An empty or failed fetch falls back to the built-in tabs for the role. "main" is
            // asked for, and Tabs drops to the first tab if there is no such id.
            Tabs(fallback is { Tabs.Count: > 0 } ? fallback : DashboardTabRules.BuiltIn(Role, Client), "main");
            _appliedTab = null;
            // Matches _appliedTab being null: the first tab's address, replacing the current
            // entry.
            Nav.NavigateTo("/dashboard", replace: true); // the first tab's page
        }
        catch (Exception e) { _problem = e.ToUserMessage(); }
    }

    void Drawn(DsCardGrid.Placement at)
    {
        // A layout holds at most 24 cells; a box drawn past that is ignored.
        if (_layout.Cells.Count >= 24) { return; }
        var n = 1;
        // Takes the lowest free number, not one past the highest. With drawn-1 and drawn-3
        // present, the new box is drawn-2.
        while (_layout.Cells.Any(c => c.Card == $"{DashboardPresets.SlotPrefix}drawn-{n}")) { n++; }
        // Runs after Change because OpenSetting clears _fillSlot and _drawn. Setting them
        // afterwards is what ties the open drawer to the new box.
        var slot = $"{DashboardPresets.SlotPrefix}drawn-{n}";
        Change(_layout with { Cells = [.. _layout.Cells, new(slot, DashboardSize.Small) { X = at.X, Y = at.Y, W = at.Across, H = at.Down }] });
        // OpenSetting also drops any earlier box still unfilled, so only one drawn box waits at a
        // time.
        OpenSetting(Sheets.Add);
        _fillSlot = slot;
        _drawn = slot;
    }

    /// <summary>Shuts the sheet; a drawn box the person never put a card in goes with it.</summary>
    void CloseSetting()
    {
        _sheet = Sheets.None;
        var drawn = _drawn;
        // Same rule as when another sheet opens: an unfilled drawn box does not outlive its
        // drawer.
        if (drawn is not null && _layout.Cells.Any(c => c.Card == drawn)) { Change(DashboardLayoutRules.Remove(_layout, drawn)); }
        _drawn = null;
        _fillSlot = null;
    }

    void RemoveSlot(string slot)
    {
        _drawn = null;
        _fillSlot = null;
        _sheet = Sheets.None;
        // The slot's drawer state is cleared whether or not the slot was the drawn one.
        Change(DashboardLayoutRules.Remove(_layout, slot));
    }

    void RemoveCard(string card)
    {
        // The removed card's settings are shut along with it.
        _picked = null;
        Change(DashboardLayoutRules.Remove(_layout, card));
    }
}
