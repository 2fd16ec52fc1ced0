/*
 * Renders a booking's Who card by hand with a RenderTreeBuilder. It shows the client rows (or a
 * staff-only line) with a client picker, then the staff rows and open seats with a staff picker,
 * then an optional suggest button. Every handler changes the shared Booking in place and then
 * raises OnChanged, so the owner can re-run its checks and pass back fresh Check and Choices. Each
 * picker is a search box over Choices that leaves out anyone already on the booking. Focus moves
 * after a list closes, a row goes or a seat opens are held in fields until OnAfterRenderAsync,
 * when the new DOM exists. The script module, the list's key walk and the focus landing are made
 * on first use and released in DisposeAsync.
 */
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// The Who card: the client rows, the add-client button and its picker, then
/// the staff rows, the add-staff button and its picker. One client is the
/// default; the group shift switch takes more.
/// </summary>
public class BookWho : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The handlers change this object directly: they add, remove or clear clients, add or remove
    /// staff rows, and empty a worker's seat. The owner only learns of a change through OnChanged,
    /// and every render reads it afresh.
    /// </summary>
    [Parameter, EditorRequired] public ApptBookRequest Booking { get; set; } = null!;
    /// <summary>
    /// Null while the lists are loading. Both pickers then show a loading line instead of "nothing
    /// matches", and names fall back to Check and then to plain wording.
    /// </summary>
    [Parameter] public ApptBookChoicesDto? Choices { get; set; }
    /// <summary>The meeting place is the staff member's own home: no travel, no km.</summary>
    [Parameter] public bool HomeType { get; set; }
    /// <summary>
    /// Results are looked up by client id and by worker id. A null Check gives Clear tones, no
    /// hours and no chips.
    /// </summary>
    [Parameter] public ApptBookCheckDto? Check { get; set; }
    /// <summary>
    /// Only a new booking gets the kind switch at the top of the card.
    /// </summary>
    [Parameter] public bool IsNew { get; set; }
    /// <summary>
    /// One of three conditions for the Suggest staff button. It also needs a client, and an end
    /// later than the start.
    /// </summary>
    [Parameter] public bool Suggest { get; set; }
    /// <summary>
    /// Raised after each change to Booking. Opening or closing a list and typing a search change
    /// only local state, so they do not raise it.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback OnSuggest { get; set; }

    /// <summary>No client: the shift is administrative. Staff-only replaces
    /// the client rows with one line and one button.</summary>
    [Parameter] public bool StaffOnly { get; set; }
    /// <summary>
    /// StaffOnly is never set here. StaffOnlyAsync asks the owner through this callback, and the
    /// card shows whatever value comes back.
    /// </summary>
    [Parameter] public EventCallback<bool> StaffOnlyChanged { get; set; }

    /// <summary>The meeting place starts at the house rather than the office.</summary>
    [Parameter] public bool FromHouse { get; set; }

    /// <summary>The line under Suggest staff; without it the button says
    /// who is free then.</summary>
    [Parameter] public string? Teaser { get; set; }

    /// <summary>The leading staff rows already on the shift: they are left
    /// open rather than removed.</summary>
    [Parameter] public int KeptRows { get; set; }

    /// <summary>A staff member taken replaces the worker on the shift rather
    /// than joining them.</summary>
    [Parameter] public bool SwapsWorker { get; set; }

    /// <summary>Offers supervision in the kind switch.</summary>
    [Parameter] public bool OffersSupervision { get; set; }
    /// <summary>
    /// Raised from ModeAsync in place of any change to _group.
    /// </summary>
    [Parameter] public EventCallback OnSupervision { get; set; }

    /// <summary>Offers block out in the kind switch.</summary>
    [Parameter] public bool OffersBlockOut { get; set; }
    /// <summary>
    /// Raised from ModeAsync in place of any change to _group.
    /// </summary>
    [Parameter] public EventCallback OnBlockOut { get; set; }
    /// <summary>
    /// Used for the focus landing and for importing the drawer script. No JS is touched until a
    /// focus move or a list needs it.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = null!;

    // Read once, on the first parameters, to seed the group switch.
    [Parameter] public bool StartAsGroup { get; set; }
    /// <summary>
    /// The component owns this value after seeding. Only GroupAsync changes it later, so a change
    /// to StartAsGroup or to the client count does not flip it back.
    /// </summary>
    private bool _group;
    /// <summary>
    /// OnParametersSet runs on every parent render. This flag keeps seeding to the first call, so
    /// the user's own switching is not overwritten.
    /// </summary>
    private bool _seeded;

    // Which picker's list is open, which one the key walk is on, and which
    // toggle takes focus back after a list closes.
    private enum Picker { None, Clients, Staff }
    /// <summary>
    /// Only one list is open at a time. Opening one picker replaces the other, because ToggleAsync
    /// and TypeToOpen assign a single value.
    /// </summary>
    private Picker _list = Picker.None;
    /// <summary>
    /// The list the current key walk was built for. OnAfterRenderAsync compares it with _list, so
    /// the walk is rebuilt only when the open list changes, not on each keystroke.
    /// </summary>
    private Picker _walkFor = Picker.None;
    /// <summary>
    /// Set only by CloseList. CloseLists and ToggleAsync leave it alone, so they do not move focus.
    /// </summary>
    private Picker _focusBack = Picker.None;
    /// <summary>A seat just left open: its priority select takes focus after
    /// the next render.</summary>
    private int? _focusSeat;
    /// <summary>
    /// One search text shared by both pickers. It is emptied on each open, close and toggle, so a
    /// list never opens with the other list's search.
    /// </summary>
    private string _query = "";

    /// <summary>
    /// Captured while rendering. _listRef serves both lists, which works because only one list is
    /// open at a time. _staffToggle exists only while the staff list is closed, since the list
    /// replaces the button.
    /// </summary>
    private ElementReference _root, _listRef, _clientToggle, _staffToggle;
    /// <summary>
    /// _js is the imported drawer script, kept for the component's life. _walk is the handle for
    /// the open list's key walk, released whenever the open list changes.
    /// </summary>
    private IJSObjectReference? _js, _walk;
    /// <summary>
    /// Made on the first Land call. OnAfterRenderAsync asks it whether a landing is waiting.
    /// </summary>
    private KeyboardLanding? _landing;
    /// <summary>
    /// Chooses agencies or staff in StaffOptions. Nothing resets it when the list closes, so the
    /// staff list reopens on the side last chosen.
    /// </summary>
    private bool _agencyList;

    /// <summary>
    /// The order of the priority options. Each value is the enum cast to int, and PriorityAsync
    /// parses that text back.
    /// </summary>
    private static readonly CoverPriority[] Priorities =
        [CoverPriority.Low, CoverPriority.Normal, CoverPriority.High, CoverPriority.Urgent];

    /// <summary>The staff list's switch between staff and agencies.</summary>
    private static readonly DsSegment.Option[] ListOptions =
    [
        new("staff", "Staff"),
        new("agencies", "Agencies"),
    ];

    /// <summary>
    /// Sequence numbers are fixed per call site and rise in source order. The diff matches on them,
    /// so new markup needs unused numbers rather than renumbering. Loops repeat the same numbers on
    /// each pass, as Blazor expects.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "abk-cd");
        builder.AddAttribute(2, "aria-labelledby", "abk-who");
        // _root bounds the focus lookups: the landing, the seat's select and the fallback to a
        // client's remove button all search inside this section.
        builder.AddElementReferenceCapture(3, value => _root = value);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "abk-cdh");
        builder.AddMarkupContent(6, "<h3 class=\"abk-cdt\" id=\"abk-who\">Who</h3>");
        // Tag is worked out on each render. When it is null the header holds only the title.
        if (Tag is { } tag)
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "abk-tag");
            builder.AddAttribute(9, "data-t", tag.Tone);
            builder.AddContent(10, tag.Text);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(11, " ");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "abk-cdb");
        // The switch shows Group whenever _group is on, even with one client.
        if (IsNew)
        {
            builder.OpenComponent<BookKindSeg>(14);
            builder.AddComponentParameter(15, "Value", _group ? BookKindSeg.Mode.Group : BookKindSeg.Mode.Single);
            builder.AddComponentParameter(16, "OffersSupervision", OffersSupervision);
            builder.AddComponentParameter(17, "OffersBlockOut", OffersBlockOut);
            builder.AddComponentParameter(18, "OnPick", EventCallback.Factory.Create<BookKindSeg.Mode>(this, ModeAsync));
            builder.CloseComponent();
        }

        // Staff-only replaces the whole client block, including the client alerts and the hours
        // summary below it.
        if (StaffOnly)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "abk-noc");
            builder.AddAttribute(21, "data-tour", "roster-book-staff-only");
            builder.OpenElement(22, "span");
            builder.AddMarkupContent(23, "<b>Staff-only shift</b>");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "abk-k");
            builder.AddContent(26, "Nothing is claimed from a client. ");
            // A staff-only shift that is not at home and does not start from the house reads
            // "Meeting place starts at the office."
            builder.AddContent(27, HomeType
                ? "Done at the staff member's home, with no travel or km."
                : "Meeting place starts at the " + (FromHouse ? "house" : "office") + ".");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(28, " ");
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            builder.AddAttribute(31, "class", "abk-btn");
            // This asks the owner to turn staff-only off and adds no client. The client picker
            // appears on the next render.
            builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StaffOnlyAsync(false)));
            builder.AddContent(33, "Add a client");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "abk-fr");
            builder.AddAttribute(36, "data-tour", "roster-book-client");
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "abk-k");
            builder.AddContent(39, _group ? "Clients" : "Client");
            builder.CloseElement();
            builder.AddMarkupContent(40, " ");
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "abk-wcs");

            // at is copied on each pass because a C# for variable is shared across passes. Without
            // the copy every remove button would capture the final count.
            for (var i = 0; i < Booking.Clients.Count; i++)
            {
                var at = i;
                var client = Booking.Clients[i];
                // The check's entry for this client. It is null when Check is null or has not
                // caught up with a client just added.
                var said = Check?.Clients.FirstOrDefault(x => x.ClientId == client.ClientId);
                var name = ClientName(client.ClientId, said);
                // Service lines come only from the check, so a row has no line choice until the
                // check returns.
                List<ApptServiceLineChoiceDto> lines = said?.Lines ?? [];
                // A line the user chose on the booking wins over the one the check proposes.
                var line = client.ServiceLineId ?? said?.ServiceLineId;
                // Per-row hours show only for a group of two or more. A single client gets the
                // larger summary after the client block instead.
                var hours = _group && Booking.Clients.Count > 1 ? said?.Hours : null;

                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "abk-wc");
                builder.AddAttribute(45, "data-k", "c");
                builder.AddAttribute(46, "data-client-row", at);
                // Client rows never pass the owed flag. Only staff rows use it.
                builder.AddAttribute(47, "data-t", DrawerChecks.CardTone(said?.Level ?? ApptCheckLevel.Clear, false));
                builder.OpenElement(48, "span");
                builder.AddAttribute(49, "class", "abk-av");
                builder.AddAttribute(50, "aria-hidden", "true");
                builder.AddContent(51, DrawerSearch.Initials(name));
                builder.CloseElement();
                builder.AddMarkupContent(52, " ");
                builder.OpenElement(53, "span");
                builder.AddAttribute(54, "class", "abk-wcn");
                builder.OpenElement(55, "b");
                builder.AddContent(56, name);
                builder.CloseElement();
                builder.AddMarkupContent(57, " ");
                builder.OpenElement(58, "span");
                builder.AddAttribute(59, "class", "abk-k");
                // The check's address comes first, then the choice list's. If both are missing the
                // hint line stays empty.
                builder.AddContent(60, said?.Address
                    ?? Choices?.Clients.FirstOrDefault(x => x.Id == client.ClientId)?.Address);
                builder.CloseElement();

                // The select appears only when there are two or more lines. One line is plain
                // text, and no lines shows nothing.
                if (lines.Count > 1)
                {
                    builder.OpenElement(61, "select");
                    builder.AddAttribute(62, "class", "abk-in abk-line");
                    builder.AddAttribute(63, "aria-label", "Service line for " + name);
                    builder.AddAttribute(64, "data-field", "Service line");
                    // With no line chosen the value is empty, which matches the "Choose a line"
                    // option added just below. That option appears only in that case.
                    builder.AddAttribute(65, "value", line?.ToString() ?? "");
                    // The handler writes to this client's own DTO, not to a row index, so it still
                    // hits the right client if rows move.
                    builder.AddAttribute(66, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => LineAsync(client, e)));
                    if (line is null)
                    {
                        builder.OpenElement(67, "option");
                        builder.AddAttribute(68, "value");
                        builder.AddContent(69, "Choose a line");
                        builder.CloseElement();
                    }
                    foreach (var choice in lines)
                    {
                        builder.OpenElement(70, "option");
                        builder.AddAttribute(71, "value", choice.Id);
                        builder.AddContent(72, choice.Name + (choice.Primary ? " (primary)" : ""));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else if (lines.Count == 1)
                {
                    builder.OpenElement(73, "span");
                    builder.AddAttribute(74, "class", "abk-k");
                    builder.AddContent(75, lines[0].Name);
                    builder.CloseElement();
                }

                if (hours is not null)
                {
                    builder.OpenElement(76, "span");
                    builder.AddAttribute(77, "class", "abk-cwh");
                    builder.OpenComponent<ClientHoursBar>(78);
                    builder.AddComponentParameter(79, "Hours", hours);
                    builder.CloseComponent();
                    builder.AddMarkupContent(80, " ");
                    builder.OpenElement(81, "span");
                    builder.AddAttribute(82, "class", "abk-cwt");
                    builder.OpenElement(83, "b");
                    // Over marks the figure once WithThis passes Authorised by more than 0.001, so
                    // rounding noise at exactly the grant is not flagged.
                    builder.AddAttribute(84, "data-over", Over(hours));
                    builder.AddContent(85, BookingRules.Figure(hours.WithThis));
                    builder.AddContent(86, " h");
                    builder.CloseElement();
                    // Without an authorisation the row shows the booked hours and a notice instead
                    // of "of N h".
                    builder.AddContent(87, hours.Authorised is { } authorised
                        ? " of " + BookingRules.Figure(authorised) + " h"
                        : " · no service authorisation");
                    builder.AddMarkupContent(88, " · ");
                    builder.AddContent(89, hours.Period);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.AddMarkupContent(90, " <span></span> ");
                builder.OpenElement(91, "button");
                builder.AddAttribute(92, "type", "button");
                builder.AddAttribute(93, "class", "abk-ib");
                builder.AddAttribute(94, "aria-label", "Remove " + name);
                builder.AddAttribute(95, "title", "Remove " + name);
                // The index was captured at render time. DropClientAsync checks the bounds before
                // removing.
                builder.AddAttribute(96, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DropClientAsync(at)));
                builder.AddMarkupContent(97, "✕");
                builder.CloseElement();
                builder.CloseElement();
            }

            // In single mode the add button goes once a client is taken. FocusBackAsync then falls
            // back to that client's remove button.
            if (_group || Booking.Clients.Count == 0)
            {
                // The same text feeds both the styling flag and aria-expanded, so the two always
                // agree.
                var open = _list == Picker.Clients ? "true" : "false";
                builder.OpenElement(98, "button");
                builder.AddAttribute(99, "type", "button");
                builder.AddAttribute(100, "class", "abk-pkc");
                builder.AddAttribute(101, "data-on", open);
                builder.AddAttribute(102, "aria-expanded", open);
                // The button is tinted as needed while the booking has no client at all.
                builder.AddAttribute(103, "data-t", Booking.Clients.Count == 0 ? "need" : "");
                builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(Picker.Clients)));
                // A letter typed on the closed button opens the list with that letter already in
                // the search.
                builder.AddAttribute(105, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => TypeToOpen(Picker.Clients, e)));
                builder.AddElementReferenceCapture(106, value => _clientToggle = value);
                builder.AddMarkupContent(107, "<span class=\"abk-pki\" aria-hidden=\"true\">+</span> ");
                builder.OpenElement(108, "span");
                builder.AddAttribute(109, "class", "abk-pkt");
                builder.OpenElement(110, "b");
                builder.AddContent(111, Booking.Clients.Count > 0 ? "Add another client" : "Pick a client");
                builder.CloseElement();
                builder.AddMarkupContent(112, " ");
                builder.OpenElement(113, "span");
                builder.AddAttribute(114, "class", "abk-k");
                builder.AddContent(115, Booking.Clients.Count > 0
                    ? "Group shift · the time is split between them"
                    : "Their address and suggested staff follow");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(116, " ");
                builder.AddMarkupContent(117, "<span class=\"abk-sgbc\" aria-hidden=\"true\">▾</span>");
                builder.CloseElement();
            }

            if (_list == Picker.Clients)
            {
                var options = ClientOptions;
                builder.OpenElement(118, "div");
                builder.AddAttribute(119, "class", "abk-pkl");
                builder.AddAttribute(120, "data-field", "Client");
                // This handler reacts only to Escape. Stopping the keydown here keeps keys pressed
                // inside the list from reaching the drawer's handlers above.
                builder.AddAttribute(121, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ListKeyAsync));
                builder.AddEventStopPropagationAttribute(122, "onkeydown", true);
                builder.AddElementReferenceCapture(123, value => _listRef = value);
                builder.OpenElement(124, "input");
                builder.AddAttribute(125, "class", "abk-in");
                builder.AddAttribute(126, "type", "search");
                builder.AddAttribute(127, "data-walk-lead");
                builder.AddAttribute(128, "placeholder", "Search by name, address or service line");
                builder.AddAttribute(129, "aria-label", "Search clients");
                builder.AddAttribute(130, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, SearchKeyAsync));
                // Together with the binder and SetUpdatesAttributeName, these three lines do what
                // @bind with the input event does. Each keystroke stores _query and renders again,
                // which filters the options.
                builder.AddAttribute(131, "value", BindConverter.FormatValue(_query));
                builder.AddAttribute(132, "oninput", EventCallback.Factory.CreateBinder(this, value => _query = value ?? "", _query));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                foreach (var option in options)
                {
                    builder.OpenElement(133, "button");
                    builder.AddAttribute(134, "type", "button");
                    builder.AddAttribute(135, "class", "abk-pko");
                    // foreach gives each pass its own option variable, so each button takes its
                    // own client.
                    builder.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TakeClientAsync(option.Id)));
                    builder.OpenElement(137, "span");
                    builder.AddAttribute(138, "class", "abk-av");
                    builder.AddAttribute(139, "aria-hidden", "true");
                    builder.AddContent(140, DrawerSearch.Initials(option.Name));
                    builder.CloseElement();
                    builder.AddMarkupContent(141, " ");
                    builder.OpenElement(142, "span");
                    builder.AddAttribute(143, "class", "abk-pkt");
                    builder.OpenElement(144, "b");
                    builder.AddContent(145, option.Name);
                    builder.CloseElement();
                    builder.OpenElement(146, "span");
                    builder.AddAttribute(147, "class", "abk-k");
                    // Blank parts are dropped. An address "12 Hill St" with types "Care" and
                    // "Transport" reads "12 Hill St · Care, Transport". With no types it shows the
                    // address alone.
                    builder.AddContent(148, string.Join(" · ",
                        new[] { option.Address, string.Join(", ", option.ServiceTypes) }
                            .Where(x => !string.IsNullOrWhiteSpace(x))));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The options are also empty while loading, so Choices is tested first. Otherwise
                // a load in progress would read as "Nothing matches".
                if (Choices is null)
                {
                    builder.AddMarkupContent(149, "<span class=\"abk-k abk-none\" role=\"status\">Loading the clients</span>");
                }
                else if (options.Count == 0)
                {
                    builder.AddMarkupContent(150, "<span class=\"abk-k abk-none\" role=\"status\" data-search-empty>Nothing matches</span>");
                }
                builder.CloseElement();
            }

            // The staff-only way out is offered only when single mode has no client yet.
            if (!_group && Booking.Clients.Count == 0)
            {
                builder.OpenElement(151, "button");
                builder.AddAttribute(152, "type", "button");
                builder.AddAttribute(153, "class", "abk-add");
                builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StaffOnlyAsync(true)));
                builder.AddMarkupContent(155, "No client · staff-only shift");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // The alerts component always renders. With no clients it gets an empty list.
            builder.OpenComponent<RosterClientAlerts>(156);
            builder.AddComponentParameter(157, "ClientIds", Booking.Clients.Select(c => c.ClientId).ToList());
            builder.CloseComponent();

            // The same check lookup as the rows, used here for the one client of a single shift.
            if (!_group && Booking.Clients.Count == 1)
            {
                var solo = Check?.Clients.FirstOrDefault(x => x.ClientId == Booking.Clients[0].ClientId);
                if (solo?.Hours is { } soloHours)
                {
                    builder.OpenElement(158, "div");
                    builder.AddAttribute(159, "class", "abk-chs");
                    builder.OpenElement(160, "div");
                    builder.AddAttribute(161, "class", "abk-chr");
                    builder.OpenElement(162, "div");
                    builder.AddAttribute(163, "class", "abk-chn");
                    builder.OpenElement(164, "b");
                    builder.AddContent(165, solo.Name);
                    builder.CloseElement();
                    builder.OpenElement(166, "span");
                    builder.AddAttribute(167, "class", "abk-k");
                    // The line name comes from the check's own line, not from a line chosen on the
                    // booking.
                    builder.AddContent(168, solo.Lines.FirstOrDefault(l => l.Id == solo.ServiceLineId)?.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(169, " ");
                    builder.OpenElement(170, "div");
                    builder.AddAttribute(171, "class", "abk-chc");
                    builder.OpenElement(172, "span");
                    builder.AddAttribute(173, "class", "abk-k");
                    builder.AddContent(174, soloHours.Period);
                    builder.CloseElement();
                    builder.AddMarkupContent(175, " ");
                    builder.OpenElement(176, "span");
                    builder.AddAttribute(177, "class", "abk-chbig");
                    builder.AddAttribute(178, "data-over", Over(soloHours));
                    builder.AddContent(179, BookingRules.Figure(soloHours.WithThis));
                    builder.OpenElement(180, "i");
                    // With a grant the figure reads as booked over granted hours. Without one it
                    // carries a notice in place of the grant.
                    builder.AddContent(181, soloHours.Authorised is { } granted
                        ? " / " + BookingRules.Figure(granted) + " h"
                        : " h · no service authorisation");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(182, " ");
                    builder.OpenComponent<ClientHoursBar>(183);
                    builder.AddComponentParameter(184, "Hours", soloHours);
                    builder.AddComponentParameter(185, "Big", true);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(186, " ");
                    builder.AddMarkupContent(187, "<span class=\"abk-k\">Includes this shift</span>");
                    builder.CloseElement();
                }
            }
        }

        // The staff block follows in both modes, staff-only included.
        builder.AddMarkupContent(188, "<div class=\"abk-cdsep\"></div> ");
        builder.OpenElement(189, "div");
        builder.AddAttribute(190, "class", "abk-fr");
        builder.AddAttribute(191, "data-tour", "roster-book-staff");
        builder.AddMarkupContent(192, "<span class=\"abk-k\">Staff</span> ");
        builder.OpenElement(193, "div");
        builder.AddAttribute(194, "class", "abk-wcs");

        // A row with no WorkerId is an open seat waiting for cover. Any other row is a worker.
        for (var i = 0; i < Booking.Staff.Count; i++)
        {
            var at = i;
            if (Booking.Staff[i].WorkerId is not { } id)
            {
                builder.OpenElement(195, "div");
                builder.AddAttribute(196, "class", "abk-wc");
                builder.AddAttribute(197, "data-k", "o");
                builder.AddAttribute(198, "data-staff-row", at);
                builder.AddMarkupContent(199, "<span class=\"abk-av\" aria-hidden=\"true\">?</span> ");
                builder.OpenElement(200, "span");
                builder.AddAttribute(201, "class", "abk-wcn");
                builder.AddMarkupContent(202, "<b>Open shift</b> ");
                builder.AddMarkupContent(203, "<span class=\"abk-k\">Waits for cover</span> ");
                builder.OpenElement(204, "label");
                builder.AddAttribute(205, "class", "abk-prio");
                builder.AddMarkupContent(206, "<span class=\"abk-k\">Priority</span> ");
                builder.OpenElement(207, "select");
                builder.AddAttribute(208, "class", "abk-in");
                // OnAfterRenderAsync finds this select by its data-seat value after OpenSeatAsync.
                builder.AddAttribute(209, "data-seat", at);
                // All open seats share the booking's single OpenSeatPriority. With none stored the
                // select shows Normal, though nothing is saved until the user picks.
                builder.AddAttribute(210, "value", (int)(Booking.OpenSeatPriority ?? CoverPriority.Normal));
                builder.AddAttribute(211, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PriorityAsync));
                foreach (var priority in Priorities)
                {
                    builder.OpenElement(212, "option");
                    builder.AddAttribute(213, "value", (int)priority);
                    builder.AddContent(214, DrawerBooking.PriorityWords(priority));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(215, " <span></span>");
                // An open seat among the kept rows has no remove button, so a kept row can be
                // emptied but never taken off.
                if (at >= KeptRows)
                {
                    builder.OpenElement(216, "button");
                    builder.AddAttribute(217, "type", "button");
                    builder.AddAttribute(218, "class", "abk-ib");
                    builder.AddAttribute(219, "aria-label", "Take the open shift off");
                    builder.AddAttribute(220, "title", "Take the open shift off");
                    builder.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DropStaffAsync(at)));
                    builder.AddMarkupContent(222, "✕");
                    builder.CloseElement();
                }
                builder.CloseElement();
                continue;
            }

            // worker comes from the check and staff from the choice list. Either may be missing,
            // so each later use falls back to the other.
            var worker = Check?.Workers.FirstOrDefault(w => w.WorkerId == id);
            var staff = Choices?.Staff.FirstOrDefault(s => s.Id == id);
            // The choice list's name wins, then the check's, then plain wording.
            var name = staff?.Name ?? worker?.Name ?? "A staff member";
            var chips = DrawerChecks.Chips(Check, id);
            // The check's placement wins whenever the check has this worker, even when the choice
            // list says otherwise.
            var offer = (worker is not null ? worker.Placement : staff?.Placement) == ApptPlacement.Offer;

            builder.OpenElement(223, "div");
            builder.AddAttribute(224, "class", "abk-wc");
            builder.AddAttribute(225, "data-staff-row", at);
            // A staff row's tone also takes the owed flag, so an unanswered owed check shows on
            // the card.
            builder.AddAttribute(226, "data-t", DrawerChecks.CardTone(worker?.Level ?? ApptCheckLevel.Clear, Owed(id)));
            builder.OpenElement(227, "span");
            builder.AddAttribute(228, "class", "abk-av");
            builder.AddAttribute(229, "aria-hidden", "true");
            builder.AddContent(230, DrawerSearch.Initials(name));
            builder.CloseElement();
            builder.AddMarkupContent(231, " ");
            builder.OpenElement(232, "span");
            builder.AddAttribute(233, "class", "abk-wcn");
            builder.OpenElement(234, "b");
            builder.AddContent(235, name);
            builder.AddContent(236, staff?.IsMe == true ? " (you)" : "");
            builder.CloseElement();
            builder.AddMarkupContent(237, " ");
            builder.OpenElement(238, "span");
            builder.AddAttribute(239, "class", "abk-k");
            // Position, then "goes as an offer" when the placement is Offer. Blank parts are
            // dropped.
            builder.AddContent(240, string.Join(" · ",
                new[] { worker?.Position ?? staff?.Position, offer ? "goes as an offer" : null }
                    .Where(x => !string.IsNullOrWhiteSpace(x))));
            builder.CloseElement();
            if (chips.Count > 0)
            {
                builder.OpenElement(241, "span");
                builder.AddAttribute(242, "class", "abk-sgc");
                foreach (var (text, tone) in chips)
                {
                    builder.OpenElement(243, "span");
                    builder.AddAttribute(244, "class", "abk-cp");
                    builder.AddAttribute(245, "data-t", tone);
                    builder.AddContent(246, text);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(247, " ");
            builder.OpenElement(248, "span");
            builder.AddAttribute(249, "class", "abk-wch");
            // The hours text comes ready-made from the check and shows only when it is not empty.
            if (worker is not null && !string.IsNullOrEmpty(worker.Hours))
            {
                builder.OpenElement(250, "span");
                builder.AddAttribute(251, "class", "abk-wchv");
                // Over means the week's hours pass the target by more than 0.001. With no target
                // it is never over.
                builder.AddAttribute(252, "data-over",
                    worker.TargetHours is { } target && worker.WeekHours > target + 0.001 ? "1" : "0");
                builder.AddContent(253, worker.Hours);
                builder.CloseElement();
            }
            // The bar needs a positive target. Bar(30, 38) gives "width:78.9%", and hours past the
            // target clamp to 100%.
            if (worker?.TargetHours is { } targetHours && targetHours > 0)
            {
                builder.OpenElement(254, "span");
                builder.AddAttribute(255, "class", "abk-hb");
                builder.AddAttribute(256, "aria-hidden", "true");
                builder.OpenElement(257, "i");
                builder.AddAttribute(258, "data-over", worker.WeekHours > targetHours + 0.001 ? "1" : "0");
                builder.AddAttribute(259, "style", Bar(worker.WeekHours, targetHours));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            // Kept rows cannot be removed, only turned into an open seat. Rows added in this
            // drawer get a plain remove button.
            if (at < KeptRows)
            {
                builder.OpenElement(260, "button");
                builder.AddAttribute(261, "type", "button");
                builder.AddAttribute(262, "class", "abk-btn abk-keep");
                builder.AddAttribute(263, "aria-label", "Leave the shift open in place of " + name);
                builder.AddAttribute(264, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenSeatAsync(at)));
                builder.AddContent(265, "Leave the shift open");
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(266, "button");
                builder.AddAttribute(267, "type", "button");
                builder.AddAttribute(268, "class", "abk-ib");
                builder.AddAttribute(269, "aria-label", "Remove " + name);
                builder.AddAttribute(270, "title", "Remove " + name);
                builder.AddAttribute(271, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => DropStaffAsync(at)));
                builder.AddMarkupContent(272, "✕");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // With no rows at all, the only quick action is an open seat. The staff picker is still
        // below.
        if (Booking.Staff.Count == 0)
        {
            builder.OpenElement(273, "div");
            builder.AddAttribute(274, "class", "abk-noc");
            builder.AddAttribute(275, "data-t", "need");
            builder.AddMarkupContent(276, "<span><b>No staff yet</b><span class=\"abk-k\">Add a staff member. Every shift needs staff to save.</span></span> ");
            builder.OpenElement(277, "button");
            builder.AddAttribute(278, "type", "button");
            builder.AddAttribute(279, "class", "abk-btn");
            // Adds an open seat row, which fills this empty list and makes the notice go away.
            builder.AddAttribute(280, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LeaveOpenAsync));
            builder.AddContent(281, "Leave the shift open");
            builder.CloseElement();
            builder.CloseElement();
        }

        // While the staff list is open it replaces the add-staff button, so _staffToggle only
        // points at a live button when the list is closed.
        if (_list == Picker.Staff)
        {
            var options = StaffOptions;
            builder.OpenElement(282, "div");
            builder.AddAttribute(283, "class", "abk-pkl");
            builder.AddAttribute(284, "data-field", "Staff");
            builder.AddAttribute(285, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ListKeyAsync));
            builder.AddEventStopPropagationAttribute(286, "onkeydown", true);
            builder.AddElementReferenceCapture(287, value => _listRef = value);
            // The staff and agencies switch appears only if Choices holds at least one agency.
            // Without one, _agencyList keeps whatever value it had.
            if (HasAgencies)
            {
                builder.OpenComponent<DsSegment>(288);
                builder.AddComponentParameter(289, "Options", (IReadOnlyList<DsSegment.Option>)ListOptions);
                builder.AddComponentParameter(290, "Value", _agencyList ? "agencies" : "staff");
                // Switching sides keeps the search text and only changes which entries
                // StaffOptions keeps.
                builder.AddComponentParameter(291, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _agencyList = value == "agencies"));
                builder.AddComponentParameter(292, "Fill", true);
                builder.AddComponentParameter(293, "Class", "abk-pksw");
                builder.AddComponentParameter(294, "AriaLabel", "Staff or agencies");
                builder.CloseComponent();
            }
            builder.OpenElement(295, "input");
            builder.AddAttribute(296, "class", "abk-in");
            builder.AddAttribute(297, "type", "search");
            builder.AddAttribute(298, "data-walk-lead");
            builder.AddAttribute(299, "placeholder", _agencyList ? "Search agencies" : "Search by name or role");
            builder.AddAttribute(300, "aria-label", _agencyList ? "Search agencies" : "Search staff");
            builder.AddAttribute(301, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, SearchKeyAsync));
            builder.AddAttribute(302, "value", BindConverter.FormatValue(_query));
            // The same manual input binding as the client search, writing to the shared _query.
            builder.AddAttribute(303, "oninput", EventCallback.Factory.CreateBinder(this, value => _query = value ?? "", _query));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            foreach (var option in options)
            {
                builder.OpenElement(304, "button");
                builder.AddAttribute(305, "type", "button");
                builder.AddAttribute(306, "class", "abk-pko");
                // TakeStaffAsync adds or swaps according to SwapsWorker, then closes the list.
                builder.AddAttribute(307, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TakeStaffAsync(option.Id)));
                builder.OpenElement(308, "span");
                builder.AddAttribute(309, "class", "abk-av");
                builder.AddAttribute(310, "aria-hidden", "true");
                builder.AddContent(311, DrawerSearch.Initials(option.Name));
                builder.CloseElement();
                builder.AddMarkupContent(312, " ");
                builder.OpenElement(313, "span");
                builder.AddAttribute(314, "class", "abk-pkt");
                builder.OpenElement(315, "b");
                builder.AddContent(316, option.Name + (option.IsMe ? " (you)" : ""));
                builder.CloseElement();
                builder.AddMarkupContent(317, " ");
                builder.OpenElement(318, "span");
                builder.AddAttribute(319, "class", "abk-k");
                builder.AddContent(320, string.Join(" · ",
                    new[] { option.Position, option.Placement == ApptPlacement.Offer ? "goes as an offer" : null }
                        .Where(x => !string.IsNullOrWhiteSpace(x))));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            if (Choices is null)
            {
                builder.OpenElement(321, "span");
                builder.AddAttribute(322, "class", "abk-k abk-none");
                builder.AddAttribute(323, "role", "status");
                builder.AddContent(324, _agencyList ? "Loading the agencies" : "Loading the staff");
                builder.CloseElement();
            }
            else if (options.Count == 0)
            {
                builder.OpenElement(325, "span");
                builder.AddAttribute(326, "class", "abk-k abk-none");
                builder.AddAttribute(327, "role", "status");
                // On the agencies side an empty search means every agency is already on the shift.
                // A search with text means no agency name matches it.
                builder.AddContent(328, !_agencyList ? "Nobody matches"
                    : string.IsNullOrWhiteSpace(_query) ? "No more agencies to add."
                    : "No agency matches. Search by the agency's name.");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(329, "button");
            builder.AddAttribute(330, "type", "button");
            builder.AddAttribute(331, "class", "abk-add");
            // This marker is the fallback focus target that DropClientAsync, DropStaffAsync,
            // StaffOnlyAsync and LeaveOpenAsync pass to Land.
            builder.AddAttribute(332, "data-focus-staff");
            builder.AddAttribute(333, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAsync(Picker.Staff)));
            builder.AddAttribute(334, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => TypeToOpen(Picker.Staff, e)));
            builder.AddElementReferenceCapture(335, value => _staffToggle = value);
            builder.AddContent(336, "+ Add staff");
            builder.CloseElement();
        }

        // The hint appears only when Add staff adds beside rather than swaps, and a kept row still
        // has a worker on it.
        if (!SwapsWorker && KeptRows > 0
            && Booking.Staff.Take(KeptRows).Any(s => s.WorkerId is not null))
        {
            builder.AddMarkupContent(337, "<span class=\"abk-k\">+ Add staff adds someone beside the staff on this shift. To put someone in a staff member's place, press Leave the shift open beside them first.</span>");
        }
        builder.CloseElement();
        builder.CloseElement();

        // The button needs at least one client and a time range that is not empty or reversed, as
        // well as Suggest.
        if (Suggest && Booking.Clients.Count > 0 && Booking.End > Booking.Start)
        {
            builder.OpenElement(338, "button");
            builder.AddAttribute(339, "type", "button");
            builder.AddAttribute(340, "class", "abk-sgbtn");
            // The owner's callback is bound directly, so this component does no suggesting itself.
            builder.AddAttribute(341, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnSuggest));
            builder.AddMarkupContent(342, "<span class=\"abk-ai\" aria-hidden=\"true\">✦</span> ");
            builder.OpenElement(343, "span");
            builder.AddAttribute(344, "class", "abk-sgbt");
            builder.AddMarkupContent(345, "<b>Suggest staff</b>");
            builder.OpenElement(346, "span");
            builder.AddAttribute(347, "class", "abk-k");
            // Teaser replaces the default line only when it is not null. An empty string still
            // replaces it.
            builder.AddContent(348, Teaser ?? "See who is free then");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(349, " ");
            builder.AddMarkupContent(350, "<span class=\"abk-sgbc\" aria-hidden=\"true\">›</span>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Every later parameter set returns here, leaving _group to the user and to GroupAsync.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (_seeded)
        {
            return;
        }
        _seeded = true;
        // The group switch opens on with two or more clients.
        _group = StartAsGroup || Booking.Clients.Count > 1;
    }

    /// <summary>The worst thing standing about the people on the shift, so the
    /// card's header can name it.</summary>
    private (string Text, string Tone)? Tag
    {
        // Checks are taken in this order, and the first that applies wins. First, the worst check
        // on the workers now on the shift, skipping missing qualifications. Then any travel clash
        // for those workers. Then a missing client when the shift is not staff-only. Then an
        // assigned-staff check that is not clear. Last, "Needed" when there is no staff.
        get
        {
            // Open seats have no WorkerId and are skipped, so only filled rows count.
            var workers = Booking.Staff.Where(s => s.WorkerId is not null)
                .Select(s => s.WorkerId!.Value).ToHashSet();
            // A null Check or a null Checks list gives an empty set, and DrawerChecks.Tag is then
            // called with nothing.
            var said = Check?.Checks?.Where(c => c.PersonId is { } p && workers.Contains(p)
                && c.Code != ApptCheckCode.QualificationMissing)
                ?? [];
            var worst = DrawerChecks.Tag(said);
            if (worst is not null)
            {
                return worst;
            }
            // The comparison with true turns a null Check into false.
            if (Check?.Workers.Any(w => workers.Contains(w.WorkerId)
                && w.Travel.Any(t => t.Level == ApptCheckLevel.Clash)) == true)
            {
                return ("Fix", "err");
            }
            if (!StaffOnly && Booking.Clients.Count == 0)
            {
                return ("Needed", "warn");
            }
            // The assigned-staff check is not limited to the people on the shift. The first one
            // that is not Clear is taken.
            var standing = Check?.Checks?.FirstOrDefault(c => c.Code == ApptCheckCode.AssignedStaffMember
                && c.Level != ApptCheckLevel.Clear);
            if (standing is not null)
            {
                // A clash, or an owed check not yet answered, is shown as an error. Anything else
                // is a warning.
                return (standing.Label, standing.Level == ApptCheckLevel.Clash
                    || (standing.Level == ApptCheckLevel.Owed && !standing.Answered) ? "err" : "warn");
            }
            // With staff on the shift and nothing found above, the header has no tag.
            return Booking.Staff.Count == 0 ? ("Needed", "err") : null;
        }
    }

    // A staff member with an owed check that is not answered yet.
    private bool Owed(int workerId) => Check?.Checks?.Any(c => c.PersonId == workerId
        && c.Level == ApptCheckLevel.Owed && !c.Answered) == true;

    /// <summary>
    /// The choice list's name comes first, then the check's, then plain wording. This order is the
    /// reverse of the address fallback in the row.
    /// </summary>
    private string ClientName(int id, ApptBookClientCheckDto? said)
        => Choices?.Clients.FirstOrDefault(c => c.Id == id)?.Name ?? said?.Name ?? "A client";

    /// <summary>
    /// Clients already on the booking are left out. The search runs over name, address and the
    /// service types joined by spaces, and at most 60 results are kept. The list is rebuilt on each
    /// read, so Enter takes the first of the same list the render shows.
    /// </summary>
    private IReadOnlyList<ApptClientChoiceDto> ClientOptions => (Choices?.Clients ?? [])
        .Where(c => Booking.Clients.All(x => x.ClientId != c.Id)
            && DrawerSearch.Matches(_query, c.Name, c.Address, string.Join(' ', c.ServiceTypes)))
        .Take(60).ToList();

    /// <summary>
    /// Only one side, agencies or staff, is listed, and people already on the booking are left out.
    /// For the signed-in user, "you me" is added to the searchable text, so typing "me" finds them.
    /// At most 60 results are kept.
    /// </summary>
    private IReadOnlyList<ApptStaffChoiceDto> StaffOptions => (Choices?.Staff ?? [])
        .Where(s => s.IsAgency == _agencyList)
        .Where(s => Booking.Staff.All(x => x.WorkerId != s.Id)
            && DrawerSearch.Matches(_query, s.Name, s.Position, s.IsMe ? "you me" : null))
        .Take(60).ToList();

    /// <summary>
    /// The == true turns a null Choices into false.
    /// </summary>
    private bool HasAgencies => Choices?.Staff.Any(s => s.IsAgency) == true;

    /// <summary>The row's figure lands red when it passes its authorisation.</summary>
    private static string Over(ApptClientHoursDto h)
        => h.Authorised is { } a && h.WithThis > a + 0.001 ? "1" : "0";

    /// <summary>A bar's width, a share of its grant; none where there is none.</summary>
    private static string Bar(double hours, double? of)
        => of is not > 0 ? "width:0"
        : "width:" + Math.Clamp(hours / of.Value * 100, 0, 100)
            .ToString("0.#", RosterView.En) + "%";

    // The kind switch: one client, a group shift, or a jump to supervision or block out.
    private async Task ModeAsync(BookKindSeg.Mode mode)
    {
        // Supervision and block out are handled by the owner, so nothing
        // switches here.
        switch (mode)
        {
            // Supervision goes to the owner, and _group is left unchanged.
            case BookKindSeg.Mode.Supervision:
                await OnSupervision.InvokeAsync();
                break;
            // Block out goes to the owner, and _group is left unchanged.
            case BookKindSeg.Mode.BlockOut:
                await OnBlockOut.InvokeAsync();
                break;
            // Single and Group both end here. GroupAsync receives true only for Group.
            default:
                await GroupAsync(mode == BookKindSeg.Mode.Group);
                break;
        }
    }

    /// <summary>
    /// Choosing the mode already in force does nothing and raises no change.
    /// </summary>
    private async Task GroupAsync(bool group)
    {
        if (_group == group)
        {
            return;
        }
        _group = group;
        // Leaving group mode keeps only the first client. With three clients, RemoveRange(1, 2)
        // leaves the one at index 0.
        if (!group && Booking.Clients.Count > 1)
        {
            Booking.Clients.RemoveRange(1, Booking.Clients.Count - 1);
        }
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// In single mode, taking a client replaces the current one.
    /// </summary>
    private async Task TakeClientAsync(int id)
    {
        if (!_group)
        {
            Booking.Clients.Clear();
        }
        // Taking a client already on the booking adds no duplicate. The list still closes and a
        // change is still raised.
        if (Booking.Clients.All(c => c.ClientId != id))
        {
            Booking.Clients.Add(new ApptBookClientDto { ClientId = id });
        }
        // The client set has changed, so a meeting place at another client's home may no longer
        // fit.
        ForgetHome();
        // CloseList records which picker closed, so focus returns to its button after the render.
        CloseList();
        await OnChanged.InvokeAsync();
    }

    private async Task DropClientAsync(int at)
    {
        // The index was captured when the row rendered. The bounds check turns a click that no
        // longer matches a row into a no-op.
        if (at < 0 || at >= Booking.Clients.Count)
        {
            return;
        }
        Booking.Clients.RemoveAt(at);
        ForgetHome();
        var left = Booking.Clients.Count;
        // Focus goes to the remove button of the row now at the same place, or the last row when
        // the removed row was last. Removing row 2 of 3 targets row 1. With no rows left, it falls
        // back to the picker button, the staff-only button, then the add-staff button, in that
        // order.
        Land(left > 0 ? Row("client", Math.Min(at, left - 1), ".abk-ib")
            : [], ".abk-pkc", ".abk-add", "[data-focus-staff]");
        await OnChanged.InvokeAsync();
    }

    // A chosen place that is the home of a client other than the first one
    // goes back to none.
    private void ForgetHome()
    {
        // With no place set, or no client list to check against, nothing is cleared.
        if (Booking.PlaceId is not { } place || Choices is null)
        {
            return;
        }
        // With no clients left, first is null, so the home of any listed client counts as stale.
        var first = Booking.Clients.FirstOrDefault()?.ClientId;
        // A place is stale when it is the home of any listed client other than the first on the
        // booking.
        var stale = Choices.Clients.Any(c => c.HomePlaceId == place && c.Id != first);
        if (stale)
        {
            Booking.PlaceId = null;
        }
    }

    /// <summary>
    /// The client DTO was captured by the row's handler, so the right client changes even if rows
    /// move.
    /// </summary>
    private async Task LineAsync(ApptBookClientDto c, ChangeEventArgs e)
    {
        // A blank choice or text that is not a number clears the line back to none.
        c.ServiceLineId = int.TryParse(e.Value?.ToString(), out var id) ? id : null;
        await OnChanged.InvokeAsync();
    }

    private async Task TakeStaffAsync(int id)
    {
        // SwapsWorker is passed through, so DrawerBooking.Take decides whether the taken person
        // joins or replaces.
        DrawerBooking.Take(Booking, id, SwapsWorker);
        CloseList();
        await OnChanged.InvokeAsync();
    }

    private async Task DropStaffAsync(int at)
    {
        // The index was captured when the row rendered. The bounds check guards a click that no
        // longer matches a row.
        if (at < 0 || at >= Booking.Staff.Count)
        {
            return;
        }
        Booking.Staff.RemoveAt(at);
        // No open seat left, so the seat's priority goes.
        if (Booking.Staff.All(s => s.WorkerId is not null))
        {
            Booking.OpenSeatPriority = null;
        }
        var left = Booking.Staff.Count;
        // Focus goes to the remove button, keep button or priority select of the row now at that
        // place. With no rows left, it falls back to the add-staff button, the staff search box,
        // then the "Leave the shift open" button.
        Land(left > 0 ? Row("staff", Math.Min(at, left - 1), ".abk-ib", ".abk-keep", "select")
            : [], "[data-focus-staff]", ".abk-pkl input", ".abk-noc .abk-btn");
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Row("staff", 0, ".abk-ib", "select") gives '[data-staff-row="0"] .abk-ib' and
    /// '[data-staff-row="0"] select'. Each selector aims at one control inside the row with that
    /// index.
    /// </summary>
    private static string[] Row(string kind, int at, params string[] controls)
        => controls.Select(c => "[data-" + kind + "-row=\"" + at + "\"] " + c).ToArray();

    /// <summary>
    /// Row selectors go first and section-wide fallbacks after, in one list. The landing itself
    /// happens in OnAfterRenderAsync, once the landing reports it is waiting.
    /// </summary>
    private void Land(string[] card, params string[] section)
        => (_landing ??= new KeyboardLanding(Js)).On([.. card, .. section]);

    // Focus lands on whatever the other mode shows first.
    private async Task StaffOnlyAsync(bool staffOnly)
    {
        // The landing is queued before the owner is asked to switch, so it is ready when the
        // owner's change renders. The targets belong to the mode being switched to.
        Land([], staffOnly ? [".abk-noc .abk-btn", "[data-focus-staff]"]
            : [".abk-pkc", ".abk-add", "[data-focus-staff]"]);
        await StaffOnlyChanged.InvokeAsync(staffOnly);
    }

    // An open seat goes on the end, waiting for cover, at normal priority
    // unless one is already set.
    private async Task LeaveOpenAsync()
    {
        // A new seat is a staff row with no worker.
        Booking.Staff.Add(new ApptBookStaffDto());
        // An existing priority is kept, so every open seat shares the level already chosen.
        Booking.OpenSeatPriority ??= CoverPriority.Normal;
        // The new seat is the last row, so its priority select takes focus. The add-staff button
        // is the fallback.
        Land(Row("staff", Booking.Staff.Count - 1, "select"), "[data-focus-staff]");
        await OnChanged.InvokeAsync();
    }

    // The kept worker's row becomes an open seat, and its priority takes focus.
    private async Task OpenSeatAsync(int at)
    {
        // Nothing happens if the index is out of range or the seat is already open.
        if (at < 0 || at >= Booking.Staff.Count || Booking.Staff[at].WorkerId is null)
        {
            return;
        }
        Booking.Staff[at].WorkerId = null;
        // An existing priority is kept, and Normal is used only when none is set.
        Booking.OpenSeatPriority ??= CoverPriority.Normal;
        // Focus goes through _focusSeat rather than Land, and OnAfterRenderAsync picks it up by
        // the select's data-seat.
        _focusSeat = at;
        await OnChanged.InvokeAsync();
    }

    private async Task PriorityAsync(ChangeEventArgs e)
    {
        // The select's values are the enum as numbers. A blank or non-numeric value is ignored,
        // and so is any number the enum does not define.
        if (!byte.TryParse(e.Value?.ToString(), out var value)
            || !Enum.IsDefined(typeof(CoverPriority), value))
        {
            return;
        }
        Booking.OpenSeatPriority = (CoverPriority)value;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Clicking the open list's button closes it, and clicking the other opens it instead. Focus
    /// stays put because _focusBack is not set, and no OnChanged is raised because Booking is
    /// untouched.
    /// </summary>
    private Task ToggleAsync(Picker list)
    {
        _list = _list == list ? Picker.None : list;
        _query = "";
        return Task.CompletedTask;
    }

    /// <summary>A letter on a picker's button opens it already searching, so
    /// typing a name leads rather than being swallowed.</summary>
    private void TypeToOpen(Picker list, KeyboardEventArgs e)
    {
        // DrawerSearch.OpensWith returns null for keys that should not open the list, and those
        // keys do nothing here.
        if (DrawerSearch.OpensWith(e.Key, e.CtrlKey, e.AltKey, e.MetaKey) is not { } first)
        {
            return;
        }
        // A letter on the button of the list already open adds to the search. Otherwise the search
        // starts at that letter: typing "a" on the closed staff button opens the staff list
        // searching "a".
        _query = _list == list ? _query + first : first;
        _list = list;
    }

    // Enter takes the first match, the same as clicking it.
    private Task SearchKeyAsync(KeyboardEventArgs e)
    {
        // Every key other than Enter passes through untouched.
        if (e.Key != "Enter")
        {
            return Task.CompletedTask;
        }
        // ClientOptions applies the same filter as the render, so the first option shown is the
        // one taken. With no match, Enter does nothing.
        if (_list == Picker.Clients && ClientOptions.FirstOrDefault() is { } client)
        {
            return TakeClientAsync(client.Id);
        }
        if (_list == Picker.Staff && StaffOptions.FirstOrDefault() is { } staff)
        {
            return TakeStaffAsync(staff.Id);
        }
        return Task.CompletedTask;
    }

    // Escape shuts the list but not the drawer's panel; its focus returns to
    // the toggle in OnAfterRenderAsync, next render, as every list's does.
    private Task ListKeyAsync(KeyboardEventArgs e)
    {
        // Other keys are left to the script's key walk.
        if (e.Key == "Escape")
        {
            CloseList();
        }
        return Task.CompletedTask;
    }

    /// <summary>The drawer's header takes this over Escape while a list is
    /// open, so one keystroke does not also shut the drawer.</summary>
    public void CloseLists()
    {
        // Unlike CloseList this leaves _focusBack unset, so no focus move follows. StateHasChanged
        // is needed because the call comes from the owner, not from an event of this component.
        if (_list == Picker.None)
        {
            return;
        }
        _list = Picker.None;
        _query = "";
        StateHasChanged();
    }

    /// <summary>
    /// Remembers which list closed before clearing it, so OnAfterRenderAsync can return focus to
    /// that list's button.
    /// </summary>
    private void CloseList()
    {
        _focusBack = _list;
        _list = Picker.None;
        _query = "";
    }

    /// <summary>
    /// The steps run in a fixed order: return focus after a list closes, then any queued landing,
    /// then a newly opened seat's select, then set up the key walk. The early return only skips the
    /// walk setup, so the focus steps still run on every render. JS errors and a lost connection
    /// are ignored, leaving focus where it was.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            // Focus goes back to the control that made the list, next render,
            // so its panel is in the DOM.
            if (_focusBack != Picker.None)
            {
                var back = _focusBack;
                _focusBack = Picker.None;
                await FocusBackAsync(back);
            }
            // The property pattern reads Waiting once and skips the call when no landing is
            // queued.
            if (_landing is { Waiting: var waiting } landing && waiting)
            {
                await landing.LandAsync(_root);
            }
            // A seat just left open lands on its own priority select.
            if (_focusSeat is { } seat)
            {
                _focusSeat = null;
                // The script is imported on first need and kept in _js for later calls.
                var js = _js ??= await Js.InvokeAsync<IJSObjectReference>("import",
                    "./_content/EvtaRel.UI/roster-drawer.js");
                await js.InvokeVoidAsync("focusFirst", _root, "select[data-seat=\"" + seat + "\"]");
            }
            // The walk is rebuilt only when the open list changes. Typing in the search renders
            // again without rebuilding it.
            if (_list == _walkFor)
            {
                return;
            }
            _walkFor = _list;
            // The old walk is released before a new one is made, and also when every list has
            // closed.
            await ReleaseWalkAsync();
            if (_list != Picker.None)
            {
                _js ??= await Js.InvokeAsync<IJSObjectReference>("import",
                    "./_content/EvtaRel.UI/roster-drawer.js");
                // The walk listens on the list's option buttons. Its handle is kept so it can be
                // disposed when the list changes.
                _walk = await _js.InvokeAsync<IJSObjectReference>("walkList", _listRef, ".abk-pko");
                // The search box takes focus as soon as a list opens, so typing goes straight into
                // the search.
                await _js.InvokeVoidAsync("focusFirst", _listRef, "input");
            }
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    private async Task FocusBackAsync(Picker back)
    {
        try
        {
            // Once the staff list closes, the add-staff button is back in the DOM, so it can take
            // focus.
            if (back == Picker.Staff)
            {
                await _staffToggle.FocusAsync();
                return;
            }
            // The same test as the render's condition for showing the add-client button.
            if (_group || Booking.Clients.Count == 0)
            {
                await _clientToggle.FocusAsync();
                return;
            }
            // The add-client button is gone once one client is taken, so the
            // first client's x is what goes back.
            if (_js is not null)
            {
                await _js.InvokeVoidAsync("focusFirst", _root, ".abk-wc[data-k=\"c\"] .abk-ib");
            }
        }
        catch (InvalidOperationException) { }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    // The walk tears down with the list it listens on.
    private async Task ReleaseWalkAsync()
    {
        // The field is cleared before awaiting, so a second call during the release finds nothing
        // to free.
        var walk = _walk;
        _walk = null;
        if (walk is null)
        {
            return;
        }
        try
        {
            // The walk's own dispose runs first, then the handle is released.
            await walk.InvokeVoidAsync("dispose");
            await walk.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Releases the walk, the landing and the script module in that order. The JS exceptions caught
    /// here cover a page or connection that has already gone.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await ReleaseWalkAsync();
        if (_landing is not null)
        {
            await _landing.DisposeAsync();
        }
        try
        {
            if (_js is not null)
            {
                await _js.DisposeAsync();
            }
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }
}
