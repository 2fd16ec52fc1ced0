/*
 * Builds the Hours pane's whole render tree from fields the class shares, with every handler
 * created with this pane as its receiver, so Blazor re-renders the pane after each one runs. Once
 * a read has loaded, a header card with the period and view controls comes first, then either the
 * overview cards or the list grids chosen by the _availability, _travel with _byShift, and
 * _matches flags. The base client or staff grid follows in every state, so its grid stays in the
 * tree across view changes. The availability-request drawer comes last and is always rendered;
 * _requestOpen decides whether it is open.
 */
using System;
using System.Linq;

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;

using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;

using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.People;

/// <summary>
/// One form of the Hours pane: the span choice, then the overview, client hours, staff hours, matches, availability or travel.
/// </summary>
public partial class HoursPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Sequence numbers are fixed literals so Blazor can match frames between renders. A new
    /// element needs a number not used in the same builder. Numbers that change from one render to
    /// the next make the diff rebuild frames instead of updating them.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "people-pane hrl-pane");

        // The pane renders from this one local copy of the loaded read. Nothing inside the header
        // or overview is drawn until a read exists.
        var read = _read;
        if (read is not null)
        {
            var steps = PeopleHoursWords.Steps(_span);
            // In the Custom span, or while the custom editor is open, the header changes the
            // from/to dates instead of picking a single date. CanPickDate (!pin) and
            // CanChangeDates (pin) are always opposites.
            var pin = _span == ApptPeopleHoursSpan.Custom || _customOpen;

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "rost hrl-rost");
            // The card receives each value together with the callback that changes it, such as
            // PickOpen with PickOpenChanged and CustomOpen with CustomOpenChanged. The open state
            // of the card's date picker and custom editor therefore lives in this pane and
            // survives the card being re-rendered.
            builder.OpenComponent<EvtaRel.UI.Appointments.RosterHeaderCard>(4);
            // The team menu goes in the header only on the overview. The list views pass TeamMenu
            // to their own grids instead.
            builder.AddComponentParameter(5, "Subject", (object)(_overview ? TeamMenu : null));
            // TypeCheck only fixes the compile-time type of each value against the parameter's
            // type and passes the value through unchanged. The object cast then hands it to
            // AddComponentParameter.
            builder.AddComponentParameter(6, "DateLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(PeopleHoursWords.DateLabel(read, Today)));
            builder.AddComponentParameter(7, "PrevLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(steps.Prev));
            builder.AddComponentParameter(8, "NextLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(steps.Next));
            builder.AddComponentParameter(9, "Caption", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(PeopleHoursWords.Caption(read, Today)));
            // This flags the header as away from today when the loaded period does not hold Today,
            // so it can offer a jump back.
            builder.AddComponentParameter(10, "AwayFromToday", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!Holds(read, Today)));
            // The card reports a step as an int, which StepAsync receives. The jump back to today
            // carries no value and goes to TodayAsync.
            builder.AddComponentParameter(11, "OnStep", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<int>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, StepAsync)));
            builder.AddComponentParameter(12, "OnToday", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, TodayAsync)));
            builder.AddComponentParameter(13, "CanPickDate", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!pin));
            builder.AddComponentParameter(14, "PickOpen", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_pickOpen));
            // The handler only stores the flag. Because it is created with this pane as receiver,
            // the pane re-renders afterward and the card receives the new PickOpen.
            builder.AddComponentParameter(15, "PickOpenChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, (bool open) =>
            {
                _pickOpen = open;
            })));
            // The date picker opens on the period's anchor date, not on Today.
            builder.AddComponentParameter(16, "PickValue", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.DateTime>(AnchorOf(read)));
            builder.AddComponentParameter(17, "Today", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.DateTime>(Today));
            builder.AddComponentParameter(18, "OnPickDate", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.DateTime>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.DateTime>(this, PickDateAsync)));
            builder.AddComponentParameter(19, "CanChangeDates", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(pin));
            builder.AddComponentParameter(20, "CustomOpen", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_customOpen));
            builder.AddComponentParameter(21, "CustomOpenChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<bool>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, CustomOpenChanged)));
            // The custom editor starts on the loaded read's own from and to dates, so opening it
            // shows the period currently on screen.
            builder.AddComponentParameter(22, "CustomFrom", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.DateTime>(read.PeriodFrom));
            builder.AddComponentParameter(23, "CustomTo", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.DateTime>(read.PeriodTo));
            // The editor hands back the chosen from and to dates as one tuple, which CustomAsync
            // receives whole.
            builder.AddComponentParameter(24, "OnCustom", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<(DateTime, DateTime)>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<(DateTime, DateTime)>(this, CustomAsync)));
            // The 366-day limit and the words "a year" go together. Change both if the cap
            // changes, so the message matches the rule.
            builder.AddComponentParameter(25, "CustomMaxDays", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int?>(366));
            builder.AddComponentParameter(26, "CustomMaxWords", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>("a year"));
            // Under is a RenderFragment with its own builder, so the sequence numbers inside it
            // only need to be unique within that fragment, and again within the nested
            // ChildContent.
            builder.AddAttribute(27, "Under", (Microsoft.AspNetCore.Components.RenderFragment)(under =>
            {
                under.OpenElement(28, "div");
                under.AddAttribute(29, "class", "hrl-under");
                under.OpenComponent<EvtaRel.UI.Components.DsKindStrip>(30);
                under.AddComponentParameter(31, "Bare", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(true));
                under.AddComponentParameter(32, "AriaLabel", (object)"Hours");
                // The strip picks the view through ViewSegments, View and PickView. Its
                // ChildContent carries the span controls, so the view choice and the period choice
                // sit together under the header.
                under.AddComponentParameter(33, "Segments", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.DsSegmentScope.Segment>>(ViewSegments));
                under.AddComponentParameter(34, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(View));
                under.AddComponentParameter(35, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, PickView)));
                under.AddAttribute(36, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(strip =>
                {
                    strip.OpenElement(37, "div");
                    strip.AddAttribute(38, "class", "dks-row hrl-span");
                    strip.AddAttribute(39, "role", "tablist");
                    strip.AddAttribute(40, "aria-label", "Period");
                    // Numbers 41 to 44 repeat for every segment, which Blazor accepts inside a
                    // loop. The tabs have no SetKey, so they are matched by their position in
                    // SpanSegments.
                    foreach (var segment in SpanSegments)
                    {
                        // Each tab's click handler captures its own copy of the key.
                        var key = segment.Key;
                        strip.OpenComponent<EvtaRel.UI.Components.DsStripTab>(41);
                        strip.AddComponentParameter(42, "Label", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(segment.Label));
                        // Tab keys are the span enum's integer value as text, for example "2". A
                        // key in any other form never shows as on.
                        strip.AddComponentParameter(43, "On", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(key == ((int)_span).ToString()));
                        // A tab click and the fold-away picker both reach PickSpanAsync with the
                        // same text key: here through a lambda over the captured key, and below as
                        // a handler taking the picked string.
                        strip.AddComponentParameter(44, "OnClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => PickSpanAsync(key))));
                        strip.CloseComponent();
                    }
                    strip.CloseElement();
                    strip.AddMarkupContent(45, "\r\n                            ");
                    strip.OpenElement(46, "span");
                    strip.AddAttribute(47, "class", "hrl-span-fold");
                    // This picker is a second control for the same span choice, built from the
                    // SpanPick groups and placed in its own span after the tab row.
                    strip.OpenComponent<EvtaRel.UI.Components.DsPick>(48);
                    strip.AddComponentParameter(49, "Groups", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.DsPick.Group>>(SpanPick));
                    // The fold-away picker uses the same integer-as-text value as the tabs, so
                    // both controls agree on the current span.
                    strip.AddComponentParameter(50, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(((int)_span).ToString()));
                    strip.AddComponentParameter(51, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, PickSpanAsync)));
                    strip.AddComponentParameter(52, "Title", (object)"Choose the period");
                    strip.CloseComponent();
                    strip.CloseElement();
                }));
                under.CloseComponent();
                under.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();

            // The overview replaces every list view. Each grid below checks !_overview for this
            // reason.
            if (_overview)
            {
                // The first overview row holds two HoursCard fragments for the same read, drawn
                // with false and then true, and then PlannedAgainstExpected. That method is cast
                // to RenderFragment, so it draws straight into this builder.
                builder.OpenElement(53, "div");
                builder.AddAttribute(54, "class", "hrl-ov");
                builder.AddContent(55, HoursCard(read, false));
                builder.AddMarkupContent(56, "\r\n                ");
                builder.AddContent(57, HoursCard(read, true));
                builder.AddMarkupContent(58, "\r\n                ");
                builder.AddContent(59, (RenderFragment)PlannedAgainstExpected);
                builder.CloseElement();

                builder.OpenElement(60, "div");
                builder.AddAttribute(61, "class", "hrl-ov-fit");
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "hrl-ov-grid");
                // A null value leaves the data-weeks attribute off entirely. It is set only when
                // the trend card below is drawn.
                builder.AddAttribute(64, "data-weeks", HasWeeks(read) ? "1" : null);
                // The attribute above and this block use the same HasWeeks test. If they differed,
                // the grid would be marked for a trend card that is not drawn, or the reverse.
                if (HasWeeks(read))
                {
                    builder.OpenElement(65, "div");
                    builder.AddAttribute(66, "class", "hrl-a hrl-a-chart");
                    builder.AddContent(67, WeekCard(read));
                    builder.CloseElement();
                }
                // The match, travel and totals cards are drawn every time the overview shows.
                // MatchCard and TravelCard take no arguments, while TotalsTiles is given the
                // loaded read.
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "hrl-a hrl-a-match");
                builder.AddContent(70, MatchCard());
                builder.CloseElement();
                builder.AddMarkupContent(71, "\r\n                    ");
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "hrl-a hrl-a-travel");
                builder.AddContent(74, TravelCard());
                builder.CloseElement();
                builder.AddMarkupContent(75, "\r\n                    ");
                builder.OpenElement(76, "div");
                builder.AddAttribute(77, "class", "hrl-a hrl-a-tiles");
                builder.AddContent(78, TotalsTiles(read));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        // The list views need a loaded read. Until one exists, only the base client or staff list
        // further down is drawn.
        if (_availability && !_overview && read is not null)
        {
            // Each list view below is tested on its own flag. If two flags were on together, both
            // grids would be drawn, in this order, above the base list.
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "hrl-list");
            builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursAvailabilityRowDto>>(81);
            // Each grid in this pane is given a different StateKey string, so a new grid needs one
            // not used here.
            builder.AddComponentParameter(82, "StateKey", (object)"people.hours.v3.availability");
            builder.AddComponentParameter(83, "TeamMenu", (object)TeamMenu);
            builder.AddComponentParameter(84, "TeamLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TeamLabel));
            builder.AddComponentParameter(85, "Columns", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursAvailabilityRowDto>>>(_availColumns));
            builder.AddComponentParameter(86, "Rows", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursAvailabilityRowDto>>(AvailShown));
            builder.AddComponentParameter(87, "Title", (object)"Availability");
            builder.AddComponentParameter(88, "SearchPlaceholder", (object)"Search person");
            builder.AddComponentParameter(89, "InitialSort", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_availSort));
            // _initialThen is shared by every grid here except the gap grid, which is given only
            // an InitialSort.
            builder.AddComponentParameter(90, "InitialThen", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_initialThen));
            // Availability rows are keyed by PersonId as text, so there is one row per person.
            builder.AddComponentParameter(91, "RowKey", (object)new Func<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursAvailabilityRowDto, object>(r => r.PersonId.ToString()));
            builder.AddComponentParameter(92, "PopOut", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
            // The spinner shows only while there is neither a result nor a failure. A failure
            // replaces the spinner instead of sitting under it.
            builder.AddComponentParameter(93, "Loading", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(_avail is null && _availFailure is null ? new EvtaRel.UI.Components.GridLoading("Loading the availability", null) : null));
            // Availability counts people with _staffNoun, the same noun the per-person travel grid
            // and the staff grid use.
            builder.AddComponentParameter(94, "CountNoun", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(_staffNoun));
            // With a quick tile chosen, an empty list means nobody matched the tile, not that the
            // scope has no staff.
            builder.AddComponentParameter(95, "EmptyTitle", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_quick is null ? "No staff in this scope" : "Nobody here in this scope"));
            builder.AddComponentParameter(96, "EmptyNote", (object)"");
            // Footer is the TotalNote for every grid in the pane, so all of them show the same
            // footer text.
            builder.AddComponentParameter(97, "TotalNote", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Footer));
            // Every grid here shows 100 rows a page, has PopOut off and uses the full toolbar.
            builder.AddComponentParameter(98, "PageSize", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(100));
            // Availability has its own failure content, separate from the main read's
            // FailureContent that the matches and base grids share.
            builder.AddComponentParameter(99, "Failure", (object)AvailFailureContent);
            builder.AddComponentParameter(100, "Toolbar", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridToolbar>(GridToolbar.Full));
            // TilesOf turns AvailSegments into this grid's tiles under the label "Availability".
            // Every list here builds its tiles the same way from its own segments.
            builder.AddComponentParameter(101, "Tiles", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridTiles<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursAvailabilityRowDto>>(TilesOf<ApptHoursAvailabilityRowDto>(AvailSegments, "Availability")));
            // The grid reference is kept so other code can reach this grid after render. It is
            // null until the first render of this branch.
            builder.AddComponentReferenceCapture(102, grid =>
            {
                _availGrid = (DsDataGrid<ApptHoursAvailabilityRowDto>)grid;
            });
            builder.CloseComponent();
            builder.CloseElement();
        }

        // _byShift chooses between this gap-by-gap grid and the per-person travel grid below. Both
        // read the same _trav result and _travFailure.
        if (_travel && _byShift && !_overview && read is not null)
        {
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "hrl-list");
            builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<EvtaRel.UI.People.HoursPane.TravelGap>>(105);
            builder.AddComponentParameter(106, "StateKey", (object)"people.hours.v3.travel-shifts");
            builder.AddComponentParameter(107, "TeamMenu", (object)TeamMenu);
            builder.AddComponentParameter(108, "TeamLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TeamLabel));
            // The gap grid has its own columns and rows. Its rows are TravelGap objects defined in
            // this class, not the per-person travel DTO.
            builder.AddComponentParameter(109, "Columns", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<EvtaRel.UI.People.HoursPane.TravelGap>>>(_gapColumns));
            builder.AddComponentParameter(110, "Rows", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.People.HoursPane.TravelGap>>(GapsShown));
            builder.AddComponentParameter(111, "Title", (object)"Gaps between shifts");
            builder.AddComponentParameter(112, "SearchPlaceholder", (object)"Search person");
            // This grid is the only one given no InitialThen, so only _gapSort sets its starting
            // order.
            builder.AddComponentParameter(113, "InitialSort", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_gapSort));
            // Gaps have no single person id, because one person can have many gaps. Each row is
            // keyed by its own gap key.
            builder.AddComponentParameter(114, "RowKey", (object)new Func<TravelGap, object>(g => g.Gap.Key));
            builder.AddComponentParameter(115, "PopOut", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
            // Clicking a gap row calls OpenGap with that TravelGap.
            builder.AddComponentParameter(116, "OnRowClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<EvtaRel.UI.People.HoursPane.TravelGap>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<EvtaRel.UI.People.HoursPane.TravelGap>(this, OpenGap)));
            builder.AddComponentParameter(117, "Loading", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(_trav is null && _travFailure is null ? new EvtaRel.UI.Components.GridLoading("Working out the travel", null) : null));
            // Gaps are counted with _gapNoun, because each row is one gap and not one person.
            builder.AddComponentParameter(118, "CountNoun", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(_gapNoun));
            // The empty title comes from GapsEmptyTitle, while the per-person grid uses
            // TravelEmptyTitle. Each form words its own empty state.
            builder.AddComponentParameter(119, "EmptyTitle", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(GapsEmptyTitle));
            // When the travel result is marked TooLong, the empty list explains that a shorter
            // span is needed. Otherwise no note is shown.
            builder.AddComponentParameter(120, "EmptyNote", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_trav is { TooLong: true } ? "Choose Day, Week, 4 weeks or Pay period, or shorter dates." : ""));
            builder.AddComponentParameter(121, "TotalNote", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Footer));
            builder.AddComponentParameter(122, "PageSize", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(100));
            // Both travel grids share TravelFailureContent and the same loading rule, because both
            // show the one _trav result.
            builder.AddComponentParameter(123, "Failure", (object)TravelFailureContent);
            builder.AddComponentParameter(124, "Toolbar", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridToolbar>(GridToolbar.Full));
            builder.AddComponentParameter(125, "Tiles", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridTiles<EvtaRel.UI.People.HoursPane.TravelGap>>(TilesOf<TravelGap>(GapSegments, "Gaps")));
            // Both travel grids are given TravelBy as BarExtras, so the same bar content appears
            // whichever form _byShift picks.
            builder.AddComponentParameter(126, "BarExtras", (object)TravelBy);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // This is the per-person form of the travel view. Its rows are keyed by PersonId, so there
        // is one row per person.
        if (_travel && !_byShift && !_overview && read is not null)
        {
            builder.OpenElement(127, "div");
            builder.AddAttribute(128, "class", "hrl-list");
            builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursTravelRowDto>>(129);
            builder.AddComponentParameter(130, "StateKey", (object)"people.hours.v3.travel");
            builder.AddComponentParameter(131, "TeamMenu", (object)TeamMenu);
            builder.AddComponentParameter(132, "TeamLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TeamLabel));
            builder.AddComponentParameter(133, "Columns", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursTravelRowDto>>>(_travelColumns));
            // The per-person grid reads TravelShown, while the gap grid reads GapsShown.
            builder.AddComponentParameter(134, "Rows", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursTravelRowDto>>(TravelShown));
            builder.AddComponentParameter(135, "Title", (object)"Travel between shifts");
            builder.AddComponentParameter(136, "SearchPlaceholder", (object)"Search person");
            builder.AddComponentParameter(137, "InitialSort", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_travelSort));
            builder.AddComponentParameter(138, "InitialThen", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_initialThen));
            builder.AddComponentParameter(139, "RowKey", (object)new Func<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursTravelRowDto, object>(r => r.PersonId.ToString()));
            builder.AddComponentParameter(140, "PopOut", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
            // Clicking a person row calls OpenTravel with that row.
            builder.AddComponentParameter(141, "OnRowClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursTravelRowDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursTravelRowDto>(this, OpenTravel)));
            builder.AddComponentParameter(142, "Loading", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(_trav is null && _travFailure is null ? new EvtaRel.UI.Components.GridLoading("Working out the travel", null) : null));
            builder.AddComponentParameter(143, "CountNoun", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(_staffNoun));
            builder.AddComponentParameter(144, "EmptyTitle", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TravelEmptyTitle));
            builder.AddComponentParameter(145, "EmptyNote", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_trav is { TooLong: true } ? "Choose Day, Week, 4 weeks or Pay period, or shorter dates." : ""));
            builder.AddComponentParameter(146, "TotalNote", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Footer));
            builder.AddComponentParameter(147, "PageSize", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(100));
            builder.AddComponentParameter(148, "Failure", (object)TravelFailureContent);
            builder.AddComponentParameter(149, "Toolbar", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridToolbar>(GridToolbar.Full));
            // The tiles come from TravelSegments under the same label as the grid's title.
            builder.AddComponentParameter(150, "Tiles", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridTiles<Raldalio.Application.DTOs.AppointmentCentre.ApptHoursTravelRowDto>>(TilesOf<ApptHoursTravelRowDto>(TravelSegments, "Travel between shifts")));
            builder.AddComponentParameter(151, "BarExtras", (object)TravelBy);
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Matches use the same line type as the client grid and are keyed the same way, by
        // ServiceLineId, so one client can appear once for each service line.
        if (_matches && !_overview && read is not null)
        {
            builder.OpenElement(152, "div");
            builder.AddAttribute(153, "class", "hrl-list");
            builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>>(154);
            builder.AddComponentParameter(155, "StateKey", (object)"people.hours.v3.matches");
            builder.AddComponentParameter(156, "TeamMenu", (object)TeamMenu);
            builder.AddComponentParameter(157, "TeamLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TeamLabel));
            builder.AddComponentParameter(158, "Columns", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>>>(_matchColumns));
            // The rows come from MatchShown, not from _lineShown, so this grid can show a
            // different set of lines from the client grid.
            builder.AddComponentParameter(159, "Rows", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>>(MatchShown));
            builder.AddComponentParameter(160, "Title", (object)"Matches");
            // The search placeholder covers both client and person, since a matches row can be
            // found by either.
            builder.AddComponentParameter(161, "SearchPlaceholder", (object)"Search client or person");
            builder.AddComponentParameter(162, "InitialSort", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_matchSort));
            builder.AddComponentParameter(163, "InitialThen", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_initialThen));
            builder.AddComponentParameter(164, "RowKey", (object)new Func<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto, object>(r => r.ServiceLineId.ToString()));
            builder.AddComponentParameter(165, "PopOut", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
            // Matches come from the main read, so they share _loading and FailureContent with the
            // client and staff lists, unlike the availability and travel grids.
            builder.AddComponentParameter(166, "Loading", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(_loading));
            // Matches count lines with _lineNoun, the same noun as the client grid.
            builder.AddComponentParameter(167, "CountNoun", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(_lineNoun));
            // The empty title follows the quick tile. With no tile there are no short lines. With
            // the matched tile, no line has a match. With any other tile, every short line has
            // one.
            builder.AddComponentParameter(168, "EmptyTitle", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(
                _quick is null ? "No line is short of its hours in this scope"
                : _quick == MatchedKey ? "No short line has a match"
                : "Every short line has a match"));
            builder.AddComponentParameter(169, "EmptyNote", (object)"");
            builder.AddComponentParameter(170, "TotalNote", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Footer));
            builder.AddComponentParameter(171, "PageSize", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(100));
            builder.AddComponentParameter(172, "Failure", (object)FailureContent);
            builder.AddComponentParameter(173, "Toolbar", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridToolbar>(GridToolbar.Full));
            // The tiles come from MatchSegments. The EmptyTitle above compares the chosen tile
            // with MatchedKey.
            builder.AddComponentParameter(174, "Tiles", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridTiles<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>>(TilesOf<ApptPeopleHoursLineDto>(MatchSegments, "Matches")));
            builder.CloseComponent();
            builder.CloseElement();
        }

        // The client or staff list is always rendered, even before a read loads and while another
        // view is showing. data-away marks it as set aside instead of removing it.
        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "hrl-list");
        // data-away is set only when another view is active and a read exists, because without a
        // read no other view is drawn to replace this list.
        builder.AddAttribute(177, "data-away", (_overview || _matches || _availability || _travel) && read is not null ? "1" : null);
        // _staff chooses the staff grid or the client grid. Only one is in the tree at a time, and
        // each has its own StateKey, columns and captured reference.
        if (_staff)
        {
            // Only the two base grids pass OutsideTeam and OnFiltersChange, so filters set in the
            // list views above never reach FiltersChanged.
            builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursStaffDto>>(178);
            builder.AddComponentParameter(179, "StateKey", (object)"people.hours.v3.staff");
            builder.AddComponentParameter(180, "TeamMenu", (object)TeamMenu);
            // OutsideTeam is given _staffOutside here and _lineOutside in the client grid, each
            // matching its grid's row type.
            builder.AddComponentParameter(181, "OutsideTeam", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursStaffDto>>(_staffOutside));
            builder.AddComponentParameter(182, "TeamLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TeamLabel));
            builder.AddComponentParameter(183, "Columns", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursStaffDto>>>(_staffColumns));
            // The staff rows come from the field _staffShown, unlike the list views above, which
            // read properties.
            builder.AddComponentParameter(184, "Rows", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursStaffDto>>(_staffShown));
            builder.AddComponentParameter(185, "Title", (object)"Staff hours");
            builder.AddComponentParameter(186, "SearchPlaceholder", (object)"Search person");
            // Both base grids start from _initialSort and _initialThen.
            builder.AddComponentParameter(187, "InitialSort", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_initialSort));
            builder.AddComponentParameter(188, "InitialThen", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_initialThen));
            builder.AddComponentParameter(189, "RowKey", (object)new Func<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursStaffDto, object>(r => r.PersonId.ToString()));
            builder.AddComponentParameter(190, "PopOut", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
            // Clicking a staff row calls OpenStaff with that row.
            builder.AddComponentParameter(191, "OnRowClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursStaffDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursStaffDto>(this, OpenStaff)));
            // _loading is passed as it is, so the base grids and the matches grid show the same
            // loading state for the main read.
            builder.AddComponentParameter(192, "Loading", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(_loading));
            builder.AddComponentParameter(193, "CountNoun", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(_staffNoun));
            // EmptyTitle is the same property for the staff and client grids.
            builder.AddComponentParameter(194, "EmptyTitle", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(EmptyTitle));
            builder.AddComponentParameter(195, "EmptyNote", (object)"");
            builder.AddComponentParameter(196, "TotalNote", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Footer));
            builder.AddComponentParameter(197, "PageSize", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(100));
            builder.AddComponentParameter(198, "Failure", (object)FailureContent);
            // The flag tells FiltersChanged which list the filters came from. It is true here for
            // staff and false in the client grid below.
            builder.AddComponentParameter(199, "OnFiltersChange", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<EvtaRel.UI.Components.GridFilterSet>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<EvtaRel.UI.Components.GridFilterSet>(this, (GridFilterSet set) => FiltersChanged(true, set))));
            builder.AddComponentParameter(200, "Toolbar", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridToolbar>(GridToolbar.Full));
            // BandSegments takes the same true-for-staff flag as FiltersChanged, so the tiles and
            // the filter handler agree on which list this is.
            builder.AddComponentParameter(201, "Tiles", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridTiles<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursStaffDto>>(TilesOf<ApptPeopleHoursStaffDto>(BandSegments(true), "Staff hours")));
            // The reference is set during rendering once the grid exists. Since this grid stays in
            // the tree while other views show, _staffGrid keeps pointing at it.
            builder.AddComponentReferenceCapture(202, grid =>
            {
                _staffGrid = (DsDataGrid<ApptPeopleHoursStaffDto>)grid;
            });
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<EvtaRel.UI.Components.DsDataGrid<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>>(203);
            builder.AddComponentParameter(204, "StateKey", (object)"people.hours.v3.clients");
            builder.AddComponentParameter(205, "TeamMenu", (object)TeamMenu);
            // Client rows come from _lineShown, and rows outside the team from _lineOutside.
            builder.AddComponentParameter(206, "OutsideTeam", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>>(_lineOutside));
            builder.AddComponentParameter(207, "TeamLabel", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TeamLabel));
            builder.AddComponentParameter(208, "Columns", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.GridColumn<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>>>(_lineColumns));
            builder.AddComponentParameter(209, "Rows", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>>(_lineShown));
            builder.AddComponentParameter(210, "Title", (object)"Client hours");
            builder.AddComponentParameter(211, "SearchPlaceholder", (object)"Search client");
            builder.AddComponentParameter(212, "InitialSort", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_initialSort));
            builder.AddComponentParameter(213, "InitialThen", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridSort>(_initialThen));
            // Client rows are keyed by ServiceLineId, so one client with several service lines
            // gives several rows.
            builder.AddComponentParameter(214, "RowKey", (object)new Func<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto, object>(r => r.ServiceLineId.ToString()));
            builder.AddComponentParameter(215, "PopOut", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(false));
            // Clicking a client line calls OpenLine with that line.
            builder.AddComponentParameter(216, "OnRowClick", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>(this, OpenLine)));
            builder.AddComponentParameter(217, "Loading", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridLoading>(_loading));
            builder.AddComponentParameter(218, "CountNoun", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridCountNoun>(_lineNoun));
            builder.AddComponentParameter(219, "EmptyTitle", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(EmptyTitle));
            builder.AddComponentParameter(220, "EmptyNote", (object)"");
            builder.AddComponentParameter(221, "TotalNote", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Footer));
            builder.AddComponentParameter(222, "PageSize", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<int>(100));
            builder.AddComponentParameter(223, "Failure", (object)FailureContent);
            // false marks these filter changes as coming from the client list.
            builder.AddComponentParameter(224, "OnFiltersChange", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<EvtaRel.UI.Components.GridFilterSet>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<EvtaRel.UI.Components.GridFilterSet>(this, (GridFilterSet set) => FiltersChanged(false, set))));
            builder.AddComponentParameter(225, "Toolbar", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridToolbar>(GridToolbar.Full));
            // Client tiles come from BandSegments(false), the client form of the same segments the
            // staff grid uses.
            builder.AddComponentParameter(226, "Tiles", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EvtaRel.UI.Components.GridTiles<Raldalio.Application.DTOs.AppointmentCentre.ApptPeopleHoursLineDto>>(TilesOf<ApptPeopleHoursLineDto>(BandSegments(false), "Client hours")));
            builder.AddComponentReferenceCapture(227, grid =>
            {
                // _lineGrid is set whenever the client grid is drawn, just as _staffGrid is for
                // the staff grid.
                _lineGrid = (DsDataGrid<ApptPeopleHoursLineDto>)grid;
            });
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(228, "\r\n\r\n    ");
        // The request drawer is always in the tree. Open follows _requestOpen, and closing goes
        // through CloseRequest.
        builder.OpenComponent<EvtaRel.UI.Components.DsDrawer>(229);
        builder.AddComponentParameter(230, "Open", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_requestOpen));
        builder.AddComponentParameter(231, "OnClose", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, CloseRequest)));
        builder.AddComponentParameter(232, "Kicker", (object)"Availability request");
        // With no team label, the drawer falls back to a generic title.
        builder.AddComponentParameter(233, "Title", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(TeamLabel ?? "Your staff"));
        builder.AddComponentParameter(234, "SaveLabel", (object)"Send request");
        builder.AddComponentParameter(235, "CloseLabel", (object)"Cancel");
        // Sending needs at least one person to ask, a message that is not blank, and no send
        // already running. A message of only spaces does not count.
        builder.AddComponentParameter(236, "CanSave", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(RequestPeople.Count > 0 && !string.IsNullOrWhiteSpace(_requestMessage) && !_requestBusy));
        // While a send is running, Busy shows "Sending…" and CanSave above is false, so the same
        // request cannot be sent twice at once.
        builder.AddComponentParameter(237, "Busy", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_requestBusy));
        builder.AddComponentParameter(238, "BusyLabel", (object)"Sending…");
        // Saving calls SendRequestAsync. Its failure text comes back through _requestFailure,
        // which is passed on as Failure.
        builder.AddComponentParameter(239, "OnSave", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, SendRequestAsync)));
        builder.AddComponentParameter(240, "Failure", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_requestFailure));
        // The drawer counts as dirty only once a message with text has been typed. Changing who is
        // asked or the due date alone does not make it dirty.
        builder.AddComponentParameter(241, "Dirty", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(!string.IsNullOrWhiteSpace(_requestMessage)));
        // The drawer body holds three fields in order: who to ask, the due day, and the message.
        builder.AddAttribute(242, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)(content =>
        {
            content.OpenElement(243, "div");
            content.AddAttribute(244, "class", "dfield");
            content.AddMarkupContent(245, "<span class=\"dlab\">Staff</span>\r\n                ");
            content.OpenComponent<EvtaRel.UI.Components.DsSegmentScope>(246);
            content.AddComponentParameter(247, "AriaLabel", (object)"Staff to ask");
            // Choosing who only stores _requestWho. The re-render that follows adds or removes the
            // tick list below, because that list depends on the "pick" value.
            content.AddComponentParameter(248, "Segments", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.DsSegmentScope.Segment>>(RequestWho));
            content.AddComponentParameter(249, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_requestWho));
            content.AddComponentParameter(250, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, (string who) =>
            {
                _requestWho = who;
            })));
            content.CloseComponent();
            // The tick list appears only for the "pick" choice. The other choices ask the people
            // in RequestPeople without a per-person pick.
            if (_requestWho == "pick")
            {
                content.OpenElement(251, "div");
                content.AddAttribute(252, "class", "hrl-pick");
                // The tick list shows RequestItems, and the ticks are kept as a set of int ids in
                // _requestTicked.
                content.OpenComponent<EvtaRel.UI.Components.DsTickList>(253);
                content.AddComponentParameter(254, "Items", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.TickItem>>(RequestItems));
                content.AddComponentParameter(255, "Ticked", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlySet<int>>(_requestTicked));
                content.AddComponentParameter(256, "TickedChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.Collections.Generic.IReadOnlySet<int>>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.Collections.Generic.IReadOnlySet<int>>(this, (System.Collections.Generic.IReadOnlySet<int> ticked) =>
                {
                    // ToHashSet copies the ticked ids, so the pane keeps its own set instead of
                    // holding the instance the tick list passed in.
                    _requestTicked = ticked.ToHashSet();
                })));
                content.AddComponentParameter(257, "ItemsLabel", (object)"Staff");
                content.AddComponentParameter(258, "SearchPlaceholder", (object)"Search staff");
                content.CloseComponent();
                content.CloseElement();
            }
            content.OpenElement(259, "span");
            content.AddAttribute(260, "class", "dhint");
            // The RequestWhoWords hint is shown for every choice, including "pick".
            content.AddContent(261, RequestWhoWords);
            content.CloseElement();
            // When the list is narrowed by a search, tile or filter, only the shown staff are
            // asked. This hint says how to widen it. It is hidden for "pick", where the ticks
            // decide.
            if (_requestNarrowed && _requestWho != "pick")
            {
                content.AddMarkupContent(262, "<span class=\"dhint\">Only the staff the list shows are asked. To ask more, close this and clear the search, the tile or the filters first.</span>");
            }
            content.CloseElement();
            content.AddMarkupContent(263, "\r\n            ");
            content.OpenElement(264, "label");
            content.AddAttribute(265, "class", "dfield");
            content.AddMarkupContent(266, "<span class=\"dlab\">Due</span>\r\n                ");
            // This date field is the string form of DsDateField, so Min and Value are text while
            // _requestDue is a DateTime. SetRequestDue receives the text the field sends back.
            content.OpenComponent<EvtaRel.UI.Components.DsDateField<string>>(267);
            // Min and Value use the same yyyy-MM-dd text as the date field, and Today is the
            // earliest due day that can be chosen.
            content.AddComponentParameter(268, "Min", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(Today.ToString("yyyy-MM-dd")));
            content.AddComponentParameter(269, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_requestDue.ToString("yyyy-MM-dd")));
            content.AddComponentParameter(270, "ValueChanged", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, SetRequestDue)));
            content.CloseComponent();
            content.CloseElement();
            content.AddMarkupContent(271, "\r\n            ");
            content.OpenElement(272, "label");
            content.AddAttribute(273, "class", "dfield");
            content.AddMarkupContent(274, "<span class=\"dlab\">Message</span>\r\n                ");
            content.OpenElement(275, "textarea");
            content.AddAttribute(276, "rows", "3");
            content.AddAttribute(277, "aria-required", "true");
            // The textarea caps the message at 500 characters.
            content.AddAttribute(278, "maxlength", 500);
            // value is written from _requestMessage on each render, and oninput writes it back on
            // every keystroke, so the box and the field stay in step.
            content.AddAttribute(279, "value", _requestMessage);
            content.AddAttribute(280, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) =>
            {
                // A null event value leaves the message null, which CanSave and Dirty treat the
                // same as an empty message.
                _requestMessage = e.Value?.ToString();
            }));
            content.CloseElement();
            content.AddMarkupContent(281, "\r\n                ");
            // DsGrammar is given the same message text the textarea shows.
            content.OpenComponent<EvtaRel.UI.Components.DsGrammar>(282);
            content.AddComponentParameter(283, "Value", (object)Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(_requestMessage));
            content.AddComponentParameter(284, "Label", (object)"Message");
            content.CloseComponent();
            content.AddMarkupContent(285, "\r\n                ");
            content.AddMarkupContent(286, "<span class=\"dhint\">Staff see this message when the request opens on their phone.</span>");
            content.CloseElement();
            content.AddMarkupContent(287, "\r\n            ");
            // This closing hint is fixed text, shown whatever is chosen above.
            content.AddMarkupContent(288, "<span class=\"dhint\">Each person is asked on their phone for the times they can and cannot work, and how they take lunch. From the day after the due day they can no longer put it off.</span>");
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
