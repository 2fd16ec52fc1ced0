/*
 * Edits, in place, how each resident on a staff booking shares the shift: their own stretch of its
 * time, the roster type it shows as, and whether it happens at the house or somewhere else. The
 * render pass reads Booking.Clients and the parameters on every render. Every handler mutates
 * Booking or its client entries directly and then raises OnChanged, so the parent sees each edit.
 * Four private fields hold only view state: places made here, who chose to go out, which place
 * picker is open, and whether the add list is open. None of this view state is written back into
 * the booking.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// The parts, time and place of everyone going with the staff member.
/// </summary>
public class BookResidentTime : ComponentBase
{
    /// <summary>The booking being made.</summary>
    [Parameter, EditorRequired] public ApptBookRequest Booking { get; set; } = null!;

    /// <summary>The residents free to go along.</summary>
    [Parameter] public IReadOnlyList<ApptClientChoiceDto>? Residents { get; set; }

    /// <summary>Per-resident saved places, and offices.</summary>
    [Parameter] public ApptBookChoicesDto? Choices { get; set; }

    /// <summary>Offices to offer as places.</summary>
    [Parameter] public IReadOnlyList<ApptPlaceChoiceDto>? Offices { get; set; }

    /// <summary>The booking time step, minutes.</summary>
    [Parameter] public int StepMinutes { get; set; } = 15;

    /// <summary>The state changed.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Shift kinds; ShiftKind looks up the booking's KindId here to name the shift's default type
    /// and how the staff member is paid.
    /// </summary>
    [Parameter] public IReadOnlyList<ApptKindDto> Kinds { get; set; } = Array.Empty<ApptKindDto>();
    /// <summary>
    /// Roster types a part can show as; Summary names a part's type from here, and the select
    /// offers the subset that DrawerParts.Types returns.
    /// </summary>
    [Parameter] public IReadOnlyList<ApptClientShiftTypeDto> Types { get; set; } = Array.Empty<ApptClientShiftTypeDto>();

    /// <summary>A name for a person's part the parent already has in hand. May be empty.</summary>
    [Parameter] public Func<int, string> ClientName { get; set; } = _ => "";

    /// <summary>
    /// The keys matter: SetPartAsync gets true only for "part", and Value is derived from Part as
    /// "part" or "whole".
    /// </summary>
    private static readonly DsSegment.Option[] PartOptions =
    [
        new("whole", "The whole shift"),
        new("part", "Part of it")
    ];

    /// <summary>
    /// WhereAsync treats only "out" as going out; any other key, including "house", sends the part
    /// back to the house.
    /// </summary>
    private static readonly DsSegment.Option[] WhereOptions =
    [
        new("house", "At the house"),
        new("out", "Going out")
    ];

    /// <summary>One-off or newly saved places picked here.</summary>
    private readonly List<PlacePicker.Option> _made = [];

    /// <summary>Who chose to go out, whether or not a place is set yet.</summary>
    private readonly HashSet<int> _goingOut = [];

    /// <summary>Whose place picker is open: one is open at a time.</summary>
    private int? _picking;

    /// <summary>Somebody else is being added. Their part joins with the pick.</summary>
    private bool _adding;

    /// <summary>
    /// Null when no kind matches KindId; callers then fall back to generic wording.
    /// </summary>
    private ApptKindDto? ShiftKind => Kinds.FirstOrDefault(k => k.Id == Booking.KindId);

    /// <summary>Part of the shift: one resident, held to part of its time.</summary>
    private bool Part => Booking.Clients is { Count: 1 } c && (c[0].Start is not null || c[0].End is not null);

    /// <summary>
    /// Sequence numbers are fixed literals so Blazor's diff can match each call site across
    /// renders, whether or not a branch or loop body runs.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "abk-cd");
        builder.AddAttribute(2, "aria-labelledby", "abk-res");
        builder.AddMarkupContent(3, "<div class=\"abk-cdh\"><h3 class=\"abk-cdt\" id=\"abk-res\">Parts</h3></div>");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "abk-cdb");

        // The whole-or-part toggle appears only when one resident is on the booking; with two or
        // more, each already has a card with their own times.
        if (Booking.Clients is { Count: 1 } only)
        {
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "abk-fr");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "abk-k");
            builder.AddAttribute(10, "id", "abk-res-with");
            builder.AddContent(11, Name(only[0].ClientId));
            builder.AddContent(12, " is with the staff member for");
            builder.CloseElement();
            builder.OpenComponent<DsSegment>(14);
            builder.AddComponentParameter(15, "Options", PartOptions);
            builder.AddComponentParameter(16, "Value", Part ? "part" : "whole");
            // Only the "part" key counts as part; SetPartAsync ignores a value equal to the
            // current state.
            builder.AddComponentParameter(17, "ValueChanged", EventCallback.Factory.Create<string>(this, v => SetPartAsync(v == "part")));
            builder.AddComponentParameter(18, "LabelledBy", "abk-res-with");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Only parts with a start get a card, so a lone resident holding the whole shift has none.
        // Cards are ordered by start time, so the earliest part comes first.
        if (Booking.Clients.Any(c => c.Start is not null))
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "abk-wcs");
            foreach (var c in Booking.Clients.Where(c => c.Start is not null).OrderBy(c => c.Start).ToList())
            {
                builder.AddContent(21, PartCard(c));
            }
            builder.CloseElement();
        }

        // The add control is shown only while some resident in Residents is not yet on the
        // booking.
        if (Others.Count > 0)
        {
            if (_adding)
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "abk-pkw");
                // Keydown inside the list goes to AddKey, which closes it on Escape. Stopping
                // propagation keeps that key from reaching ancestor elements.
                builder.AddAttribute(24, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, AddKey));
                builder.AddEventStopPropagationAttribute(25, "onkeydown", true);
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "abk-pkl");
                builder.AddAttribute(28, "role", "group");
                builder.AddAttribute(29, "aria-label", "Add a part for another resident");
                foreach (var r in Others)
                {
                    builder.OpenElement(30, "button");
                    builder.AddAttribute(31, "type", "button");
                    builder.AddAttribute(32, "class", "abk-pko");
                    builder.AddAttribute(33, "data-on", "0");
                    // Each button's closure captures its own loop variable r, so a click adds the
                    // resident it shows.
                    builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddAsync(r.Id)));
                    builder.OpenElement(35, "span");
                    builder.AddAttribute(36, "class", "abk-av");
                    builder.AddAttribute(37, "aria-hidden", "true");
                    builder.AddContent(38, DrawerSearch.Initials(r.Name));
                    builder.CloseElement();
                    builder.OpenElement(40, "span");
                    builder.AddAttribute(41, "class", "abk-pkt");
                    builder.OpenElement(42, "b");
                    builder.AddContent(43, r.Name);
                    builder.CloseElement();
                    builder.OpenElement(44, "span");
                    builder.AddAttribute(45, "class", "abk-k");
                    builder.AddContent(46, r.Address);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(47, "button");
            builder.AddAttribute(48, "type", "button");
            builder.AddAttribute(49, "class", "abk-add");
            builder.AddAttribute(50, "aria-expanded", _adding ? "true" : "false");
            // The toggle only flips _adding; the re-render after the callback opens or closes the
            // list.
            builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _adding = !_adding; }));
            builder.AddContent(52, "+ Add a resident's part");
            builder.CloseElement();
        }

        builder.OpenElement(53, "span");
        builder.AddAttribute(54, "class", "abk-k");
        // The repeat sentence appears only when the booking has a recurrence; otherwise empty text
        // is rendered.
        builder.AddContent(55, Booking.Recurrence is not null ? "Parts repeat with the shift, at the same time in it. " : "");
        builder.AddMarkupContent(56, "Each part shows on the resident's roster as its type. ");
        var kind = ShiftKind;
        builder.AddContent(57, kind is not null ? "The staff member is paid the shift once, as " + kind.Name + "." : "The staff member is paid the shift once.");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Going out changes nothing in the booking until a place is picked, so no change is raised.
    /// Going back to the house may raise one.
    /// </summary>
    private Task WhereAsync(ApptBookClientDto c, string key)
    {
        if (key != "out") return AtHouseAsync(c);
        GoOut(c);
        return Task.CompletedTask;
    }

    // ---- candidates -----------------------------------------------------

    private List<ApptClientChoiceDto> Others => Residents?
        .Where(r => Booking.Clients.All(c => c.ClientId != r.Id))
        .ToList() ?? [];

    /// <summary>
    /// Prefers the parent's name, then the resident's name from Residents, then "Resident". For
    /// example, an empty ClientName result for id 7 with no match in Residents gives "Resident".
    /// </summary>
    private string Name(int id) => ClientName(id) is { Length: > 0 } n ? n
                                 : Residents?.FirstOrDefault(r => r.Id == id)?.Name ?? "Resident";

    /// <summary>
    /// Looks in Choices.Clients first, because it carries saved places. When that finds nothing, it
    /// falls back to the plain Residents entry.
    /// </summary>
    private ApptClientChoiceDto? Choice(int id)
        => Choices?.Clients.FirstOrDefault(x => x.Id == id)
        ?? Residents?.FirstOrDefault(r => r.Id == id);

    // ---- place ----------------------------------------------------------

    /// <summary>The shift's place, or the first resident's home.</summary>
    private int? House => Booking.PlaceId
        ?? Choice(Booking.Clients.FirstOrDefault()?.ClientId ?? 0)?.HomePlaceId;

    /// <summary>Whether a part is away from the house, so it reads and asks as its own.</summary>
    private bool Out(ApptBookClientDto c) => c.PlaceId is { } p && p != House;

    /// <summary>This person's saved places, what they just added, and an office.</summary>
    private IReadOnlyList<PlacePicker.Option> Places(int clientId)
    {
        // Order decides which entry wins on a shared Id. It is the resident's saved places, then
        // places made here, then offices. DistinctBy keeps the first, so a saved place beats an
        // office with the same Id.
        var list = new List<PlacePicker.Option>();

        foreach (var p in Choice(clientId)?.Places ?? [])
            list.Add(new(p.Id, p.Name, p.Address, false));
        // _made holds one list for every resident, so a place made on one card is offered on every
        // other card too.
        list.AddRange(_made);
        // A non-null Offices parameter, even an empty one, replaces Choices.Offices.
        foreach (var o in Offices ?? Choices?.Offices ?? [])
            list.Add(new(o.Id, o.Name, o.Address, false));

        // The house is removed so the picker never offers it as a place to go out to.
        return list.Where(p => p.Id != House).DistinctBy(p => p.Id).ToList();
    }

    private PlacePicker.Option? PlaceOf(ApptBookClientDto c)
    {
        // No place means no card, and the caller shows the "Set where" button instead.
        if (c.PlaceId is not { } id) return null;
        // An Id outside this resident's list, such as a place saved before this session, still
        // gets an entry named "Saved place" with an empty address, so the card can render.
        return Places(c.ClientId).FirstOrDefault(p => p.Id == id)
            ?? new(id, "Saved place", "");
    }

    // ---- card -----------------------------------------------------------

    /// <summary>
    /// The card's short line for a part.
    /// </summary>
    private string Summary(ApptBookClientDto c)
    {
        // A set type that is missing from Types gives null and is left out of the line; it does
        // not fall back to the shift kind.
        var type = c.ClientShiftTypeId is { } t ? Types.FirstOrDefault(x => x.Id == t)?.Name : ShiftKind?.Name;
        // A length appears only when both ends are set and the end is after the start. For
        // example, 10:00 to 11:30 passes 90 minutes to BookingRules.Length.
        var length = c is { Start: { } s, End: { } e } && e > s ? BookingRules.Length((int)(e - s).TotalMinutes) : null;

        // Blank pieces are dropped before joining, so a missing length or type leaves no doubled
        // separator.
        return string.Join(" · ", new[]
        {
            SeriesRules.Span(c.Start!.Value, c.End!.Value),
            length,
            type,
            Out(c) ? PlaceOf(c)?.Name : "At the house"
        }.Where(x => !string.IsNullOrWhiteSpace(x)));
    }

    /// <summary>
    /// One resident going along: each one's part of the time, the kind that
    /// part shows as, and where it is.
    /// </summary>
    private RenderFragment PartCard(ApptBookClientDto c) => builder =>
    {
        var name = Name(c.ClientId);
        var first = DrawerSearch.First(name);
        var types = DrawerParts.Types(Types).ToList();
        // The part renders as out either when its place differs from the house, or when the
        // resident chose to go out but has not picked a place yet.
        var out_ = Out(c) || (_goingOut.Contains(c.ClientId) && c.PlaceId is null);

        builder.OpenElement(58, "div");
        builder.AddAttribute(59, "class", "abk-pt");
        builder.AddAttribute(60, "role", "group");
        builder.AddAttribute(61, "aria-label", name + "'s part");

        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "abk-wc");
        builder.AddAttribute(64, "data-k", "c");
        builder.OpenElement(65, "span");
        builder.AddAttribute(66, "class", "abk-av");
        builder.AddAttribute(67, "aria-hidden", "true");
        builder.AddContent(68, DrawerSearch.Initials(name));
        builder.CloseElement();
        builder.OpenElement(70, "span");
        builder.AddAttribute(71, "class", "abk-wcn");
        builder.OpenElement(72, "b");
        builder.AddContent(73, name);
        builder.CloseElement();
        builder.OpenElement(74, "span");
        builder.AddAttribute(75, "class", "abk-k");
        builder.AddContent(76, Summary(c));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(77, "<span></span><span></span>");
        builder.CloseElement();

        builder.OpenElement(79, "div");
        builder.AddAttribute(80, "class", "abk-ptb");

        builder.OpenElement(81, "div");
        builder.AddAttribute(82, "class", "abk-fr");
        builder.AddMarkupContent(83, "<span class=\"abk-k\">Time</span>");
        builder.OpenElement(84, "div");
        builder.AddAttribute(85, "class", "abk-wht");
        builder.OpenComponent<TimeField>(86);
        builder.AddComponentParameter(87, "Label", "From");
        builder.AddComponentParameter(88, "StepMinutes", StepMinutes);
        // The From field takes a step of StepMinutes, and its listed times run only over the
        // booking's own start to end.
        builder.AddComponentParameter(89, "Value", c.Start!.Value);
        builder.AddComponentParameter(90, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, v => FromAsync(c, v)));
        builder.AddComponentParameter(91, "ListFrom", (DateTime?)Booking.Start);
        builder.AddComponentParameter(92, "ListTo", (DateTime?)Booking.End);
        builder.CloseComponent();
        builder.AddMarkupContent(94, "<span class=\"abk-arr\" aria-hidden=\"true\">→</span>");
        builder.OpenComponent<TimeField>(95);
        builder.AddComponentParameter(96, "Label", "To");
        builder.AddComponentParameter(97, "StepMinutes", StepMinutes);
        builder.AddComponentParameter(98, "Value", c.End!.Value);
        builder.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, v => ToAsync(c, v)));
        builder.AddComponentParameter(100, "ListFrom", (DateTime?)Booking.Start);
        builder.AddComponentParameter(101, "ListTo", (DateTime?)Booking.End);
        builder.AddComponentParameter(102, "ShowDuration", true);
        // The duration shown by the To field is measured from this part's start, not from the
        // booking's start.
        builder.AddComponentParameter(103, "LengthFrom", (DateTime?)c.Start!.Value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(105, "label");
        builder.AddAttribute(106, "class", "abk-fr");
        builder.AddMarkupContent(107, "<span class=\"abk-k\">Shows as</span>");
        builder.OpenElement(108, "select");
        builder.AddAttribute(109, "class", "abk-in");
        builder.AddAttribute(110, "aria-label", name + "'s part shows as");
        builder.AddAttribute(111, "data-field", "Part shows as");
        // An empty value selects the first option, which stands for the shift's own kind;
        // TypeAsync reads that back as null.
        builder.AddAttribute(112, "value", c.ClientShiftTypeId?.ToString() ?? "");
        builder.AddAttribute(113, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => TypeAsync(c, e)));
        builder.OpenElement(114, "option");
        builder.AddAttribute(115, "value");
        builder.AddContent(116, ShiftKind?.Name ?? "The shift's type");
        builder.CloseElement();
        foreach (var t in types)
        {
            builder.OpenElement(117, "option");
            builder.AddAttribute(118, "value", t.Id);
            builder.AddContent(119, t.Name);
            builder.CloseElement();
        }
        // If the part's current type is not among the offered types, it gets its own option so the
        // select still shows it instead of falling back to blank.
        if (c.ClientShiftTypeId is { } kept && types.All(k => k.Id != kept))
        {
            builder.OpenElement(120, "option");
            builder.AddAttribute(121, "value", kept);
            builder.AddContent(122, Types.FirstOrDefault(k => k.Id == kept)?.Name ?? "Its type");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(124, "div");
        builder.AddAttribute(125, "class", "abk-fr");
        builder.OpenElement(126, "span");
        builder.AddAttribute(127, "class", "abk-k");
        // The id carries the client id so each card's segment is labelled by its own heading.
        builder.AddAttribute(128, "id", "abk-res-where-" + c.ClientId);
        builder.AddContent(129, "Where");
        builder.CloseElement();
        builder.OpenComponent<DsSegment>(131);
        builder.AddComponentParameter(132, "Options", WhereOptions);
        builder.AddComponentParameter(133, "Value", out_ ? "out" : "house");
        builder.AddComponentParameter(134, "ValueChanged", EventCallback.Factory.Create<string>(this, v => WhereAsync(c, v)));
        builder.AddComponentParameter(135, "LabelledBy", "abk-res-where-" + c.ClientId);
        builder.CloseComponent();

        if (out_)
        {
            builder.OpenElement(136, "div");
            builder.AddAttribute(137, "class", "abk-wcs");

            // With a place set, the place card shows and offers Change; without one, a button
            // prompts to set it. Both toggle the same picker.
            if (PlaceOf(c) is { } place)
            {
                builder.OpenElement(138, "div");
                builder.AddAttribute(139, "class", "abk-wc");
                builder.AddAttribute(140, "data-k", "p");
                builder.AddMarkupContent(141, "<span class=\"abk-av\" aria-hidden=\"true\">⌂</span>");
                builder.OpenElement(142, "span");
                builder.AddAttribute(143, "class", "abk-wcn");
                builder.OpenElement(144, "b");
                builder.AddContent(145, place.Name);
                builder.CloseElement();
                builder.OpenElement(146, "span");
                builder.AddAttribute(147, "class", "abk-k");
                builder.AddContent(148, place.Address);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(149, "<span></span>");
                builder.OpenElement(150, "button");
                builder.AddAttribute(151, "type", "button");
                builder.AddAttribute(152, "class", "abk-btn");
                builder.AddAttribute(153, "aria-label", "Change where " + first + " is going");
                builder.AddAttribute(154, "aria-expanded", _picking == c.ClientId ? "true" : "false");
                builder.AddAttribute(155, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TogglePicker(c.ClientId)));
                builder.AddContent(156, "Change");
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(157, "button");
                builder.AddAttribute(158, "type", "button");
                builder.AddAttribute(159, "class", "abk-pkc");
                builder.AddAttribute(160, "data-on", _picking == c.ClientId ? "true" : "false");
                builder.AddAttribute(161, "aria-expanded", _picking == c.ClientId ? "true" : "false");
                builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TogglePicker(c.ClientId)));
                builder.AddMarkupContent(163, "<span class=\"abk-pki\" aria-hidden=\"true\">+</span>");
                builder.OpenElement(164, "span");
                builder.AddAttribute(165, "class", "abk-pkt");
                builder.OpenElement(166, "b");
                builder.AddContent(167, "Set where ");
                builder.AddContent(168, first);
                builder.AddContent(169, " is going");
                builder.CloseElement();
                builder.AddMarkupContent(170, "<span class=\"abk-k\">Their saved places, an office, or an address</span>");
                builder.CloseElement();
                builder.AddMarkupContent(172, "<span class=\"abk-sgbc\" aria-hidden=\"true\">▾</span>");
                builder.CloseElement();
            }

            // _picking holds one client id, so at most one card's picker is open at once.
            if (_picking == c.ClientId)
            {
                builder.OpenComponent<PlacePicker>(173);
                builder.AddComponentParameter(174, "Places", Places(c.ClientId));
                builder.AddComponentParameter(175, "Picked", c.PlaceId);
                // Places the user chooses to save are saved for this resident; PickAsync then
                // keeps them in _made.
                builder.AddComponentParameter(176, "SaveFor", new PlacePicker.Owner(c.ClientId, first));
                builder.AddComponentParameter(177, "AriaLabel", "Find where " + first + " is going");
                builder.AddComponentParameter(178, "OnPick", EventCallback.Factory.Create<PlacePicker.Option>(this, o => PickAsync(c, o)));
                // Closing without a pick only clears _picking and leaves the part's place as it
                // was.
                builder.AddComponentParameter(179, "OnClose", EventCallback.Factory.Create(this, () => { _picking = null; }));
                builder.CloseComponent();
            }

            builder.CloseElement();
            builder.AddMarkupContent(181, "<span class=\"abk-k\">Saved, this part is its own shift at that place, joined to the rest of the shift: the same staff member, paid the same.</span>");
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    // ---- moves ----------------------------------------------------------

    /// <summary>
    /// With someone leaving the house. The part's place is only kept once
    /// there is a place to keep: until then nothing changes, so the card
    /// says the same thing at either step.
    /// </summary>
    private void GoOut(ApptBookClientDto c)
    {
        // Recording the choice keeps the card in its out state while no place is set, and opening
        // the picker asks for one at once.
        _goingOut.Add(c.ClientId);
        _picking = c.ClientId;
    }

    private async Task AtHouseAsync(ApptBookClientDto c)
    {
        // The picker is closed only if it belongs to this resident, so another card's open picker
        // is left alone.
        _goingOut.Remove(c.ClientId);
        if (_picking == c.ClientId) _picking = null;

        // A part already without a place needs no change, so OnChanged is not raised.
        if (c.PlaceId is null) return;

        c.PlaceId = null;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Opening a resident's picker closes any other, and a second click on the same one closes it.
    /// </summary>
    private void TogglePicker(int clientId) => _picking = _picking == clientId ? null : clientId;

    private async Task PickAsync(ApptBookClientDto c, PlacePicker.Option o)
    {
        // One-off and newly saved places are kept in _made so Places can offer them and PlaceOf
        // can name them later. The old entry with the same Id is removed first, so the newer one
        // replaces it.
        if (o.OneOff || o.SavedTo is not null)
        {
            _made.RemoveAll(p => p.Id == o.Id);
            _made.Add(o);
        }

        _picking = null;
        // Picking the house stores no place, which is how the rest of the code reads "at the
        // house".
        c.PlaceId = o.Id == House ? null : o.Id;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Holds the one resident to part of the shift's time, or gives them the
    /// whole of it again.
    /// </summary>
    private async Task SetPartAsync(bool part)
    {
        // This does nothing unless exactly one resident is on the booking and the requested state
        // differs from the current one.
        if (Booking.Clients is not { Count: 1 } c || part == Part) return;

        var r = c[0];

        if (part)
        {
            (r.Start, r.End) = DrawerParts.Next(Booking, r);
        }
        else
        {
            // With no start or end, Part becomes false and the card disappears on the next render.
            r.Start = null;
            r.End = null;
        }

        // The whole shift is back at the house. So is everyone in it.
        if (!part)
        {
            // A lone resident back on the whole shift also loses any separate place, their
            // going-out choice, and the open picker.
            r.PlaceId = null;
            _goingOut.Remove(r.ClientId);
            _picking = null;
        }

        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Moves the part's start and carries its length, up to the end of the
    /// booking, so resetting the start does not shorten a later part.
    /// </summary>
    private async Task FromAsync(ApptBookClientDto r, DateTime value)
    {
        // Missing ends fall back to the booking's ends. For a part from 10:00 to 11:30 in a
        // booking ending 15:00, a new start of 12:00 gives 13:30, while 14:00 would give 15:30 and
        // is clamped to 15:00.
        var length = (r.End ?? Booking.End) - (r.Start ?? Booking.Start);

        r.Start = value;
        r.End = value + length > Booking.End ? Booking.End : value + length;

        await OnChanged.InvokeAsync();
    }

    private async Task ToAsync(ApptBookClientDto r, DateTime value)
    {
        // The end is stored as given. Summary shows no length when it is not after the start.
        r.End = value;

        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// What a part shows as: blank uses the shift's own kind.
    /// </summary>
    private async Task TypeAsync(ApptBookClientDto r, ChangeEventArgs e)
    {
        // A blank or non-numeric value gives null, so the part shows as the shift's own kind.
        r.ClientShiftTypeId = int.TryParse(e.Value?.ToString(), out var t) ? t : null;

        await OnChanged.InvokeAsync();
    }

    // ---- somebody else --------------------------------------------------

    private void AddKey(KeyboardEventArgs e)
    {
        // Only Escape closes the list; any other key leaves it open.
        if (e.Key == "Escape") _adding = false;
    }

    /// <summary>
    /// Goes with somebody else. A single resident still holding the whole
    /// shift is given a part of their own first.
    /// </summary>
    private async Task AddAsync(int id)
    {
        // The list closes on every pick, including one that is ignored as a duplicate.
        _adding = false;

        if (Booking.Clients.Any(c => c.ClientId == id)) return;

        // A lone resident still holding the whole shift gets times of their own first. Booking
        // already holds them when Next is asked for the newcomer's times.
        if (Booking.Clients is { Count: 1 } c && c[0].Start is null)
        {
            (c[0].Start, c[0].End) = DrawerParts.Next(Booking, c[0]);
        }

        var (start, end) = DrawerParts.Next(Booking, null);

        // With two or more residents, Part is false and the toggle is hidden, so each resident now
        // has their own card.
        Booking.Clients.Add(new ApptBookClientDto { ClientId = id, Start = start, End = end });

        await OnChanged.InvokeAsync();
    }
}
