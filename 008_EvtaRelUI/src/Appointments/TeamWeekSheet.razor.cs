/*
 * Renders one week of roster shifts as an ARIA grid: a header row holding a staff/clients switch,
 * one button per day and an hours column, then one row per member built by RosterWeekSheet.Rows
 * from Days, the filtered People, Visits and a roster context. Each cell lists shift buttons with
 * their ghost entries and an optional "more" button. Clicks go to the base class's OpenAsync and
 * popup state. Menus, focus, day, mode and slide requests go to the parent through OnContext,
 * OnFocus, OnDay, OnClients and OnSlide. The header and every row get the same grid-template
 * string so their columns line up, and a single RosterPopup at the end shows whatever card the
 * base class has open.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Appointments.Grid;
using EvtaRel.UI.Appointments.TeamRoster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The Team week as a sheet: members down the side, a column per day and a total of hours
/// per row. A strip in the corner switches the rows between staff and clients. Scrolling is
/// the host's.
/// </summary>
public class TeamWeekSheet : TeamLaneBase
{
    /// <summary>
    /// Key of the Staff segment; OnMode treats any key other than ClientsKey as staff, so only the
    /// clients key reports true.
    /// </summary>
    const string StaffKey = "staff";
    const string ClientsKey = "clients";

    // The day columns share what is left, never under this floor.
    const string DayFloor = "calc(var(--font-size-caption) * 11)";
    /// <summary>
    /// Hour added to the day a lane resolves to when the empty-lane menu offers a new shift, so a
    /// Monday lane proposes Monday at 09:00.
    /// </summary>
    const int NewShiftHour = 9;

    /// <summary>
    /// Selects which segment the strip shows as active. The component never flips it itself:
    /// picking a segment only asks the parent through OnClients, and the strip moves once the
    /// parent passes the new value back.
    /// </summary>
    [Parameter] public bool Clients { get; set; }

    /// <summary>How many staff there are, for the Staff segment's count.</summary>
    [Parameter] public int StaffCount { get; set; }

    /// <summary>How many clients there are, for the Clients segment's count; <c>null</c> where it is not known.</summary>
    [Parameter] public int? ClientsCount { get; set; }

    [Parameter] public EventCallback<bool> OnClients { get; set; }
    [Parameter] public DateTime Today { get; set; }
    /// <summary>
    /// The viewer's id, handed to TeamLanes.Sub so each person row's subtitle can be worded
    /// relative to the viewer.
    /// </summary>
    [Parameter, EditorRequired] public int Me { get; set; }
    [Parameter, EditorRequired] public IReadOnlyList<ApptPersonDto> People { get; set; } = Array.Empty<ApptPersonDto>();

    /// <summary>Whose shifts this shows.</summary>
    [Parameter] public RosterContext? Context { get; set; }
    /// <summary>
    /// The count of Days sets how many repeat columns the grid template declares and how many
    /// header cells are drawn. Inert rows also emit one empty cell per day, so every row spans the
    /// same number of columns.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<DateTime> Days { get; set; } = Array.Empty<DateTime>();
    [Parameter] public IReadOnlyList<LayoutVisit> Visits { get; set; } = Array.Empty<LayoutVisit>();

    /// <summary>The member the narrow pane has open, shown with the mark the day page uses.</summary>
    [Parameter] public int? FocusPersonId { get; set; }
    [Parameter] public bool PanelWide { get; set; }
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }
    [Parameter] public EventCallback<RosterMenuRequest> OnContext { get; set; }
    [Parameter] public EventCallback<int> OnFocus { get; set; }
    [Parameter] public EventCallback<DateTime> OnDay { get; set; }

    /// <summary>
    /// Options the base class uses for its lanes; the walk selector matches the data-walk
    /// attributes rendered on name buttons, shift lines, cells and "more" buttons.
    /// </summary>
    protected override object LaneOptions => new { carry = "x", walk = "[data-walk]", order = false, wide = false };

    /// <summary>
    /// Rebuilt on every read, so the counts always match the current parameters; a null
    /// ClientsCount goes through unchanged.
    /// </summary>
    IReadOnlyList<DsSegmentScope.Segment> Modes => new[]
    {
        new DsSegmentScope.Segment(StaffKey, "Staff", StaffCount),
        new DsSegmentScope.Segment(ClientsKey, "Clients", ClientsCount),
    };

    /// <summary>
    /// Turns the strip's selected key into the bool the parent expects: "clients" gives true,
    /// "staff" or anything else gives false.
    /// </summary>
    Task OnMode(string key) => OnClients.InvokeAsync(key == ClientsKey);

    /// <summary>An attribute rendered only when it has something to say, so a value that is
    /// absent reads as absent rather than an empty string.</summary>
    static string? Attr(string? value) => string.IsNullOrEmpty(value) ? null : value;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Without a Context, a new one carrying only Today as Now is used, so today marks and row
        // building still have a date to compare against.
        var context = Context ?? new RosterContext { Now = Today };
        var people = TeamLanes.People(People);
        var rows = RosterWeekSheet.Rows(Days, people, Visits, context);
        // A 200px name column, then one column per day sharing the remaining width but never
        // narrower than DayFloor, then 76px for hours; with seven days this reads
        // repeat(7,minmax(…,1fr)). The same string is set on the header and on each row.
        var columns = $"grid-template-columns:200px repeat({Days.Count},minmax({DayFloor},1fr)) 76px";
        var mode = Clients ? ClientsKey : StaffKey;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rtm-sheet");
        builder.AddAttribute(2, "role", "grid");
        builder.AddAttribute(3, "aria-label", $"Team week, {mode} by day");
        // One more than the body rows, because the header row counts too.
        builder.AddAttribute(4, "aria-rowcount", rows.Count + 1);
        // Hands the root element to the base class's Root.
        builder.AddElementReferenceCapture(5, value => Root = value);

        // Header row: the mode strip, one column per day, then the hours total.
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "dh mrow mh");
        builder.AddAttribute(8, "role", "row");
        builder.AddAttribute(9, "style", columns);

        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "rtm-sw");
        builder.AddAttribute(12, "role", "columnheader");
        builder.OpenComponent<DsKindStrip>(13);
        builder.AddComponentParameter(14, "Bare", true);
        builder.AddComponentParameter(15, "AriaLabel", "Rows");
        builder.AddComponentParameter(16, "Segments", Modes);
        builder.AddComponentParameter(17, "Value", mode);
        builder.AddComponentParameter(18, "ValueChanged", EventCallback.Factory.Create<string>(this, OnMode));
        builder.CloseComponent();
        builder.CloseElement();

        foreach (var date in Days)
        {
            var day = date.Date;
            // Saturday and Sunday columns get the weekend mark.
            var weekend = day.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday;
            builder.OpenElement(19, "span");
            builder.AddAttribute(20, "role", "columnheader");
            builder.AddAttribute(21, "data-we", RosterMarks.On(weekend));
            // Today is judged against context.Now rather than the machine clock, so a supplied
            // context decides which column is marked.
            builder.AddAttribute(22, "data-today", RosterMarks.On(day == context.Now.Date));
            builder.OpenElement(23, "button");
            builder.AddAttribute(24, "type", "button");
            builder.AddAttribute(25, "class", "rtm-sd");
            builder.AddAttribute(26, "title", "Show this day in the Team view");
            builder.AddAttribute(27, "aria-label", $"Show {day.ToString("dddd d MMMM", RosterView.En)} in the Team view");
            // The lambda captures the loop-local day, so each header button reports its own date;
            // the time part was dropped on the line above.
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDay.InvokeAsync(day)));
            builder.OpenElement(29, "b");
            builder.AddContent(30, day.ToString("ddd", RosterView.En));
            builder.CloseElement();
            builder.OpenElement(31, "span");
            builder.AddContent(32, day.ToString("d MMM", RosterView.En));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // Static markup for the header's last column, matching the 76px hours column in the
        // template.
        builder.AddMarkupContent(33, "<span role=\"columnheader\">Hours</span>");
        builder.CloseElement();

        foreach (var row in rows)
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "mrow rtm-sr");
            builder.AddAttribute(36, "role", "row");
            builder.AddAttribute(37, "style", columns);
            // Inert rows carry no walk-row key, because null attributes are not rendered.
            builder.AddAttribute(38, "data-walk-row", row.Inert ? null : row.Key);
            // Keys each row so Blazor keeps its elements matched when rows reorder between
            // renders; row keys must be unique, because Blazor rejects duplicate keys among
            // siblings.
            builder.SetKey(row.Key);
            builder.AddContent(39, Name(row));

            // An inert row still renders one empty gridcell per day, so its hours cell lands in
            // the last column like the others.
            if (row.Inert)
            {
                // An inert row keeps its day columns, but empty.
                foreach (var _ in Days)
                    builder.AddMarkupContent(40, "<span class=\"rtm-sc\" role=\"gridcell\"></span>");
            }
            else
            {
                foreach (var cell in row.Cells)
                {
                    builder.OpenElement(41, "div");
                    builder.AddAttribute(42, "class", "rtm-sc");
                    builder.AddAttribute(43, "role", "gridcell");
                    builder.AddAttribute(44, "data-lane", cell.Lane);
                    builder.AddAttribute(45, "data-walk");
                    // Each cell's date is compared with the same context date as the header, so
                    // the today column is marked top to bottom.
                    builder.AddAttribute(46, "data-today", RosterMarks.On(cell.Date == context.Now.Date));
                    builder.AddAttribute(47, "aria-label", RosterWeekSheet.CellName(row, cell));

                    foreach (var line in cell.Lines)
                    {
                        builder.OpenElement(48, "button");
                        builder.AddAttribute(49, "type", "button");
                        builder.AddAttribute(50, "class", "mc rtm-sl");
                        builder.AddAttribute(51, "data-walk");
                        builder.AddAttribute(52, "data-key", line.Key);
                        // Attr drops empty colours and tones, so the attribute is omitted rather
                        // than rendered blank.
                        builder.AddAttribute(53, "data-kc", Attr(line.KindColour));
                        builder.AddAttribute(54, "data-tone", Attr(line.ToneKey));
                        builder.AddAttribute(55, "data-tmw", GridCards.MonthStartAttr(GridCards.MonthStartEm(line.Time, line.Word, false)));
                        builder.AddAttribute(56, "data-sel", RosterMarks.On(line.Selected));
                        builder.AddAttribute(57, "data-lv", line.Leave ? "1" : null);
                        builder.AddAttribute(58, "data-ph", line.HolidayKey);
                        builder.AddAttribute(59, "data-away", line.Away ? "1" : null);
                        builder.AddAttribute(60, "aria-label", GridCards.AccessibleName(line, false));
                        // A plain click opens the line. A shift-click opens the ghost story
                        // instead, but only when the line has ghosts (see PressAsync).
                        builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => PressAsync(e, line, row.Side)));
                        builder.AddAttribute(62, "oncontextmenu", EventCallback.Factory.Create<MouseEventArgs>(this, e => LineMenuAsync(e, line, row.Side)));
                        // Stops the browser's own menu, so only the app's menu from LineMenuAsync
                        // appears.
                        builder.AddEventPreventDefaultAttribute(63, "oncontextmenu", true);

                        builder.OpenElement(64, "span");
                        builder.AddAttribute(65, "class", "rgd-sw");
                        builder.AddAttribute(66, "data-kc", Attr(line.KindColour));
                        builder.AddAttribute(67, "aria-hidden", "true");
                        builder.CloseElement();
                        builder.AddMarkupContent(68, " ");
                        builder.OpenElement(69, "span");
                        builder.AddAttribute(70, "class", "tm");
                        builder.AddContent(71, line.Time);
                        builder.CloseElement();
                        builder.AddMarkupContent(72, " ");
                        builder.OpenElement(73, "span");
                        builder.AddAttribute(74, "class", "tt");
                        builder.AddContent(75, line.Title);
                        builder.CloseElement();
                        builder.AddMarkupContent(76, " ");
                        builder.OpenComponent<TwoPlaceMark>(77);
                        builder.AddComponentParameter(78, "Card", line);
                        builder.CloseComponent();
                        // The tag span appears only when the line has a word; the same word also
                        // fed data-tmw above.
                        if (!string.IsNullOrEmpty(line.Word))
                        {
                            builder.OpenElement(79, "span");
                            builder.AddAttribute(80, "class", "tag");
                            builder.AddAttribute(81, "data-t", Attr(line.WordKey));
                            builder.AddContent(82, line.Word);
                            builder.CloseElement();
                        }
                        // Hover details are built from the line and the row's side, so the same
                        // shift can read differently on staff and client rows.
                        builder.OpenComponent<RosterHoverTemplate>(83);
                        builder.AddComponentParameter(84, "Hover", RosterHover.Of(line, row.Side));
                        builder.CloseComponent();
                        builder.CloseElement();

                        // Each ghost is drawn after its line as a separate span. It is hidden from
                        // assistive tech, so screen readers hear only the line's own label.
                        // Clicking any ghost opens the same story as a shift-click on the line.
                        foreach (var ghost in line.Ghosts)
                        {
                            builder.OpenElement(85, "span");
                            builder.AddAttribute(86, "class", "rtm-sg");
                            // The tip is built from a one-element array, so each ghost shows only
                            // its own entry.
                            builder.AddAttribute(87, "title", RosterGhosts.TipOf(new[] { ghost }));
                            builder.AddAttribute(88, "aria-hidden", "true");
                            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(RosterGhosts.Story(line), row.Side)));
                            builder.OpenElement(90, "span");
                            builder.AddAttribute(91, "class", "tm");
                            builder.AddContent(92, ghost.Time);
                            builder.CloseElement();
                            builder.OpenElement(93, "span");
                            builder.AddAttribute(94, "class", "tt");
                            builder.AddContent(95, ghost.FirstName);
                            builder.CloseElement();
                            builder.OpenElement(96, "span");
                            builder.AddAttribute(97, "class", "wd");
                            builder.AddContent(98, ghost.Word);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                    }

                    // The "more" button appears only when the cell has overflow. Its label names
                    // the cell's full count, for example "+3 more: list all 7 shifts" when
                    // MoreLabel is "+3 more" and Count is 7.
                    if (cell.More is { } more)
                    {
                        builder.OpenElement(99, "button");
                        builder.AddAttribute(100, "type", "button");
                        builder.AddAttribute(101, "class", "rtm-sm");
                        builder.AddAttribute(102, "data-walk");
                        builder.AddAttribute(103, "data-key", more.Key);
                        builder.AddAttribute(104, "aria-label", $"{cell.MoreLabel}: list all {cell.Count} shifts");
                        builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(more, row.Side)));
                        builder.AddContent(106, cell.MoreLabel);
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
            }

            builder.OpenElement(107, "span");
            builder.AddAttribute(108, "class", "tot");
            builder.AddAttribute(109, "role", "gridcell");
            // The row's hours text is shown as RosterWeekSheet computed it; no summing happens
            // here.
            builder.AddContent(110, row.Hours);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<RosterPopup>(111);
        builder.AddComponentParameter(112, "Card", PopupCard);
        // The popup uses the side it was opened from when the base class has one, otherwise the
        // sheet's own context.
        builder.AddComponentParameter(113, "Context", PopupSide ?? context);
        builder.AddComponentParameter(114, "At", PopupAt);
        builder.AddComponentParameter(115, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, PopupSlideAsync));
        builder.AddComponentParameter(116, "OnClose", EventCallback.Factory.Create(this, ClosePopup));
        // Menu requests from inside the popup go straight to the parent's OnContext.
        builder.AddComponentParameter(117, "OnContext", EventCallback.Factory.Create<RosterMenuRequest>(this, OnContext));
        builder.CloseComponent();

        // Closes the grid root opened at the top.
        builder.CloseElement();
    }

    /// <summary>
    /// Handles a right-click on an empty part of a lane. It does nothing if the lane string does
    /// not resolve or no parent listens. Otherwise it offers a new shift with no card key, starting
    /// at NewShiftHour on that day, for the lane's worker, at the pointer position.
    /// </summary>
    protected override Task OnMenuAsync(string lane, double at, double x, double y)
    {
        if (TeamLanes.Lane(lane) is not { } hit || !OnContext.HasDelegate) return Task.CompletedTask;
        var (day, workerId) = hit;
        var head = GridCards.SlotHead(day).Item1;
        // An open-shifts lane has no member, so it reads as open shifts.
        var who = workerId is { } id ? People.FirstOrDefault(p => p.Id == id)?.Name : "Open shifts";
        return OnContext.InvokeAsync(new RosterMenuRequest(
            null, day.AddHours(NewShiftHour), workerId, x, y,
            head, who, false, false, null));
    }

    /// <summary>
    /// Slides raised by the base class are forwarded unchanged to the parent.
    /// </summary>
    protected override Task SlideAsync(RosterSlide slide) => OnSlide.InvokeAsync(slide);

    /// <summary>
    /// Builds the row header. Only a real person row, when a parent listens to OnFocus, becomes a
    /// focus button; every other row renders as a plain label with the same structure.
    /// </summary>
    RenderFragment Name(RosterWeekSheet.Row r) => builder =>
    {
        // An open-shifts row, an inert row and a shared row are not a person to open, so they
        // go out as a plain label; an inert row's subtitle gives the member's reason where there is one.
        if (!r.OpenShifts && !r.Inert && !r.Shared && OnFocus.HasDelegate && r.PersonId is { } id)
        {
            // aria-pressed follows focus alone, but the visual selected mark needs the wide panel
            // too, so a narrow pane shows no highlight.
            var focused = FocusPersonId == id;
            builder.OpenElement(118, "span");
            builder.AddAttribute(119, "class", "rtm-sn");
            builder.AddAttribute(120, "role", "rowheader");
            builder.OpenElement(121, "button");
            builder.AddAttribute(122, "type", "button");
            builder.AddAttribute(123, "class", "who");
            builder.AddAttribute(124, "data-walk");
            // The fixed "1" marks this as the focus button; the plain-label branch below never
            // sets it.
            builder.AddAttribute(125, "data-f", "1");
            builder.AddAttribute(126, "data-sel", RosterMarks.On(PanelWide && focused));
            builder.AddAttribute(127, "aria-pressed", RosterMarks.Ar(focused));
            builder.AddAttribute(128, "title", "Show their hours");
            builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnFocus.InvokeAsync(id)));
            builder.OpenElement(130, "b");
            builder.AddContent(131, r.Name);
            builder.CloseElement();
            builder.OpenElement(132, "span");
            builder.AddAttribute(133, "class", "k");
            builder.AddContent(134, Sub(r));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }
        builder.OpenElement(135, "span");
        builder.AddAttribute(136, "class", "rtm-sn");
        builder.AddAttribute(137, "role", "rowheader");
        builder.OpenElement(138, "span");
        builder.AddAttribute(139, "class", "who");
        builder.AddAttribute(140, "data-open", r.OpenShifts ? "1" : null);
        builder.AddAttribute(141, "data-inert", r.Inert ? "1" : null);
        builder.AddAttribute(142, "title", r.Shared ? "Shared with you, to look at" : null);
        builder.OpenElement(143, "b");
        builder.AddContent(144, r.Name);
        builder.CloseElement();
        builder.OpenElement(145, "span");
        builder.AddAttribute(146, "class", "k");
        // An inert row shows the member's inert reason when People has one, otherwise its raw Sub,
        // which does not go through TeamLanes.Sub.
        builder.AddContent(147, r.Inert ? (InertReason(r) ?? r.Sub) : Sub(r));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>How a row's subtitle reads.</summary>
    string Sub(RosterWeekSheet.Row r) => r.OpenShifts
        ? r.Sub : TeamLanes.Sub(r.Sub, r.PersonId, r.IsClient, Me);

    /// <summary>The member's inert reason; <c>null</c> where there is none.</summary>
    string? InertReason(RosterWeekSheet.Row r) => People.FirstOrDefault(p => p.Id == r.PersonId)?.InertReason is { Length: > 0 } rule ? rule : null;

    /// <summary>
    /// The ghost story replaces the line only when Shift is held and ghosts exist; a shift-click on
    /// a line with no ghosts opens the line as a normal click does.
    /// </summary>
    Task PressAsync(MouseEventArgs e, RosterCardModel.Content line, RosterContext side) => e.ShiftKey && line.Ghosts.Count > 0
            ? OpenAsync(RosterGhosts.Story(line), side)
            : OpenAsync(line, side);

    /// <summary>
    /// Builds the menu request for a right-clicked shift line.
    /// </summary>
    Task LineMenuAsync(MouseEventArgs e, RosterCardModel.Content line, RosterContext side)
    {
        // TeamLanes.MenuWords gives the menu's verb and subject for this line on this side; a null
        // verb means the line offers no menu.
        var (verb, who) = TeamLanes.MenuWords(line, side);
        // There is no request when there is no verb, no listener or no member visit, because the
        // request below reads the first member.
        if (verb is null || !OnContext.HasDelegate || line.Members.Count == 0) return Task.CompletedTask;
        // Only the first member visit supplies the worker and the open flag, even when the line
        // groups several visits.
        var visit = line.Members[0];
        // The person is the side's client when there is one, else the visit's worker. The lesson
        // flag is set only for lesson cards on the Workers side. The client id goes last only when
        // the line opens as a client card.
        return OnContext.InvokeAsync(new RosterMenuRequest(line.Key, null,
            side.ClientId ?? visit.WorkerId, e.ClientX, e.ClientY,
            verb, who,
            line.Kind == RosterCardModel.CardKind.Lesson && side.Side == RosterSide.Workers,
            visit.IsOpen,
            line.OpenAsClient ? side.ClientId : null));
    }
}
