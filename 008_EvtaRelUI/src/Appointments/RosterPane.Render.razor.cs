/*
 * Renders the roster pane from its own fields: a header card and a view strip that always show, a
 * note for a client roster's own roster, one body chosen by View, and an hours strip for roster
 * kinds that have one. Children get the pane's state as parameters and report back through
 * callbacks bound to this pane's methods, which change fields such as _anchor, _pop, _menu or
 * _picked and lead to the next render. The open popover is read from the single _pop field, so at
 * most one of the date, custom, key and cars popovers is open at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Appointments.Grid;
using EvtaRel.UI.Appointments.Timeline;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

public partial class RosterPane : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Builds the whole pane by hand. Every sequence number passed to the builder is a distinct
    /// literal that stays the same from render to render, so Blazor can match old and new frames
    /// when it diffs. Reusing a number, or computing one, makes it match the wrong frames. The body
    /// has three branches chosen by View: "variance", "timesheet", and the roster grids for any
    /// other value.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Words is read once so the header, the context menus and the export file name all use the
        // same label and "away from today" text within one render.
        var words = Words;
        // The root element carries the pane's display flags as data attributes. data-rs and
        // data-cb have the same value on every render, and data-zm is always present, giving "q"
        // when Fine is true and "n" otherwise, so styles can key off its value rather than its
        // presence.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "rost");
        __builder.AddAttribute(2, "data-rs", "notch");
        __builder.AddAttribute(3, "data-cb", "t");
        __builder.AddAttribute(4, "data-zm", Fine ? "q" : "n");
        // A null value drops the attribute entirely, so styles can test whether data-grouping or
        // data-cards is present. data-leave, by contrast, is always written as "1" or "0".
        __builder.AddAttribute(5, "data-grouping", Grouping ? "1" : null);
        __builder.AddAttribute(6, "data-cards", Theme.ColouredCards ? "colour" : null);
        __builder.AddAttribute(7, "data-leave", _leaveLayer ? "1" : "0");
        // The reference is stored in _root only when the renderer processes this frame, so it can
        // be used only after a render has completed, for example from OnAfterRenderAsync, and not
        // during this method.
        __builder.AddElementReferenceCapture(8, __value => { _root = __value; });
        // The header card holds no dates of its own: every label comes from words, the picked date
        // is _anchor, and each change goes back to a method here such as StepAsync, TodayAsync,
        // GoToAsync or CustomAsync.
        __builder.OpenComponent<RosterHeaderCard>(9);
        // Without a subject the header gets a null fragment rather than an empty one.
        __builder.AddComponentParameter(10, "Subject", (object?)(HasSubject ? SubjectFragment : null));
        // words.Prev and words.Next label the two step buttons; a step comes back to StepAsync as
        // an int.
        __builder.AddComponentParameter(11, "DateLabel", (object?)words.Label);
        __builder.AddComponentParameter(12, "PrevLabel", (object?)words.Prev);
        __builder.AddComponentParameter(13, "NextLabel", (object?)words.Next);
        __builder.AddComponentParameter(14, "Caption", (object?)words.Caption);
        __builder.AddComponentParameter(15, "AwayFromToday", (object?)words.Away);
        // Each EventCallback is created with this pane as receiver, so when the handler finishes
        // the pane re-renders itself and the header receives the updated labels on that pass.
        __builder.AddComponentParameter(16, "OnStep", (object)EventCallback.Factory.Create<int>(this, StepAsync));
        __builder.AddComponentParameter(17, "OnToday", (object)EventCallback.Factory.Create(this, TodayAsync));
        // The timesheet moves by pay period, so the single-date picker is turned off there.
        __builder.AddComponentParameter(18, "CanPickDate", (object?)(View != "timesheet"));
        __builder.AddComponentParameter(19, "PickOpen", (object?)(_pop == Pop.Date));
        // The header does not hold its own open state: a change goes to SetPop with Pop.Date and
        // the requested bool, and PickOpen is worked out again from _pop on the next render. The
        // custom, key and cars popovers follow the same pattern with their own Pop values.
        __builder.AddComponentParameter(20, "PickOpenChanged", (object)EventCallback.Factory.Create<bool>(this, o => SetPop(Pop.Date, o)));
        // The date picker shows _anchor, the date every grid below is also given as its anchor,
        // and a picked date goes to GoToAsync.
        __builder.AddComponentParameter(21, "PickValue", (object?)_anchor);
        __builder.AddComponentParameter(22, "Today", (object?)Today);
        __builder.AddComponentParameter(23, "OnPickDate", (object)EventCallback.Factory.Create<DateTime>(this, GoToAsync));
        // Start and end dates can be edited only in the timesheet view with the Custom unit. In
        // every other case the From and To values passed here are for display only.
        __builder.AddComponentParameter(24, "CanChangeDates", (object?)(View == "timesheet" && _unit == TimesheetUnit.Custom));
        __builder.AddComponentParameter(25, "CustomOpen", (object?)(_pop == Pop.Custom));
        __builder.AddComponentParameter(26, "CustomOpenChanged", (object)EventCallback.Factory.Create<bool>(this, o => SetPop(Pop.Custom, o)));
        // TsSpan supplies both ends as a pair, Item1 as From and Item2 as To, while the timesheet
        // grid takes TsFrom and TsTo.
        __builder.AddComponentParameter(27, "CustomFrom", (object?)TsSpan.Item1);
        __builder.AddComponentParameter(28, "CustomTo", (object?)TsSpan.Item2);
        // A custom range comes back to CustomAsync as a From and To pair.
        __builder.AddComponentParameter(29, "OnCustom", (object)EventCallback.Factory.Create<(DateTime From, DateTime To)>(this, CustomAsync));
        // PayRun is null both before the summary loads and when the loaded summary has no pay run,
        // so this value alone does not tell the two apart.
        __builder.AddComponentParameter(30, "PayRun", (object?)_summary?.PayRun);
        __builder.CloseComponent();
        __builder.AddMarkupContent(31, "\r\n\r\n    ");
        __builder.OpenComponent<RosterViewStrip>(32);
        // Team rosters get their own tab set and their own handler. On other rosters Tab stays
        // null and a tab choice goes to SetViewAsync.
        __builder.AddComponentParameter(33, "Views", (object?)(Whose == ShellWhose.Team ? TeamViewTabs : ViewTabs));
        // View is passed on every roster, while Tab carries _teamView as text only on team
        // rosters.
        __builder.AddComponentParameter(34, "View", (object?)View);
        __builder.AddComponentParameter(35, "Tab", (object?)(Whose == ShellWhose.Team ? _teamView.ToString() : null));
        // Both handlers are cast to Func<string, Task> so the conditional gives one delegate type
        // for Create<string>. The choice tests Whose exactly as Views and Tab do, so the tab set
        // and its handler always match.
        __builder.AddComponentParameter(36, "OnView", (object)EventCallback.Factory.Create<string>(this, Whose == ShellWhose.Team ? (Func<string, Task>)SetTeamViewAsync : (Func<string, Task>)SetViewAsync));
        __builder.AddComponentParameter(37, "Zoomed", (object?)IsZoomed);
        __builder.AddComponentParameter(38, "OnResetZoom", (object)EventCallback.Factory.Create(this, ResetZoom));
        __builder.AddComponentParameter(39, "KeyOpen", (object?)(_pop == Pop.Key));
        __builder.AddComponentParameter(40, "KeyOpenChanged", (object)EventCallback.Factory.Create<bool>(this, o => SetPop(Pop.Key, o)));
        __builder.AddComponentParameter(41, "CarsShown", (object?)CarsShown);
        __builder.AddComponentParameter(42, "Cars", (object?)_cars);
        // _cars and _pickedCars are shared with MineTimeGrid in the grid branch, so cars picked in
        // the strip are what that grid receives as PickedCars on the next render.
        __builder.AddComponentParameter(43, "PickedCars", (object?)_pickedCars);
        // The child's set is copied into a new HashSet, so later changes on either side do not
        // reach the other.
        __builder.AddComponentParameter(44, "PickedCarsChanged", (object)EventCallback.Factory.Create<IReadOnlySet<int>>(this, s => _pickedCars = s.ToHashSet()));
        __builder.AddComponentParameter(45, "CarsOpen", (object?)(_pop == Pop.Cars));
        __builder.AddComponentParameter(46, "CarsOpenChanged", (object)EventCallback.Factory.Create<bool>(this, o => SetPop(Pop.Cars, o)));
        // Range reaches the strip, the grids and both context menus, so a change made through
        // SetRangeAsync is seen by all of them on the next render.
        __builder.AddComponentParameter(47, "Range", (object?)Range);
        __builder.AddComponentParameter(48, "OnRange", (object)EventCallback.Factory.Create<RosterView.Range>(this, SetRangeAsync));
        // HasMonth and HasLayout depend only on Whose; HasMonth is also passed to both context
        // menus.
        __builder.AddComponentParameter(49, "HasMonth", (object?)Raldalio.Client.Appointments.ShellViews.HasMonth(Whose));
        __builder.AddComponentParameter(50, "Layout", (object?)Layout);
        // The layout choice is stored straight into _layout with no load started; the variance
        // branch tests Layout for "list" to choose between the list and the review pane.
        __builder.AddComponentParameter(51, "OnLayout", (object)EventCallback.Factory.Create<string>(this, l => _layout = l));
        __builder.AddComponentParameter(52, "HasLayout", (object?)Raldalio.Client.Appointments.ShellViews.HasLayoutSwitch(Whose));
        // _unit also decides whether the header may change dates and whether the timesheet grid
        // renders without a pay run.
        __builder.AddComponentParameter(53, "Unit", (object?)_unit);
        __builder.AddComponentParameter(54, "OnUnit", (object)EventCallback.Factory.Create<TimesheetUnit>(this, SetUnitAsync));
        // Stats are passed only for the chart timeline, and the strip gets null elsewhere;
        // SpareChartShown follows the same ChartTimeline flag.
        __builder.AddComponentParameter(55, "Stats", (object?)(ChartTimeline ? ReviewJumps : null));
        __builder.AddComponentParameter(56, "AvailabilityShown", (object?)AvailabilityTool);
        // Availability opens through SlideAsync, the same entry every OnSlide callback uses, with
        // an AvailabilitySlide for Person and null as its second value.
        __builder.AddComponentParameter(57, "OnAvailability", (object)EventCallback.Factory.Create(this, (System.Func<Task>)(() => SlideAsync(new AvailabilitySlide(Person, null)))));
        __builder.AddComponentParameter(58, "LeaveOn", (object?)_leaveLayer);
        // The leave toggle is a plain assignment with no load: _leaveLayer is read back by
        // data-leave on the root and by the team month, which drops leave zones while it is off.
        __builder.AddComponentParameter(59, "LeaveOnChanged", (object)EventCallback.Factory.Create<bool>(this, on => { _leaveLayer = on; }));
        __builder.AddComponentParameter(60, "LeaveShown", (object?)(!TeamWeek && !TeamCalendar));
        __builder.AddComponentParameter(61, "SpareOn", (object?)_spareLayer);
        // The spare toggle, by contrast, goes through SpareLayerAsync. Spare data reaches a roster
        // grid only when SpareShown and _spareLayer are both true, so turning the layer off hides
        // it with no check needed in the grid.
        __builder.AddComponentParameter(62, "SpareOnChanged", (object)EventCallback.Factory.Create<bool>(this, SpareLayerAsync));
        __builder.AddComponentParameter(63, "SpareShown", (object?)SpareShown);
        __builder.AddComponentParameter(64, "SpareChartShown", (object?)ChartTimeline);
        // The fragment's lambdas close over words and this pane, so whenever the strip renders it,
        // the export button reads _roster and the label from this pane as they are at that moment.
        __builder.AddAttribute(65, "RosterTools", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
        {
            // An empty, fixed export scope is cascaded to the Excel button. Because IsFixed is
            // true, descendants do not re-render when this value is passed again.
            __builder2.OpenComponent<CascadingValue<string>>(66);
            __builder2.AddComponentParameter(67, "Name", (object?)"GridExportScope");
            __builder2.AddComponentParameter(68, "Value", (object?)string.Empty);
            __builder2.AddComponentParameter(69, "IsFixed", (object?)true);
            __builder2.AddComponentParameter(70, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
            {
                __builder3.OpenComponent<EvtaRel.UI.Components.DsExcelButton>(71);
                __builder3.AddComponentParameter(72, "Label", (object?)"Roster");
                // The file name reuses the words.Label the header shows, so an export is named for
                // the range on screen.
                __builder3.AddComponentParameter(73, "FileName", (object?)("Roster " + RosterWhose + " " + words.Label));
                // Build is a delegate rather than data: the button calls RosterExcelAsync only
                // when an export is asked for, and its Task<byte[]?> result may be null.
                __builder3.AddComponentParameter(74, "Build", (object?)((System.Func<Task<byte[]?>>)(RosterExcelAsync)));
                // Export stays disabled until a roster has loaded, so RosterExcelAsync is never
                // reached with a null roster from this button.
                __builder3.AddComponentParameter(75, "Disabled", (object?)(_roster == null));
                __builder3.AddComponentParameter(76, "Title", (object?)"Export the shifts on this roster to Excel, one row each with every property");
                __builder3.CloseComponent();
            }));
            __builder2.CloseComponent();
        }));
        __builder.CloseComponent();
        // The pattern binds own in the same test, so the note and its new-shift callback use
        // exactly the value that was checked. The note appears only on client rosters that have an
        // OwnRoster.
        if (IsClientRoster && _roster?.OwnRoster is var own && own is not null)
        {
            __builder.OpenComponent<EvtaRel.UI.Appointments.Own.OwnRosterNote>(77);
            __builder.AddComponentParameter(78, "Own", (object?)own);
            __builder.AddComponentParameter(79, "OnNewShift", (object)EventCallback.Factory.Create(this, (System.Func<Task>)(() => OwnNewShiftAsync(own))));
            __builder.CloseComponent();
        }
        // View is compared with == on strings, which is ordinal and case-sensitive, so a value
        // such as "Variance", or any unknown view, falls through to the roster grids.
        if (View == "variance")
        {
            // A Layout of exactly "list" gives the variance list alone; any other value gives the
            // review pane together with its own move bar and context menu, which the list does not
            // get.
            if (Layout == "list")
            {
                __builder.OpenComponent<VarianceList>(80);
                __builder.AddComponentParameter(81, "Centre", (object?)Centre);
                // On a client roster no worker is passed, so the list is narrowed by ClientId
                // alone.
                __builder.AddComponentParameter(82, "WorkerId", (object?)(IsClientRoster ? null : Person));
                __builder.AddComponentParameter(83, "ClientId", (object?)ClientId);
                __builder.AddComponentParameter(84, "Anchor", (object?)_anchor);
                // Both variance views report a new date through AnchorFromViewAsync, the list as
                // OnAnchor and the review pane as OnDate, and both get ChangedAsync and Version
                // alike.
                __builder.AddComponentParameter(85, "OnAnchor", (object)EventCallback.Factory.Create<DateTime>(this, AnchorFromViewAsync));
                __builder.AddComponentParameter(86, "OnSlide", (object)EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
                __builder.AddComponentParameter(87, "OnChanged", (object)EventCallback.Factory.Create(this, ChangedAsync));
                __builder.AddComponentParameter(88, "Version", (object?)Version);
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<VarianceReviewPane>(89);
                __builder.AddComponentParameter(90, "Centre", (object?)Centre);
                // Unlike the list, the review pane always receives Person as its worker, even on a
                // client roster.
                __builder.AddComponentParameter(91, "WorkerId", (object?)Person);
                __builder.AddComponentParameter(92, "Date", (object?)_anchor);
                __builder.AddComponentParameter(93, "OnDate", (object)EventCallback.Factory.Create<DateTime>(this, AnchorFromViewAsync));
                __builder.AddComponentParameter(94, "OnSlide", (object)EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
                __builder.AddComponentParameter(95, "OnChanged", (object)EventCallback.Factory.Create(this, ChangedAsync));
                __builder.AddComponentParameter(96, "Version", (object?)Version);
                // NavSection, MoveKeys and RosterVisits come from _reviewNav, ChartMoveKeys and
                // PersonVisits, values that only the review pane receives.
                __builder.AddComponentParameter(97, "NavSection", ((object?)(_reviewNav)));
                __builder.AddComponentParameter(98, "MoveKeys", (object?)ChartMoveKeys);
                __builder.AddComponentParameter(99, "RosterVisits", (object?)PersonVisits);
                // Moves go to MoveAsync as from the grids, but context requests go to
                // ChartContextAsync rather than the ContextAsync the roster grids use.
                __builder.AddComponentParameter(100, "OnMove", (object)EventCallback.Factory.Create<RosterMoveRequest>(this, MoveAsync));
                __builder.AddComponentParameter(101, "OnContext", (object)EventCallback.Factory.Create<RosterMenuRequest>(this, ChartContextAsync));
                // ShowSpare is _spareLayer alone, without the SpareShown test the roster grids
                // apply before they are given spare data.
                __builder.AddComponentParameter(102, "ShowSpare", (object?)_spareLayer);
                __builder.CloseComponent();
                __builder.AddMarkupContent(103, "\r\n            ");
                // The move bar shows _moveNote; dismissing clears it through a synchronous lambda,
                // and undo sends the move back through UndoMoveAsync.
                __builder.OpenComponent<EvtaRel.UI.Appointments.Grid.RosterMoveBar>(104);
                __builder.AddComponentParameter(105, "Note", (object?)_moveNote);
                __builder.AddComponentParameter(106, "OnUndo", (object)EventCallback.Factory.Create<RosterMoveRequest>(this, UndoMoveAsync));
                __builder.AddComponentParameter(107, "OnDismiss", (object)EventCallback.Factory.Create(this, (Action)(() => _moveNote = null)));
                __builder.CloseComponent();
                // Unlike the grid menu, this menu is given no Grouping parameter; otherwise it
                // mirrors that menu, and both are driven by _menu, which OnClose sets back to
                // null.
                __builder.OpenComponent<EvtaRel.UI.Appointments.Grid.RosterContextMenu>(108);
                __builder.AddComponentParameter(109, "Request", (object?)_menu);
                __builder.AddComponentParameter(110, "Centre", (object?)Centre);
                __builder.AddComponentParameter(111, "Range", (object?)Range);
                __builder.AddComponentParameter(112, "AwayFromToday", (object?)words.Away);
                __builder.AddComponentParameter(113, "CanCreate", (object?)BodyCanCreate);
                __builder.AddComponentParameter(114, "HasMonth", (object?)Raldalio.Client.Appointments.ShellViews.HasMonth(Whose));
                // Availability is offered only while not grouping, so the menu cannot start an
                // availability change in the middle of a grouping.
                __builder.AddComponentParameter(115, "CanAvailability", (object?)(CanAvailability && !Grouping));
                // Picking shifts is never offered from this menu in the variance view.
                __builder.AddComponentParameter(116, "CanPick", (object?)false);
                __builder.AddComponentParameter(117, "Rosters", (object?)MenuRosters);
                // CanPopOut is read from Popout on each render, as in the grid menu.
                __builder.AddComponentParameter(118, "CanPopOut", (object?)Popout.CanPopOut);
                __builder.AddComponentParameter(119, "CanSupervise", (object?)MenuCanSupervise);
                __builder.AddComponentParameter(120, "CanOffSick", (object?)MenuCanOffSick);
                __builder.AddComponentParameter(121, "RemoveSick", (object?)MenuRemoveSick);
                __builder.AddComponentParameter(122, "Kept", (object?)_actsKept);
                // OwnActs is a plain Func, not an EventCallback, so the menu calls OwnActsOf
                // directly to look up acts for a key, and no re-render of this pane follows from
                // that call.
                __builder.AddComponentParameter(123, "OwnActs", (System.Func<string, ApptActsDto?>)OwnActsOf);
                __builder.AddComponentParameter(124, "OnAct", (object)EventCallback.Factory.Create<RosterActRequest>(this, ActAsync));
                __builder.AddComponentParameter(125, "OnClose", (object)EventCallback.Factory.Create(this, (Action)(() => _menu = null)));
                __builder.CloseComponent();
            }
        }
        else if (View == "timesheet")
        {
            // A pay-run failure takes priority over every other timesheet state, including data
            // that loaded earlier.
            if (_summaryFailure is { } summaryFailure)
            {
                __builder.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(126);
                __builder.AddComponentParameter(127, "Title", (object?)"The pay run did not load");
                __builder.AddComponentParameter(128, "Message", (object?)summaryFailure);
                __builder.CloseComponent();
            }
            else if (_summary?.PayRun != null || (_summary != null && _unit != TimesheetUnit.PayRun))
            {
                __builder.OpenComponent<TimesheetGrid>(129);
                __builder.AddComponentParameter(130, "Centre", (object?)Centre);
                // The timesheet grid receives both Person and ClientId, whatever kind of roster
                // this is.
                __builder.AddComponentParameter(131, "WorkerId", (object?)Person);
                __builder.AddComponentParameter(132, "ClientId", (object?)ClientId);
                __builder.AddComponentParameter(133, "Run", (object?)_summary?.PayRun);
                __builder.AddComponentParameter(134, "From", (object?)TsFrom);
                __builder.AddComponentParameter(135, "To", (object?)TsTo);
                __builder.AddComponentParameter(136, "WorkerName", (object?)PersonName);
                __builder.AddComponentParameter(137, "CanReview", (object?)ReviewsPerson);
                // Review always switches to the variance view through SetViewAsync, even on a team
                // roster, where tab choices from the strip go through SetTeamViewAsync instead.
                __builder.AddComponentParameter(138, "OnReview", (object)EventCallback.Factory.Create(this, (Func<Task>)(() => SetViewAsync("variance"))));
                __builder.AddComponentParameter(139, "OnSlide", (object)EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
                __builder.AddComponentParameter(140, "Version", (object?)Version);
                // Approvals from the timesheet grid go to ApproveAsync.
                __builder.AddComponentParameter(141, "OnApprove", (object)EventCallback.Factory.Create<RosterApproveRequest>(this, ApproveAsync));
                __builder.CloseComponent();
            }
            else if (_summary == null)
            {
                __builder.OpenComponent<EvtaRel.UI.Components.DsStateLoading>(142);
                __builder.AddComponentParameter(143, "Label", (object?)"Loading the pay run");
                __builder.CloseComponent();
            }
            else
            {
                // Reached only with a loaded summary, a null PayRun and the PayRun unit, since the
                // grid test above takes every other loaded case.
                __builder.AddMarkupContent(144, "<div class=\"card\"><div class=\"empty\"><b>No pay calendar</b><span>Payroll has no fortnights set up, so there is no timesheet to show.</span></div></div>");
            }
            // The move bar is also rendered in the timesheet, so a move made through approval can
            // still be undone or dismissed here.
            __builder.OpenComponent<EvtaRel.UI.Appointments.Grid.RosterMoveBar>(145);
            __builder.AddComponentParameter(146, "Note", (object?)_moveNote);
            __builder.AddComponentParameter(147, "OnUndo", (object)EventCallback.Factory.Create<RosterMoveRequest>(this, UndoMoveAsync));
            __builder.AddComponentParameter(148, "OnDismiss", (object)EventCallback.Factory.Create(this, (Action)(() => _moveNote = null)));
            __builder.CloseComponent();
        }
        else
        {
            // The grid branch is wrapped in two named cascading values, RosterGrouping and
            // RosterMoves, which descendants pick up by name. Neither is fixed, unlike the export
            // scope, so a change in Grouping or MoveScope re-renders the descendants that take it.
            __builder.OpenComponent<CascadingValue<bool>>(149);
            __builder.AddComponentParameter(150, "Name", (object?)"RosterGrouping");
            __builder.AddComponentParameter(151, "Value", (object?)Grouping);
            __builder.AddComponentParameter(152, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder2 =>
            {
                // MoveScope is cascaded as RosterMoves to every grid and the side panel inside
                // this body.
                __builder2.OpenComponent<CascadingValue<RosterMoveScope>>(153);
                __builder2.AddComponentParameter(154, "Name", (object?)"RosterMoves");
                __builder2.AddComponentParameter(155, "Value", (object?)MoveScope);
                __builder2.AddComponentParameter(156, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(157, "div");
                    __builder3.AddAttribute(158, "class", "body");
                    __builder3.OpenElement(159, "div");
                    __builder3.AddAttribute(160, "class", "card");
                    __builder3.AddAttribute(161, "data-tour", "roster-body");
                    __builder3.AddAttribute(162, "data-roster-client", ClientId is null ? null : "1");
                    // Behind the rows, without blanking them, while fresh rows arrive.
                    if (_windowReading && _roster != null && _failure == null)
                    {
                        // This overlay and the loader in the chain below never show together: this
                        // one needs a loaded roster, and that one a null roster.
                        __builder3.OpenComponent<EvtaRel.UI.Components.DsStateLoading>(163);
                        __builder3.AddComponentParameter(164, "Variant", (object?)"over");
                        __builder3.AddComponentParameter(165, "Label", (object?)"Loading the roster");
                        __builder3.CloseComponent();
                    }
                    __builder3.OpenElement(166, "div");
                    __builder3.AddAttribute(167, "class", "scroll");
                    // A tabindex of -1 lets script focus the scroll area while keeping it out of
                    // the Tab order.
                    __builder3.AddAttribute(168, "tabindex", "-1");
                    // aria-busy is removed, not set to "false", once reading ends.
                    __builder3.AddAttribute(169, "aria-busy", _windowReading ? "true" : null);
                    // The order of these checks matters. A failure comes first, then loading, then
                    // an empty team. Only after that is it safe to assume a loaded roster in the
                    // grids below.
                    if (_failure is { } failure)
                    {
                        __builder3.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(170);
                        __builder3.AddComponentParameter(171, "Title", (object?)"The roster did not load");
                        __builder3.AddComponentParameter(172, "Message", (object?)failure);
                        __builder3.AddAttribute(173, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(__builder4 =>
                        {
                            __builder4.OpenElement(174, "button");
                            __builder4.AddAttribute(175, "class", "pctl");
                            __builder4.AddAttribute(176, "type", "button");
                            // Try again runs LoadAllAsync with this pane as receiver, so the pane
                            // re-renders when it finishes and the chain below is tested afresh.
                            __builder4.AddAttribute(177, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, LoadAllAsync));
                            __builder4.AddContent(178, "Try again");
                            __builder4.CloseElement();
                        }));
                        __builder3.CloseComponent();
                    }
                    else if (_roster == null)
                    {
                        __builder3.OpenComponent<EvtaRel.UI.Components.DsStateLoading>(179);
                        __builder3.AddComponentParameter(180, "Label", (object?)"Loading the roster");
                        __builder3.CloseComponent();
                    }
                    else if (Whose == ShellWhose.Team && OnView.Count == 0)
                    {
                        __builder3.OpenElement(181, "div");
                        __builder3.AddAttribute(182, "class", "empty");
                        __builder3.AddMarkupContent(183, "<b>Nobody on this roster</b>");
                        __builder3.OpenElement(184, "span");
                        // The message tells apart a user who can see no team from a team whose
                        // members have not been chosen yet.
                        __builder3.AddContent(185, Centre.Teams.Count == 0 ? "You are not in a team you can see." : "Choose who is on it with the button above.");
                        __builder3.CloseElement();
                        __builder3.CloseElement();
                    }
                    else if (Whose != ShellWhose.Team && Range != RosterView.Range.Month)
                    {
                        __builder3.OpenComponent<MineTimeGrid>(186);
                        __builder3.AddComponentParameter(187, "PersonId", (object?)Person);
                        __builder3.AddComponentParameter(188, "Range", (object?)Range);
                        __builder3.AddComponentParameter(189, "Anchor", (object?)_anchor);
                        __builder3.AddComponentParameter(190, "Visits", (object?)_visits);
                        __builder3.AddComponentParameter(191, "Zones", (object?)_zones);
                        __builder3.AddComponentParameter(192, "Context", (object?)_ctx);
                        __builder3.AddComponentParameter(193, "ScrollPx", (object?)_scrollPx);
                        // Pool cars and the spare layer are passed only when their tools are shown
                        // and, for spare, when the layer is switched on. Otherwise the grid
                        // receives null.
                        __builder3.AddComponentParameter(194, "PoolCars", (object?)(CarsShown ? _cars : null));
                        // PickedCars is passed as _pickedCars even when PoolCars is null.
                        __builder3.AddComponentParameter(195, "PickedCars", (object?)_pickedCars);
                        __builder3.AddComponentParameter(196, "Spare", (object?)(SpareShown && _spareLayer ? _spare : null));
                        __builder3.AddComponentParameter(197, "Draft", (object?)Draft);
                        // Draft, PickedKeys, BodyCanCreate and CanPick are passed alike to this
                        // grid, the team calendar and TeamRows.
                        __builder3.AddComponentParameter(198, "Picked", (object?)PickedKeys);
                        __builder3.AddComponentParameter(199, "CanCreate", (object?)BodyCanCreate);
                        __builder3.AddComponentParameter(200, "CanPick", (object?)CanPick);
                        __builder3.AddComponentParameter(201, "OnSlide", (object?)EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
                        // OnCreate goes to CreateAsync here and in TeamRows; only the team
                        // calendar uses CalendarCreateAsync.
                        __builder3.AddComponentParameter(202, "OnCreate", (object?)EventCallback.Factory.Create<RosterCreateRequest>(this, CreateAsync));
                        __builder3.AddComponentParameter(203, "OnContext", (object?)EventCallback.Factory.Create<RosterMenuRequest>(this, ContextAsync));
                        __builder3.AddComponentParameter(204, "OnPick", (object?)EventCallback.Factory.Create<string>(this, PickAsync));
                        __builder3.AddComponentParameter(205, "OnMove", (object?)EventCallback.Factory.Create<RosterMoveRequest>(this, MoveAsync));
                        __builder3.CloseComponent();
                    }
                    else if (Whose != ShellWhose.Team)
                    {
                        __builder3.OpenComponent<MineMonth>(206);
                        __builder3.AddComponentParameter(207, "Anchor", (object?)_anchor);
                        __builder3.AddComponentParameter(208, "PersonId", (object?)Person);
                        // Both month views send a chosen day to GoToDayAsync, while the team week
                        // sheet sends its days to TeamDayAsync.
                        __builder3.AddComponentParameter(209, "OnDay", (object?)EventCallback.Factory.Create<DateTime>(this, GoToDayAsync));
                        __builder3.AddComponentParameter(210, "Visits", (object?)_visits);
                        __builder3.AddComponentParameter(211, "Zones", (object?)_zones);
                        __builder3.AddComponentParameter(212, "Context", (object?)_ctx);
                        __builder3.AddComponentParameter(213, "OnSlide", (object?)EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
                        __builder3.AddComponentParameter(214, "OnContext", (object?)EventCallback.Factory.Create<RosterMenuRequest>(this, ContextAsync));
                        __builder3.CloseComponent();
                    }
                    else if (Range == RosterView.Range.Month)
                    {
                        __builder3.OpenComponent<TeamMonth>(215);
                        // TeamMonth and TeamRows list OnView, while the week sheet takes
                        // SheetPeople.
                        __builder3.AddComponentParameter(216, "People", (object?)OnView);
                        __builder3.AddComponentParameter(217, "Anchor", (object?)_anchor);
                        __builder3.AddComponentParameter(218, "Today", (object?)Today);
                        __builder3.AddComponentParameter(219, "Me", (object?)Me);
                        __builder3.AddComponentParameter(220, "OnDay", (object?)EventCallback.Factory.Create<DateTime>(this, GoToDayAsync));
                        __builder3.AddComponentParameter(221, "Visits", (object?)_visits);
                        // Team month has no separate leave toggle of its own. When the leave layer
                        // is off, the leave zones are removed from the zones before they are
                        // passed in.
                        __builder3.AddComponentParameter(222, "Zones", (object?)(_leaveLayer ? _zones : RosterZones.WithoutLeave(_zones)));
                        __builder3.AddComponentParameter(223, "Context", (object?)_ctx);
                        __builder3.CloseComponent();
                    }
                    else if (TeamCalendar)
                    {
                        __builder3.OpenComponent<MineTimeGrid>(224);
                        // The team calendar passes 0 as the person, because its visits and context
                        // come from the combined calendar data rather than one person.
                        __builder3.AddComponentParameter(225, "PersonId", (object?)0);
                        __builder3.AddComponentParameter(226, "Range", (object?)Range);
                        __builder3.AddComponentParameter(227, "Anchor", (object?)_anchor);
                        // The team calendar uses CalendarVisits, CalendarContext and CalendarPx in
                        // place of _visits, _ctx and _scrollPx, and is given no Zones, PoolCars,
                        // PickedCars or Spare.
                        __builder3.AddComponentParameter(228, "Visits", (object?)CalendarVisits);
                        __builder3.AddComponentParameter(229, "Context", (object?)CalendarContext);
                        __builder3.AddComponentParameter(230, "ScrollPx", (object?)CalendarPx);
                        __builder3.AddComponentParameter(231, "Draft", (object?)Draft);
                        __builder3.AddComponentParameter(232, "Picked", (object?)PickedKeys);
                        __builder3.AddComponentParameter(233, "CanCreate", (object?)BodyCanCreate);
                        __builder3.AddComponentParameter(234, "CanPick", (object?)CanPick);
                        __builder3.AddComponentParameter(235, "OnSlide", (object?)EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
                        __builder3.AddComponentParameter(236, "OnCreate", (object?)EventCallback.Factory.Create<RosterCreateRequest>(this, CalendarCreateAsync));
                        __builder3.AddComponentParameter(237, "OnContext", (object?)EventCallback.Factory.Create<RosterMenuRequest>(this, ContextAsync));
                        __builder3.AddComponentParameter(238, "OnPick", (object?)EventCallback.Factory.Create<string>(this, PickAsync));
                        __builder3.AddComponentParameter(239, "OnMove", (object?)EventCallback.Factory.Create<RosterMoveRequest>(this, MoveAsync));
                        __builder3.CloseComponent();
                    }
                    else if (TeamWeek)
                    {
                        __builder3.OpenComponent<TeamWeekSheet>(240);
                        __builder3.AddComponentParameter(241, "People", (object?)SheetPeople);
                        // Clients is the toggle state itself, _sheetClients, which OnClients
                        // changes through SetSheetClientsAsync.
                        __builder3.AddComponentParameter(242, "Clients", (object?)_sheetClients);
                        // Only people who are not clients are counted as staff.
                        __builder3.AddComponentParameter(243, "StaffCount", (object?)OnView.Count(p => !p.IsClient));
                        // The client count is left null while clients are hidden and the team
                        // people have not loaded, so no count shows before there is one to show.
                        __builder3.AddComponentParameter(244, "ClientsCount", (object?)(!_sheetClients && _teamPeople == null ? null : SheetClients.Count));
                        __builder3.AddComponentParameter(245, "OnClients", (object?)EventCallback.Factory.Create<bool>(this, SetSheetClientsAsync));
                        __builder3.AddComponentParameter(246, "Days", (object?)Shown);
                        __builder3.AddComponentParameter(247, "Today", (object?)Today);
                        __builder3.AddComponentParameter(248, "Me", (object?)Me);
                        __builder3.AddComponentParameter(249, "Visits", (object?)_visits);
                        __builder3.AddComponentParameter(250, "Context", (object?)_ctx);
                        __builder3.AddComponentParameter(251, "FocusPersonId", (object?)FocusId);
                        __builder3.AddComponentParameter(252, "PanelWide", (object?)PanelWide);
                        __builder3.AddComponentParameter(253, "OnSlide", (object?)EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
                        __builder3.AddComponentParameter(254, "OnContext", (object?)EventCallback.Factory.Create<RosterMenuRequest>(this, ContextAsync));
                        // OnFocus goes to FocusPerson with a person id from both the sheet and
                        // TeamRows, and FocusPersonId hands the current FocusId back to them.
                        __builder3.AddComponentParameter(255, "OnFocus", (object?)EventCallback.Factory.Create<int>(this, FocusPerson));
                        __builder3.AddComponentParameter(256, "OnDay", (object?)EventCallback.Factory.Create<DateTime>(this, TeamDayAsync));
                        __builder3.CloseComponent();
                    }
                    else
                    {
                        __builder3.OpenComponent<TeamRows>(257);
                        __builder3.AddComponentParameter(258, "People", (object?)OnView);
                        __builder3.AddComponentParameter(259, "Days", (object?)Shown);
                        __builder3.AddComponentParameter(260, "Anchor", (object?)_anchor);
                        __builder3.AddComponentParameter(261, "Today", (object?)Today);
                        __builder3.AddComponentParameter(262, "Me", (object?)Me);
                        __builder3.AddComponentParameter(263, "Visits", (object?)_visits);
                        __builder3.AddComponentParameter(264, "Zones", (object?)_zones);
                        __builder3.AddComponentParameter(265, "Spare", (object?)(SpareShown && _spareLayer ? _spare : null));
                        __builder3.AddComponentParameter(266, "Context", (object?)_ctx);
                        __builder3.AddComponentParameter(267, "ScrollPx", (object?)_scrollPx);
                        // TeamRows is the only grid here given HourPx.
                        __builder3.AddComponentParameter(268, "HourPx", (object?)_hourPx);
                        __builder3.AddComponentParameter(269, "FocusPersonId", (object?)FocusId);
                        __builder3.AddComponentParameter(270, "PanelWide", (object?)PanelWide);
                        __builder3.AddComponentParameter(271, "Draft", (object?)Draft);
                        __builder3.AddComponentParameter(272, "CanCreate", (object?)BodyCanCreate);
                        __builder3.AddComponentParameter(273, "CanPick", (object?)CanPick);
                        __builder3.AddComponentParameter(274, "Picked", (object?)PickedKeys);
                        __builder3.AddComponentParameter(275, "OnSlide", (object?)EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
                        __builder3.AddComponentParameter(276, "OnCreate", (object?)EventCallback.Factory.Create<RosterCreateRequest>(this, CreateAsync));
                        __builder3.AddComponentParameter(277, "OnContext", (object?)EventCallback.Factory.Create<RosterMenuRequest>(this, ContextAsync));
                        __builder3.AddComponentParameter(278, "OnPick", (object?)EventCallback.Factory.Create<string>(this, PickAsync));
                        __builder3.AddComponentParameter(279, "OnFocus", (object?)EventCallback.Factory.Create<int>(this, FocusPerson));
                        __builder3.AddComponentParameter(280, "OnMove", (object?)EventCallback.Factory.Create<RosterMoveRequest>(this, MoveAsync));
                        __builder3.CloseComponent();
                    }
                    __builder3.CloseElement();
                    __builder3.CloseElement();
                    __builder3.AddMarkupContent(281, "\r\n            ");
                    // The side panel follows the scroll area in every state of the chain above,
                    // including errors and loading, so its parameters are evaluated even before a
                    // roster has loaded.
                    __builder3.OpenComponent<RosterSidePanel>(282);
                    __builder3.AddComponentParameter(283, "Centre", (object?)Centre);
                    // With no panel person, IsClient falls back to the roster's own kind.
                    __builder3.AddComponentParameter(284, "PersonId", (object?)PanelPerson?.Id);
                    // For example, on a client roster with no panel person, PersonId is null and
                    // IsClient is true; once a person not marked as a client is in the panel,
                    // IsClient is false.
                    __builder3.AddComponentParameter(285, "IsClient", (object?)(PanelPerson?.IsClient ?? IsClientRoster));
                    __builder3.AddComponentParameter(286, "Person", (object?)PanelPerson);
                    __builder3.AddComponentParameter(287, "ClientRoster", (object?)IsClientRoster);
                    __builder3.AddComponentParameter(288, "Anchor", (object?)_anchor);
                    // OpenOn and OpenAsk hand over _initialDate and _dayAsk, while From and To
                    // span the first and last shown days.
                    __builder3.AddComponentParameter(289, "OpenOn", (object?)_initialDate);
                    __builder3.AddComponentParameter(290, "OpenAsk", (object?)_dayAsk);
                    // Shown[0] and Shown[^1] require at least one shown day. An empty list would
                    // throw here during render.
                    __builder3.AddComponentParameter(291, "From", (object?)Shown[0]);
                    __builder3.AddComponentParameter(292, "To", (object?)Shown[^1]);
                    // RosterPx is _rosterPx, which none of the roster grids receive.
                    __builder3.AddComponentParameter(293, "RosterPx", (object?)_rosterPx);
                    __builder3.AddComponentParameter(294, "Version", (object?)Version);
                    // In review mode the side panel starts folded.
                    __builder3.AddComponentParameter(295, "StartFolded", (object?)Review);
                    // The panel reports its width into _panelWide; the week sheet and TeamRows are
                    // given PanelWide.
                    __builder3.AddComponentParameter(296, "OnWide", (object?)EventCallback.Factory.Create<bool>(this, (bool w) => _panelWide = w));
                    // OwnRoster goes to the panel only on client rosters.
                    __builder3.AddComponentParameter(297, "OwnRoster", (object?)(IsClientRoster ? _roster?.OwnRoster : null));
                    __builder3.AddComponentParameter(298, "OnSlide", (object?)EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
                    // MyRoster is true only for ShellWhose.Mine, not for other rosters that are
                    // not team rosters.
                    __builder3.AddComponentParameter(299, "MyRoster", (object?)(Whose == ShellWhose.Mine));
                    __builder3.CloseComponent();
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
            }));
            __builder.CloseComponent();
            // While grouping, or while any shift is picked, the pick bar takes the place of the
            // move bar, so only one of the two bars is ever shown.
            if (Grouping || _picked.Count > 0)
            {
                __builder.OpenComponent<EvtaRel.UI.Appointments.Grid.RosterPickBar>(300);
                // The pick bar gets the picked set _picked and the pick note _pickNote.
                __builder.AddComponentParameter(301, "Picked", (object?)_picked);
                __builder.AddComponentParameter(302, "Grouping", (object?)Grouping);
                __builder.AddComponentParameter(303, "Note", (object?)_pickNote);
                // Done runs GroupAsync, while cancel runs StopGrouping through an Action, so
                // cancelling awaits nothing.
                __builder.AddComponentParameter(304, "OnDone", (object?)EventCallback.Factory.Create(this, GroupAsync));
                __builder.AddComponentParameter(305, "OnCancel", (object?)EventCallback.Factory.Create(this, (Action)StopGrouping));
                __builder.CloseComponent();
            }
            else
            {
                __builder.OpenComponent<EvtaRel.UI.Appointments.Grid.RosterMoveBar>(306);
                __builder.AddComponentParameter(307, "Note", (object?)_moveNote);
                __builder.AddComponentParameter(308, "OnUndo", (object?)EventCallback.Factory.Create<RosterMoveRequest>(this, UndoMoveAsync));
                __builder.AddComponentParameter(309, "OnDismiss", (object?)EventCallback.Factory.Create(this, (Action)(() => _moveNote = null)));
                __builder.CloseComponent();
            }
            // The grid context menu is always rendered in this branch; _menu is the request it
            // shows, and OnClose sets it back to null.
            __builder.OpenComponent<EvtaRel.UI.Appointments.Grid.RosterContextMenu>(310);
            __builder.AddComponentParameter(311, "Request", (object?)_menu);
            __builder.AddComponentParameter(312, "Centre", (object?)Centre);
            __builder.AddComponentParameter(313, "Range", (object?)Range);
            __builder.AddComponentParameter(314, "AwayFromToday", (object?)words.Away);
            __builder.AddComponentParameter(315, "CanCreate", (object?)BodyCanCreate);
            __builder.AddComponentParameter(316, "HasMonth", (object?)Raldalio.Client.Appointments.ShellViews.HasMonth(Whose));
            __builder.AddComponentParameter(317, "CanAvailability", (object?)(CanAvailability && !Grouping));
            // Unlike the variance menu, this menu can offer picking, subject to CanPickHere.
            __builder.AddComponentParameter(318, "CanPick", (object?)CanPickHere);
            __builder.AddComponentParameter(319, "Grouping", (object?)MenuGrouping);
            __builder.AddComponentParameter(320, "Rosters", (object?)MenuRosters);
            __builder.AddComponentParameter(321, "CanPopOut", (object?)Popout.CanPopOut);
            __builder.AddComponentParameter(322, "CanSupervise", (object?)MenuCanSupervise);
            __builder.AddComponentParameter(323, "CanOffSick", (object?)MenuCanOffSick);
            __builder.AddComponentParameter(324, "RemoveSick", (object?)MenuRemoveSick);
            __builder.AddComponentParameter(325, "Kept", (object?)_actsKept);
            __builder.AddComponentParameter(326, "OwnActs", (System.Func<string, ApptActsDto?>)OwnActsOf);
            __builder.AddComponentParameter(327, "OnAct", (object)EventCallback.Factory.Create<RosterActRequest>(this, ActAsync));
            __builder.AddComponentParameter(328, "OnClose", (object)EventCallback.Factory.Create(this, (Action)(() => _menu = null)));
            __builder.CloseComponent();
            // The people dialog exists only on team rosters, where it decides who appears on
            // OnView.
            if (Whose == ShellWhose.Team)
            {
                __builder.OpenComponent<EvtaRel.UI.Appointments.TeamRoster.RosterPeopleDialog>(329);
                // The dialog's open state is _picking, cleared by OnClose; OnApply hands both the
                // people shown and the chosen strings to ApplyPeopleAsync.
                __builder.AddComponentParameter(330, "Open", (object?)_picking);
                __builder.AddComponentParameter(331, "Current", (object?)OnView);
                // Me is given to the dialog as it is to TeamMonth, the week sheet and TeamRows.
                __builder.AddComponentParameter(332, "Me", (object?)Me);
                __builder.AddComponentParameter(333, "OnClose", (object)EventCallback.Factory.Create(this, (Action)(() => _picking = false)));
                __builder.AddComponentParameter(334, "OnApply", (object)EventCallback.Factory.Create<(IReadOnlyList<ApptPersonDto> Shown, IReadOnlyList<string> Chosen)>(this, ApplyPeopleAsync));
                // Saved picks come from _picks, and choosing one goes to UseViewAsync.
                __builder.AddComponentParameter(335, "Picks", (object?)_picks);
                __builder.AddComponentParameter(336, "OnUseView", (object)EventCallback.Factory.Create<string>(this, UseViewAsync));
                // SaveView and DropView are plain Funcs that return a string to the dialog; they
                // are not EventCallbacks, so calling them does not by itself re-render this pane.
                __builder.AddComponentParameter(337, "SaveView", (System.Func<string, System.Collections.Generic.IReadOnlyList<int>, System.Threading.Tasks.Task<string>>)SaveViewAsync);
                __builder.AddComponentParameter(338, "DropView", (System.Func<string, System.Threading.Tasks.Task<string>>)DropViewAsync);
                __builder.CloseComponent();
            }
        }
        // The hours strip is independent of the view and depends only on the roster kind, so it
        // also appears under variance and timesheet.
        if (Raldalio.Client.Appointments.ShellViews.HasHoursStrip(Whose))
        {
            __builder.OpenElement(339, "div");
            __builder.AddAttribute(340, "class", "arv-foot");
            __builder.AddAttribute(341, "data-tour", "roster-hours");
            __builder.OpenComponent<EvtaRel.UI.Appointments.Panel.HoursStrip>(342);
            __builder.AddComponentParameter(343, "Centre", (object?)Centre);
            // The hours strip is given Person and _anchor whatever the view, including on a client
            // roster.
            __builder.AddComponentParameter(344, "WorkerId", (object?)Person);
            __builder.AddComponentParameter(345, "Date", (object?)_anchor);
            __builder.AddComponentParameter(346, "Version", (object?)Version);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        // Closes the root element, so the bars, menus, dialog and hours strip all sit inside it
        // under its data attributes.
        __builder.CloseElement();
    }
}
