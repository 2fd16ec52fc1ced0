/*
 * Renders a side panel beside an appointment roster for one person, either as a narrow rail or at
 * full width. It has tabs for hours, routines, cost and sharing, and each tab appears only when it
 * has something to show. Parameters decide which tabs exist and whether the roster's width forces
 * the rail. User actions toggle the fold and overlay state and queue a focus request in _focus.
 * After each render, OnAfterRenderAsync reports width changes through OnWide, asks a lazily
 * imported JS module to hold keyboard focus inside the overlay, and then carries out the queued
 * focus move, while child views report back through callbacks that hide empty tabs.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Appointments.Own;
using EvtaRel.UI.Appointments.Panel;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

// The appointment centre's one side panel, stood on every face. The client
// keeps their own tab set; a person with no tabs to their name wears no panel
// or earns one al lonely tab - the panel is for a pane of glass, never for
// saying there is nothing.
public class RosterSidePanel : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Read without a null check in StaffSharingOn and Day, so it must be set.
    /// </summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = default!;

    /// <summary>
    /// Used only to detect a change of subject when Person is null; Person.Id takes precedence over
    /// it.
    /// </summary>
    [Parameter] public int? PersonId { get; set; }

    [Parameter] public bool IsClient { get; set; }

    /// <summary>
    /// Day falls back to this date when Anchor is unset.
    /// </summary>
    [Parameter] public DateTime From { get; set; }

    [Parameter] public DateTime To { get; set; }

    /// <summary>
    /// Passed unchanged to every child view the panel draws.
    /// </summary>
    [Parameter] public int Version { get; set; }

    // Faces that named the person already take them here, so the strip is not
    // asked twice over. Null when a face has no name to take (Limbo).
    [Parameter] public ApptPersonDto? Person { get; set; }

    /// <summary>
    /// Together with a non-null OpenOn, makes Routines rather than Hours the default tab.
    /// </summary>
    [Parameter] public bool ClientRoster { get; set; }

    /// <summary>
    /// Preferred source for Day; the default DateTime counts as unset.
    /// </summary>
    [Parameter] public DateTime Anchor { get; set; }

    /// <summary>
    /// Passed to RoutinesView, and on a client roster a non-null value makes Routines the fallback
    /// tab.
    /// </summary>
    [Parameter] public DateTime? OpenOn { get; set; }

    [Parameter] public int OpenAsk { get; set; }

    /// <summary>
    /// Width of the roster in pixels, compared against ForcedRailBelowPx by Forced.
    /// </summary>
    [Parameter] public double RosterPx { get; set; }

    /// <summary>
    /// Initial fold state; when true it also stops a change of person from unfolding the panel.
    /// </summary>
    [Parameter] public bool StartFolded { get; set; }

    /// <summary>
    /// Raised after a render whenever ShownWide has changed, with its new value.
    /// </summary>
    [Parameter] public EventCallback<bool> OnWide { get; set; }

    /// <summary>
    /// Supplies the flags behind the Cost tab and the client Sharing tab, and the Owner flag of the
    /// cost view.
    /// </summary>
    [Parameter] public ApptOwnRosterDto? OwnRoster { get; set; }

    /// <summary>
    /// Receives an OwnInvoiceSlide carrying the invoice id that the cost view reports.
    /// </summary>
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>
    /// One of the conditions for the staff Sharing tab.
    /// </summary>
    [Parameter] public bool MyRoster { get; set; }

    // A viewer too narrow to lose the roster sets the panel over it, so the
    // roster keeps its own full width.
    public const double ForcedRailBelowPx = 1150;

    /// <summary>
    /// Example: RosterPx 1000 gives true, while 1150, 1400 and 0 all give false, so a width of zero
    /// or less never forces the rail.
    /// </summary>
    private bool Forced => RosterPx > 0 && RosterPx < ForcedRailBelowPx;

    /// <summary>
    /// The rail form is used when forced or when the user folded the panel; a forced rail can still
    /// show the full body as an overlay (Over).
    /// </summary>
    private bool Rail => Forced || _folded;

    /// <summary>
    /// _over can only stay true while forced, because OnParametersSet clears it whenever Forced
    /// changes.
    /// </summary>
    private bool Over => Forced && _over;

    // Whether the panel is drawn now, and so whether to say so.
    private bool ShownWide => Person != null && AnyTab && !Rail;

    /// <summary>
    /// Requires all four conditions: a client person, a non-null OwnRoster, its Has flag set, and
    /// OwnRosterRules.SeesWeekCost allowing the roster's Reach.
    /// </summary>
    private bool CostOn { get { var o = OwnRoster; return Person is { IsClient: true } && o != null && o.Has && OwnRosterRules.SeesWeekCost(o.Reach); } }

    /// <summary>
    /// Client sharing depends on OwnRoster.Manages alone and needs no viewer rights from Centre.
    /// </summary>
    private bool ClientSharingOn => Person is { IsClient: true } && OwnRoster is { Manages: true };

    /// <summary>
    /// Offered only on the viewer's own roster: the person must be staff, MyRoster must be set, the
    /// viewer must be allowed to share, and the person's Id must equal the viewer's UserId.
    /// </summary>
    private bool StaffSharingOn =>
        Person is { IsClient: false } && MyRoster && Centre.Viewer.CanShareRoster && Person.Id == Centre.Viewer.UserId;

    private bool SharingOn => ClientSharingOn || StaffSharingOn;

    // A tab is where someone has something to read - never a tabbed panel with
    // nothing under one of them, and never a panel at all with none.
    private bool AnyTab => HoursOn || RoutinesOn || CostOn || SharingOn;

    /// <summary>
    /// Turns false once the hours view reports it has nothing, and stays false until the subject
    /// changes.
    /// </summary>
    private bool HoursOn => Person is { HoursShown: true } && !_hoursAbsent;

    /// <summary>
    /// Routines exist only for clients.
    /// </summary>
    private bool RoutinesOn => Person is { IsClient: true, RoutinesShown: true } && !_routinesAbsent;

    /// <summary>
    /// Example: with Anchor unset and From at 9:30 on some day, Day is that day at midnight; with
    /// both unset it falls back to the date of Centre.Now.
    /// </summary>
    private DateTime Day => Anchor != default ? Anchor.Date : From != default ? From.Date : Centre.Now.Date;

    // Which of the tabs is open, by what the viewer may read. A tab that no
    // longer reaches the viewer falls to one that still does.
    private SideTab Tab
    {
        get
        {
            // With no choice made yet, a client roster opened on a date starts on Routines, and
            // otherwise on Hours.
            var fallback = OpenOn != null && ClientRoster ? SideTab.Routines : SideTab.Hours;
            var tab = _tab ?? fallback;
            // Cost and Sharing are checked first because they can fall back to the fallback tab,
            // which the Hours and Routines checks below then correct if it is off.
            if (tab == SideTab.Cost && !CostOn)
            {
                tab = fallback;
            }
            if (tab == SideTab.Sharing && !SharingOn)
            {
                tab = CostOn ? SideTab.Cost : fallback;
            }
            // Example: _tab is Cost, CostOn is false and the fallback is Hours; if HoursOn is also
            // false and RoutinesOn is true, the result is Routines. When no tab is on at all the
            // result is Hours, but then AnyTab is false and nothing renders.
            if (tab == SideTab.Hours && !HoursOn)
            {
                return RoutinesOn ? SideTab.Routines : CostOn ? SideTab.Cost : SharingOn ? SideTab.Sharing : SideTab.Hours;
            }
            // Mirrors the Hours case but prefers Hours first.
            if (tab == SideTab.Routines && !RoutinesOn)
            {
                return HoursOn ? SideTab.Hours : CostOn ? SideTab.Cost : SharingOn ? SideTab.Sharing : SideTab.Routines;
            }
            return tab;
        }
    }

    /// <summary>
    /// Tooltip for the rail's fold control; in forced mode Fold opens the overlay rather than
    /// unfolding, so the wording says the panel opens over the roster.
    /// </summary>
    private string RailTip => Forced ? "Open the full panel over the roster" : "Open the panel";

    /// <summary>
    /// In forced mode the full body is the overlay, so its control closes it rather than folding
    /// it.
    /// </summary>
    private string FullTip => Forced ? "Close the panel" : "Fold the panel";

    protected override void OnInitialized()
    {
        // StartFolded is applied here only once; after that it matters only to the subject-change
        // rule in OnParametersSet.
        _folded = StartFolded;
    }

    protected override void OnParametersSet()
    {
        // Person's Id wins over PersonId, so a face that passes both is keyed on the Person it
        // shows.
        var subject = Person?.Id ?? PersonId;
        if (subject != _subject)
        {
            // The first subject keeps the initial fold state; switching to another person reopens
            // a folded panel unless StartFolded is set.
            if (_subject != null && !StartFolded)
            {
                _folded = false;
            }
            _subject = subject;
            // The absence flags and the routines count belong to the previous person, so they are
            // cleared here; otherwise the new person's tabs would stay hidden.
            _hoursAbsent = _routinesAbsent = false;
            _notCovered = 0;
        }

        if (Forced != _wasForced)
        {
            // lost is true if the overlay was open, or if the form last drawn differs from the
            // Rail the new width implies. Example: drawn wide (_railDrawn false), the roster
            // narrows to 1000px, Rail becomes true, and the next render queues FoldIfLost.
            var lost = _over || (_railDrawn is bool drawn && drawn != Rail);
            _wasForced = Forced;
            if (lost)
            {
                _focus = FocusTo.FoldIfLost;
            }
            // Any change of the forcing state closes the overlay, so a roster that widens past the
            // limit goes back to the normal panel.
            _over = false;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // The import starts on first render so later calls find it cached. Failures, including
            // a lost circuit, are swallowed, and ModuleAsync tries again on its next call.
            try
            {
                await ModuleAsync();
            }
            catch (JSException)
            {
            }
            catch (JSDisconnectedException)
            {
            }
        }

        // Recorded after the draw so OnParametersSet can compare the next Rail with what was
        // actually shown; null when BuildRenderTree drew nothing.
        _railDrawn = Person != null && AnyTab ? Rail : null;

        // Sent only on change, so repeated renders do not repeat the callback; the first render
        // always sends because _wideSent starts null.
        if (_wideSent != ShownWide)
        {
            _wideSent = ShownWide;
            await OnWide.InvokeAsync(ShownWide);
        }

        // Called after every render, but returns at once unless the overlay target has changed.
        await HoldTabAsync();

        if (_focus == FocusTo.None)
        {
            return;
        }

        // The request is copied and cleared before any await, so a render that runs during the JS
        // calls does not carry it out a second time.
        var focus = _focus;
        _focus = FocusTo.None;
        try
        {
            if (focus == FocusTo.FoldIfLost)
            {
                // FoldIfLost moves focus only when the module's focusLost returns true, so a width
                // change leaves alone focus that is still in place.
                if (await (await ModuleAsync()).InvokeAsync<bool>("focusLost"))
                {
                    await FocusFoldAsync();
                }
            }
            else if (focus == FocusTo.RoutinesTab && RoutinesOn)
            {
                // The true argument asks the browser not to scroll the element into view.
                await _routinesTab.FocusAsync(true);
            }
            else
            {
                await FocusFoldAsync();
            }
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
        catch (InvalidOperationException)
        {
        }
    }

    // Held while the tray overlays the pane of glass, so keyboard focus cannot
    // strand behind it. Fork only while the tray is over, and against the element
    // it was forked from, so a render that changes nothing here forks nothing.
    private string? _heldId;
    /// <summary>
    /// Cached import of Script; stays null until an import succeeds.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// JS handle returned by holdTab for the overlay named in _heldId; released before it is
    /// replaced and on disposal.
    /// </summary>
    private IJSObjectReference? _hold;

    private async Task HoldTabAsync()
    {
        // Read and decided in the one callback, so a second render cannot forge
        // a second seat from the same stale read of _heldId.
        var want = Over ? _layer.Id : null;
        // An unchanged target means the current hold, or the lack of one, is already correct.
        if (want == _heldId)
        {
            return;
        }

        // Set before any await so that a call running during the awaits below sees the new target.
        _heldId = want;
        // The old handle is taken out of _hold before awaiting, so only this call releases it and
        // DisposeAsync cannot release it a second time.
        var seated = _hold;
        _hold = null;
        try
        {
            if (seated != null)
            {
                await ReleaseAsync(seated);
            }

            if (want == null)
            {
                return;
            }

            var forged = await (await ModuleAsync()).InvokeAsync<IJSObjectReference>("holdTab", _layer);
            // If another call changed _heldId during the holdTab await, this handle is for a stale
            // target and is released instead of kept.
            if (_heldId == want)
            {
                _hold = forged;
                return;
            }

            if (forged != null)
            {
                await ReleaseAsync(forged);
            }
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
        catch (InvalidOperationException)
        {
        }
    }

    private async ValueTask<IJSObjectReference> ModuleAsync()
    {
        // ??= assigns only after the await completes, so a failed import leaves _module null and
        // the next call imports again.
        return _module ??= await Js.InvokeAsync<IJSObjectReference>("import", Script);
    }

    private static async Task ReleaseAsync(IJSObjectReference hold)
    {
        // The JS side is told to undo the hold before the .NET reference to it is released.
        await hold.InvokeVoidAsync("dispose");
        await hold.DisposeAsync();
    }

    /// <summary>
    /// Releases the hold and then the module, swallowing JS failures such as a disconnected circuit
    /// during teardown.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        try
        {
            var hold = _hold;
            if (hold != null)
            {
                _hold = null;
                await ReleaseAsync(hold);
            }
            if (_module != null)
            {
                await _module.DisposeAsync();
            }
        }
        catch (JSException)
        {
        }
        catch (JSDisconnectedException)
        {
        }
    }

    private async Task FocusFoldAsync()
    {
        // The overlay counts as wide because it shows the full body even though Rail is true.
        var wide = !Rail || Over;
        // Staff with sharing have a tab strip whose fold button is _tabFold.
        if (wide && StaffSharingOn)
        {
            await _tabFold.FocusAsync(true);
        }
        else if (Person is not { IsClient: true })
        {
            // Other staff views carry their fold control inside StaffHoursView, so the call goes
            // to the instance that matches the drawn form; nothing happens if that reference was
            // never captured.
            var staff = wide ? _fullStaff : _railStaff;
            if (staff != null)
            {
                await staff.FocusFoldAsync();
            }
        }
        else if (wide)
        {
            // Clients at full width always have the tab strip's fold button.
            await _tabFold.FocusAsync(true);
        }
        else if (HoursOn && _railFunded != null)
        {
            // A client rail with hours is a FundedHoursView; without hours it is the HoursHead
            // built in RailBody.
            await _railFunded.FocusFoldAsync();
        }
        else if (_railHead != null)
        {
            await _railHead.FocusFoldAsync();
        }
    }

    private void Fold()
    {
        // When forced, the rail cannot unfold, so fold means opening or closing the overlay
        // instead. Otherwise it toggles _folded, which is kept for when the width recovers.
        if (Forced)
        {
            _over = !_over;
        }
        else
        {
            _folded = !_folded;
        }
        // Focus returns to the fold control of whichever form the next render draws.
        _focus = FocusTo.Fold;
    }

    // Down with the overlay, back to where the panel was.
    private void OverKey(KeyboardEventArgs e)
    {
        // Acts only on Escape and only while the overlay is up; other keys are ignored here.
        if (e.Key != "Escape" || !Over)
        {
            return;
        }
        _over = false;
        _focus = FocusTo.Fold;
    }

    // The routines week out of the Today card. A window too narrow to spare the
    // roster opens the panel over it.
    private void OpenRoutines()
    {
        // Selecting the tab first means the Tab getter opens on Routines as soon as the full body
        // appears.
        _tab = SideTab.Routines;
        if (Forced)
        {
            _over = true;
        }
        else
        {
            _folded = false;
        }
        _focus = FocusTo.RoutinesTab;
    }

    /// <summary>
    /// The choice is kept even if the tab later disappears; the Tab getter maps it to one that is
    /// available.
    /// </summary>
    private void PickTab(SideTab tab) => _tab = tab;

    /// <summary>
    /// Raised by an hours view that has nothing to show; hides Hours for this subject.
    /// </summary>
    private void HoursAbsent() => _hoursAbsent = true;

    private void RoutinesAbsent() => _routinesAbsent = true;

    /// <summary>
    /// Shown as a badge and in the tab's tooltip and label when it is above zero.
    /// </summary>
    private void RoutinesCount(int n) => _notCovered = n;

    /// <summary>
    /// Sequence numbers are fixed constants, unique across this method and its fragments, so
    /// Blazor's diff can match elements between renders; new markup needs numbers of its own.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var person = Person;
        // No person or no tab means no markup at all rather than an empty panel.
        if (person == null || !AnyTab)
        {
            return;
        }

        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "hp");
        builder.AddAttribute(2, "data-tour", "roster-panel");
        builder.AddAttribute(3, "data-c", Rail ? "rail" : "wide");
        builder.AddAttribute(4, "aria-label", "Side panel");
        // While the overlay is up the panel beneath it is made inert; Blazor writes a boolean
        // attribute only when its value is true.
        builder.AddAttribute(5, "inert", Over);
        if (Rail)
        {
            builder.AddContent(6, RailBody(person));
        }
        else
        {
            builder.AddContent(7, FullBody(person));
        }
        builder.CloseElement();

        // The overlay is a second aside holding the full body, drawn after the rail; its element
        // is captured in _layer for HoldTabAsync.
        if (Over)
        {
            builder.OpenElement(8, "aside");
            builder.AddAttribute(9, "class", "hp");
            builder.AddAttribute(10, "data-c", "wide");
            builder.AddAttribute(11, "data-ov", "1");
            builder.AddAttribute(12, "aria-label", "Side panel");
            builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OverKey));
            builder.AddElementReferenceCapture(14, element => _layer = element);
            builder.AddContent(15, FullBody(person));
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Builds one of three shapes: clients get a tab strip with up to four tabs, staff with sharing
    /// get Hours and Sharing tabs, and other staff get a bare StaffHoursView that carries its own
    /// fold control.
    /// </summary>
    private RenderFragment FullBody(ApptPersonDto p) => builder =>
    {
        if (p.IsClient)
        {
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "sdt");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "hp-tabs");
            builder.AddAttribute(20, "role", "tablist");
            builder.AddAttribute(21, "aria-label", "Side panel");
            if (HoursOn)
            {
                builder.OpenElement(22, "button");
                builder.AddAttribute(23, "type", "button");
                builder.AddAttribute(24, "role", "tab");
                // _id prefixes every tab and panel id, so the aria-controls and aria-labelledby
                // pairs stay unique when several panels are on one page.
                builder.AddAttribute(25, "id", _id + "-th");
                builder.AddAttribute(26, "aria-controls", _id + "-ph");
                builder.AddAttribute(27, "aria-selected", Tab == SideTab.Hours ? "true" : "false");
                // Only the selected tab is in the tab order with tabindex 0; every other tab gets
                // -1.
                builder.AddAttribute(28, "tabindex", Tab == SideTab.Hours ? 0 : -1);
                builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickTab(SideTab.Hours)));
                builder.AddContent(30, "Hours");
                builder.CloseElement();
            }
            if (RoutinesOn)
            {
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "type", "button");
                builder.AddAttribute(33, "role", "tab");
                builder.AddAttribute(34, "id", _id + "-tr");
                builder.AddAttribute(35, "aria-controls", _id + "-pr");
                builder.AddAttribute(36, "aria-selected", Tab == SideTab.Routines ? "true" : "false");
                builder.AddAttribute(37, "tabindex", Tab == SideTab.Routines ? 0 : -1);
                builder.AddAttribute(38, "title", PanelRoutines.CountTip(_notCovered));
                // A null value makes Blazor omit the attribute, so the count is added to the label
                // only when something is not covered.
                builder.AddAttribute(39, "aria-label", _notCovered > 0 ? "Routines, " + PanelRoutines.CountTip(_notCovered) : null);
                builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickTab(SideTab.Routines)));
                builder.AddElementReferenceCapture(41, element => _routinesTab = element);
                builder.AddContent(42, "Routines");
                if (_notCovered > 0)
                {
                    builder.OpenElement(43, "span");
                    builder.AddAttribute(44, "class", "hp-n");
                    builder.AddAttribute(45, "aria-hidden", "true");
                    builder.AddContent(46, _notCovered);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            if (CostOn)
            {
                builder.OpenElement(47, "button");
                builder.AddAttribute(48, "type", "button");
                builder.AddAttribute(49, "role", "tab");
                builder.AddAttribute(50, "id", _id + "-tc");
                builder.AddAttribute(51, "aria-controls", _id + "-pc");
                builder.AddAttribute(52, "aria-selected", Tab == SideTab.Cost ? "true" : "false");
                builder.AddAttribute(53, "tabindex", Tab == SideTab.Cost ? 0 : -1);
                builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickTab(SideTab.Cost)));
                builder.AddContent(55, "Cost");
                builder.CloseElement();
            }
            if (SharingOn)
            {
                builder.OpenElement(56, "button");
                builder.AddAttribute(57, "type", "button");
                builder.AddAttribute(58, "role", "tab");
                builder.AddAttribute(59, "id", _id + "-ts");
                builder.AddAttribute(60, "aria-controls", _id + "-ps");
                builder.AddAttribute(61, "aria-selected", Tab == SideTab.Sharing ? "true" : "false");
                builder.AddAttribute(62, "tabindex", Tab == SideTab.Sharing ? 0 : -1);
                builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickTab(SideTab.Sharing)));
                builder.AddContent(64, "Sharing");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(65, "\n");
            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "type", "button");
            builder.AddAttribute(68, "class", "hp-fold");
            builder.AddAttribute(69, "aria-label", FullTip);
            builder.AddAttribute(70, "title", FullTip);
            builder.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Fold));
            // _tabFold is captured here and in the staff-sharing strip; FocusFoldAsync uses it for
            // every wide form that has a tab strip.
            builder.AddElementReferenceCapture(72, element => _tabFold = element);
            builder.AddMarkupContent(73, "›");
            builder.CloseElement();
            builder.CloseElement();

            if (HoursOn)
            {
                builder.OpenElement(74, "div");
                builder.AddAttribute(75, "class", "hp-tp");
                builder.AddAttribute(76, "role", "tabpanel");
                builder.AddAttribute(77, "id", _id + "-ph");
                builder.AddAttribute(78, "aria-labelledby", _id + "-th");
                // The Hours and Routines panels stay rendered and are only hidden when not
                // selected, so their views stay alive and can still raise OnAbsent and OnCount.
                // Cost and Sharing below are rendered only while selected.
                builder.AddAttribute(79, "hidden", Tab != SideTab.Hours);
                builder.OpenComponent<FundedHoursView>(80);
                builder.AddComponentParameter(81, "Centre", Centre);
                builder.AddComponentParameter(82, "ClientId", p.Id);
                builder.AddComponentParameter(83, "Name", p.Name);
                builder.AddComponentParameter(84, "Anchor", Day);
                builder.AddComponentParameter(85, "Size", HoursSize.Panel);
                builder.AddComponentParameter(86, "Version", Version);
                builder.AddComponentParameter(87, "OnAbsent", EventCallback.Factory.Create(this, HoursAbsent));
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (RoutinesOn)
            {
                builder.OpenElement(88, "div");
                builder.AddAttribute(89, "class", "hp-tp");
                builder.AddAttribute(90, "role", "tabpanel");
                builder.AddAttribute(91, "id", _id + "-pr");
                builder.AddAttribute(92, "aria-labelledby", _id + "-tr");
                builder.AddAttribute(93, "hidden", Tab != SideTab.Routines);
                builder.OpenComponent<RoutinesView>(94);
                builder.AddComponentParameter(95, "Centre", Centre);
                builder.AddComponentParameter(96, "ClientId", p.Id);
                builder.AddComponentParameter(97, "Name", p.Name);
                builder.AddComponentParameter(98, "Anchor", Day);
                builder.AddComponentParameter(99, "OpenOn", OpenOn);
                builder.AddComponentParameter(100, "OpenAsk", OpenAsk);
                builder.AddComponentParameter(101, "Version", Version);
                builder.AddComponentParameter(102, "OnCount", EventCallback.Factory.Create<int>(this, RoutinesCount));
                builder.AddComponentParameter(103, "OnAbsent", EventCallback.Factory.Create(this, RoutinesAbsent));
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (CostOn && Tab == SideTab.Cost)
            {
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "hp-tp");
                builder.AddAttribute(106, "role", "tabpanel");
                builder.AddAttribute(107, "id", _id + "-pc");
                builder.AddAttribute(108, "aria-labelledby", _id + "-tc");
                builder.OpenComponent<OwnCostView>(109);
                builder.AddComponentParameter(110, "ClientId", p.Id);
                builder.AddComponentParameter(111, "Anchor", Day);
                // Owner falls back to false when OwnRoster is null.
                builder.AddComponentParameter(112, "Owner", OwnRoster?.DecidesInvoices ?? false);
                builder.AddComponentParameter(113, "Version", Version);
                // The invoice id from the cost view is wrapped in an OwnInvoiceSlide and passed up
                // through OnSlide.
                builder.AddComponentParameter(114, "OnInvoice", EventCallback.Factory.Create<int>(this, id => OnSlide.InvokeAsync(new OwnInvoiceSlide(id))));
                builder.CloseComponent();
                builder.CloseElement();
            }
            if (SharingOn && Tab == SideTab.Sharing)
            {
                builder.OpenElement(115, "div");
                builder.AddAttribute(116, "class", "hp-tp");
                builder.AddAttribute(117, "role", "tabpanel");
                builder.AddAttribute(118, "id", _id + "-ps");
                builder.AddAttribute(119, "aria-labelledby", _id + "-ts");
                builder.OpenComponent<OwnSharingView>(120);
                builder.AddComponentParameter(121, "ClientId", p.Id);
                builder.AddComponentParameter(122, "Version", Version);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else if (StaffSharingOn)
        {
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "sdt");
            builder.OpenElement(125, "div");
            builder.AddAttribute(126, "class", "hp-tabs");
            builder.AddAttribute(127, "role", "tablist");
            builder.AddAttribute(128, "aria-label", "Hours and sharing");
            if (HoursOn)
            {
                builder.OpenElement(129, "button");
                builder.AddAttribute(130, "type", "button");
                builder.AddAttribute(131, "role", "tab");
                builder.AddAttribute(132, "id", _id + "-th");
                builder.AddAttribute(133, "aria-controls", _id + "-ph");
                builder.AddAttribute(134, "aria-selected", Tab == SideTab.Hours ? "true" : "false");
                builder.AddAttribute(135, "tabindex", Tab == SideTab.Hours ? 0 : -1);
                builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickTab(SideTab.Hours)));
                builder.AddContent(137, "Hours");
                builder.CloseElement();
            }
            // The Sharing tab is always present in this branch because StaffSharingOn already
            // holds here.
            builder.OpenElement(138, "button");
            builder.AddAttribute(139, "type", "button");
            builder.AddAttribute(140, "role", "tab");
            builder.AddAttribute(141, "id", _id + "-ts");
            builder.AddAttribute(142, "aria-controls", _id + "-ps");
            builder.AddAttribute(143, "aria-selected", Tab == SideTab.Sharing ? "true" : "false");
            builder.AddAttribute(144, "tabindex", Tab == SideTab.Sharing ? 0 : -1);
            builder.AddAttribute(145, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickTab(SideTab.Sharing)));
            builder.AddContent(146, "Sharing");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(147, "\n");
            builder.OpenElement(148, "button");
            builder.AddAttribute(149, "type", "button");
            builder.AddAttribute(150, "class", "hp-fold");
            builder.AddAttribute(151, "aria-label", FullTip);
            builder.AddAttribute(152, "title", FullTip);
            builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Fold));
            builder.AddElementReferenceCapture(154, element => _tabFold = element);
            builder.AddMarkupContent(155, "›");
            builder.CloseElement();
            builder.CloseElement();

            if (HoursOn)
            {
                builder.OpenElement(156, "div");
                builder.AddAttribute(157, "class", "hp-tp");
                builder.AddAttribute(158, "role", "tabpanel");
                builder.AddAttribute(159, "id", _id + "-ph");
                builder.AddAttribute(160, "aria-labelledby", _id + "-th");
                builder.AddAttribute(161, "hidden", Tab != SideTab.Hours);
                builder.OpenComponent<StaffHoursView>(162);
                builder.AddComponentParameter(163, "Centre", Centre);
                builder.AddComponentParameter(164, "PersonId", p.Id);
                builder.AddComponentParameter(165, "Name", p.Name);
                builder.AddComponentParameter(166, "Anchor", Day);
                builder.AddComponentParameter(167, "Size", HoursSize.Panel);
                builder.AddComponentParameter(168, "Version", Version);
                builder.AddComponentParameter(169, "OnAbsent", EventCallback.Factory.Create(this, HoursAbsent));
                builder.CloseComponent();
                builder.CloseElement();
            }
            // Rendered only while selected, unlike the Hours panel above it.
            if (Tab == SideTab.Sharing)
            {
                builder.OpenElement(170, "div");
                builder.AddAttribute(171, "class", "hp-tp");
                builder.AddAttribute(172, "role", "tabpanel");
                builder.AddAttribute(173, "id", _id + "-ps");
                builder.AddAttribute(174, "aria-labelledby", _id + "-ts");
                builder.OpenComponent<RosterSharingView>(175);
                builder.AddComponentParameter(176, "Version", Version);
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        else
        {
            // Without a tab strip this view owns the fold button, and its captured reference lets
            // FocusFoldAsync reach that button.
            builder.OpenComponent<StaffHoursView>(177);
            builder.AddComponentParameter(178, "Centre", Centre);
            builder.AddComponentParameter(179, "PersonId", p.Id);
            builder.AddComponentParameter(180, "Name", p.Name);
            builder.AddComponentParameter(181, "Anchor", Day);
            builder.AddComponentParameter(182, "Size", HoursSize.Panel);
            builder.AddComponentParameter(183, "Version", Version);
            builder.AddComponentParameter(184, "OnFold", EventCallback.Factory.Create(this, Fold));
            builder.AddComponentParameter(185, "FoldTip", FullTip);
            builder.AddComponentParameter(186, "OnAbsent", EventCallback.Factory.Create(this, HoursAbsent));
            builder.AddComponentReferenceCapture(187, view => _fullStaff = (StaffHoursView)view);
            builder.CloseComponent();
        }
    };

    /// <summary>
    /// Picks the rail content: staff get the rail StaffHoursView, clients with hours get the rail
    /// FundedHoursView, and clients without hours get a bare head plus the Today card.
    /// </summary>
    private RenderFragment RailBody(ApptPersonDto p) => builder =>
    {
        if (!p.IsClient)
        {
            builder.OpenComponent<StaffHoursView>(188);
            builder.AddComponentParameter(189, "Centre", Centre);
            builder.AddComponentParameter(190, "PersonId", p.Id);
            builder.AddComponentParameter(191, "Name", p.Name);
            builder.AddComponentParameter(192, "Anchor", Day);
            builder.AddComponentParameter(193, "Size", HoursSize.Rail);
            builder.AddComponentParameter(194, "Version", Version);
            builder.AddComponentParameter(195, "OnFold", EventCallback.Factory.Create(this, Fold));
            builder.AddComponentParameter(196, "FoldTip", RailTip);
            builder.AddComponentParameter(197, "OnAbsent", EventCallback.Factory.Create(this, HoursAbsent));
            builder.AddComponentReferenceCapture(198, view => _railStaff = (StaffHoursView)view);
            builder.CloseComponent();
            return;
        }

        if (HoursOn)
        {
            builder.OpenComponent<FundedHoursView>(199);
            builder.AddComponentParameter(200, "Centre", Centre);
            builder.AddComponentParameter(201, "ClientId", p.Id);
            builder.AddComponentParameter(202, "Name", p.Name);
            builder.AddComponentParameter(203, "Anchor", Day);
            builder.AddComponentParameter(204, "Size", HoursSize.Rail);
            builder.AddComponentParameter(205, "Version", Version);
            builder.AddComponentParameter(206, "OnFold", EventCallback.Factory.Create(this, Fold));
            builder.AddComponentParameter(207, "FoldTip", RailTip);
            // Lead is null when routines are off, so the Today card appears inside the hours view
            // only for clients who have routines.
            builder.AddComponentParameter(208, "Lead", RoutinesOn ? TodayCard(p) : null);
            builder.AddComponentParameter(209, "OnAbsent", EventCallback.Factory.Create(this, HoursAbsent));
            builder.AddComponentReferenceCapture(210, view => _railFunded = (FundedHoursView)view);
            builder.CloseComponent();
            return;
        }

        // Reached only by a client with no hours but with Routines, Cost or Sharing on; the head
        // still gives the rail a title and a fold control.
        builder.OpenElement(211, "div");
        builder.AddAttribute(212, "class", "hp-v");
        builder.AddAttribute(213, "data-sz", "rail");
        builder.OpenComponent<HoursHead>(214);
        builder.AddComponentParameter(215, "Title", p.Name);
        builder.AddComponentParameter(216, "Rail", true);
        builder.AddComponentParameter(217, "OnFold", EventCallback.Factory.Create(this, Fold));
        builder.AddComponentParameter(218, "FoldTip", RailTip);
        builder.AddComponentReferenceCapture(219, view => _railHead = (HoursHead)view);
        builder.CloseComponent();
        if (RoutinesOn)
        {
            builder.OpenElement(220, "div");
            builder.AddAttribute(221, "class", "hp-bd");
            builder.AddContent(222, TodayCard(p));
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// OnOpen goes to OpenRoutines, which selects the Routines tab and opens the panel or its
    /// overlay; OnAbsent hides routines for this subject.
    /// </summary>
    private RenderFragment TodayCard(ApptPersonDto p) => builder =>
    {
        builder.OpenComponent<RoutinesTodayCard>(223);
        builder.AddComponentParameter(224, "Centre", Centre);
        builder.AddComponentParameter(225, "ClientId", p.Id);
        builder.AddComponentParameter(226, "Version", Version);
        builder.AddComponentParameter(227, "OnOpen", EventCallback.Factory.Create(this, OpenRoutines));
        builder.AddComponentParameter(228, "OnAbsent", EventCallback.Factory.Create(this, RoutinesAbsent));
        builder.CloseComponent();
    };

    private enum SideTab { Hours, Routines, Cost, Sharing }

    // Where keyboard focus goes once the render that prepares it has been drawn.
    private enum FocusTo { None, Fold, RoutinesTab, FoldIfLost }

    /// <summary>
    /// Child view references captured during render; FocusFoldAsync picks one according to the form
    /// that was drawn.
    /// </summary>
    private StaffHoursView? _railStaff;

    private FundedHoursView? _railFunded;

    private HoursHead? _railHead;

    private StaffHoursView? _fullStaff;

    /// <summary>
    /// The user's chosen tab, null until a choice is made; it is read only through Tab.
    /// </summary>
    private SideTab? _tab;

    // What OnWide was last told. Null before the first.
    private bool? _wideSent;

    // Whether this panel was last drawn as the rail or at its own width. Null
    // when nothing was drawn.
    private bool? _railDrawn;

    /// <summary>
    /// The user's fold state. It is ignored while Forced holds but kept, so the panel comes back as
    /// it was when the width recovers.
    /// </summary>
    private bool _folded;

    /// <summary>
    /// Whether the forced rail is currently showing its full overlay.
    /// </summary>
    private bool _over;

    // Set when the hours view has nothing for this reader. Reset on a change of subject.
    private bool _hoursAbsent;

    // Set when the routines view has nothing for this reader. Reset on a change of subject.
    private bool _routinesAbsent;

    // The count the routines tab last reported.
    private int _notCovered;

    // The person last shown.
    private int? _subject;

    // Whether the last parameters forced the rail.
    private bool _wasForced;

    /// <summary>
    /// 'hp' plus the first eight hex digits of a new GUID, fixed for the component's lifetime.
    /// </summary>
    private readonly string _id = "hp" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// The overlay aside; its Id identifies the hold target in HoldTabAsync.
    /// </summary>
    private ElementReference _layer;

    private ElementReference _tabFold;

    private ElementReference _routinesTab;

    /// <summary>
    /// Queued focus request, carried out and cleared in OnAfterRenderAsync once its target has been
    /// drawn.
    /// </summary>
    private FocusTo _focus = FocusTo.None;

    /// <summary>
    /// Used only to import Script; every other JS call goes through the imported module.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = default!;
    /// <summary>
    /// Static web asset path of the module that provides holdTab and focusLost.
    /// </summary>
    const string Script = "./_content/EvtaRel.UI/roster-panel.js";
}
