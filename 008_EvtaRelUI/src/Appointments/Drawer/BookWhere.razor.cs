/*
 * Renders the "Where" card of a booking drawer: an in-person or by-phone choice, a start place,
 * and an optional finish place, each set through a searchable list. It reads the Booking request
 * plus the Choices and Draft data, writes the chosen ids or typed address back into Booking, and
 * raises OnChanged after each change. Private flags record whether the list is open, whether it
 * edits the start or the finish, and whether focus must go back to a button after the next render.
 * Typed addresses become places through the API. OnAfterRenderAsync wires a JavaScript list walker
 * whenever the open list changes, and DisposeAsync releases it.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaRel.UI.Appointments.Drawer;

/// <summary>
/// Where the shift runs, and where it ends.
/// </summary>
/// <remarks>
/// The start stays the headline. The end is opt-in; without one the shift ends where it starts.
/// Keyboard reaches every choice.</remarks>
public class BookWhere : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// _open shows a list and _end says which side it edits: false for the start, true for the
    /// finish. _wasOpen and _wasEnd hold the values seen at the last render, so the list is rewired
    /// only when they change. _focusBack asks OnAfterRenderAsync to focus a button once. _busy
    /// stops MakePlaceAsync from overlapping itself. _adding shows the finish row before any
    /// EndPlaceId exists.
    /// </summary>
    private bool _open, _wasOpen, _focusBack, _busy, _end, _wasEnd, _adding;
    /// <summary>
    /// Address reported back by AddressTyped through FoundAddressChanged and passed to it again as
    /// FoundAddress. It is cleared on each toggle, and also when the address matches a known place
    /// or becomes a new one.
    /// </summary>
    private string _found;
    /// <summary>
    /// Message shown under the list when a place could not be made. Toggle, ToggleEnd, FoundAsync
    /// and MakePlaceAsync clear it before doing their work.
    /// </summary>
    private string _problem;
    /// <summary>
    /// Filled by reference captures during render. The three buttons are the focus targets chosen
    /// in OnAfterRenderAsync, and _list is the list element handed to the JavaScript walker.
    /// </summary>
    private ElementReference _toggle, _endToggle, _addEnd, _list;
    /// <summary>
    /// _js is the imported module, loaded on the first open and kept until DisposeAsync. _walk is
    /// the handle for one open list, released each time the list closes or switches side.
    /// </summary>
    private IJSObjectReference _js, _walk;
    /// <inheritdoc />
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "abk-cd");
        __builder.AddAttribute(2, "data-tour", "roster-book-where");
        __builder.AddAttribute(3, "aria-labelledby", "abk-where");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "abk-cdh");
        __builder.AddMarkupContent(6, "<h3 class=\"abk-cdt\" id=\"abk-where\">Where</h3>");
        // Current falls back to defaults, so this tag appears only when no place can be named at
        // all, and never for a booking held by phone.
        if (Current == null && !ByPhone)
        {
            __builder.AddMarkupContent(7, "<span class=\"abk-tag\" data-t=\"warn\">Needed</span>");
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(8, "\r\n    ");
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "abk-cdb");
        // The in-person/by-phone switch appears only when PhoneOffered holds, so house shifts and
        // types that do not ask never see it.
        if (PhoneOffered)
        {
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "abk-fr");
            __builder.AddMarkupContent(13, "<span class=\"abk-k\">Held</span>\r\n                ");
            __builder.OpenComponent<EvtaRel.UI.Components.DsSegment>(14);
            __builder.AddComponentParameter(15, "Options", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<IReadOnlyList<DsSegment.Option>>(HeldOptions));
            __builder.AddComponentParameter(16, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(ByPhone ? "phone" : "person"));
            // The segment reports its string value: "phone" becomes true and any other value
            // becomes false, so the values in HeldOptions must stay "person" and "phone".
            __builder.AddComponentParameter(17, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, new Func<string, System.Threading.Tasks.Task>((v) => {
        return
                    HeldAsync(v=="phone");
    }))));
            __builder.AddComponentParameter(18, "AriaLabel", "How it is held");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        // A phone booking hides the whole start and finish pair, so no place is asked for.
        if (ByPhone)
        {
            __builder.AddMarkupContent(19, "<span class=\"abk-k\">Held by phone: no meeting place, and no km or travel is paid.</span>");
        }
        else
        {
            __builder.OpenElement(20, "div");
            __builder.AddAttribute(21, "class", "abk-pair");
            // With a null value the attribute is left out, so data-joined appears only while
            // Joined holds.
            __builder.AddAttribute(22, "data-joined", Joined ? "1" : null);
            __builder.AddAttribute(23, "role", "group");
            __builder.AddAttribute(24, "aria-label", "Where the shift starts and finishes");
            __builder.OpenElement(25, "div");
            __builder.AddAttribute(26, "class", "abk-fr");
            __builder.OpenElement(27, "span");
            __builder.AddAttribute(28, "class", "abk-k");
            // Without a finish the start serves both ends, so the label says so.
            __builder.AddContent(29, EndShown ? "Starts at" : "Starts and finishes at");
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\r\n                    ");
            __builder.OpenElement(31, "div");
            __builder.AddAttribute(32, "class", "abk-wcs");
            // Current is worked out anew on each read from Suggestions and the defaults, so it is
            // read once into a local for the whole row.
            var a = Current;
            if (a != null)
            {
                __builder.OpenElement(33, "div");
                __builder.AddAttribute(34, "class", "abk-wc");
                __builder.AddAttribute(35, "data-k", "p");
                __builder.OpenElement(36, "span");
                __builder.AddAttribute(37, "class", "abk-av");
                __builder.AddAttribute(38, "aria-hidden", "true");
                // A finish is shown, so the start gets the start icon. Otherwise a house sign
                // marks a place used for both ends.
                if (EndShown)
                {
                    __builder.AddContent(39, PlaceIcons.Start);
                }
                else
                {
                    __builder.AddMarkupContent(40, "⌂");
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(41, "\r\n                                ");
                __builder.OpenElement(42, "span");
                __builder.AddAttribute(43, "class", "abk-wcn");
                __builder.OpenElement(44, "b");
                __builder.AddContent(45, a.Name);
                __builder.CloseElement();
                __builder.OpenElement(46, "span");
                __builder.AddAttribute(47, "class", "abk-k");
                __builder.AddContent(48, a.Address);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(49, "\r\n                                <span></span>\r\n                                ");
                __builder.OpenElement(50, "button");
                __builder.AddAttribute(51, "type", "button");
                __builder.AddAttribute(52, "class", "abk-btn");
                __builder.AddAttribute(53, "aria-label", EndShown ? "Change where it starts" : "Change the meeting place");
                // This reports expanded only while the list is open for the start. A list open for
                // the finish leaves it false.
                __builder.AddAttribute(54, "aria-expanded", _open && !_end ? "true" : "false");
                __builder.AddAttribute(55, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Toggle));
                // Keys accepted by DrawerSearch.OpensWith open the start list straight from the
                // button, so a keyboard user can begin without clicking.
                __builder.AddAttribute(56, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, TypeToOpen));
                // Both branches capture into _toggle, so returning focus finds the start button
                // whichever form is shown.
                __builder.AddElementReferenceCapture(57, (Microsoft.AspNetCore.Components.ElementReference __value) => {
                    _toggle = __value;
                }
                );
                __builder.AddContent(58, "Change");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                // No start place can be named, so a larger call-to-action button stands in for the
                // place card.
                __builder.OpenElement(59, "button");
                __builder.AddAttribute(60, "type", "button");
                __builder.AddAttribute(61, "class", "abk-pkc");
                __builder.AddAttribute(62, "data-on", _open ? "true" : "false");
                __builder.AddAttribute(63, "aria-expanded", _open ? "true" : "false");
                __builder.AddAttribute(64, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Toggle));
                __builder.AddAttribute(65, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, TypeToOpen));
                __builder.AddElementReferenceCapture(66, (Microsoft.AspNetCore.Components.ElementReference __value) => {
                    _toggle = __value;
                }
                );
                __builder.AddMarkupContent(67, "<span class=\"abk-pki\" aria-hidden=\"true\">+</span>\r\n                                ");
                __builder.OpenElement(68, "span");
                __builder.AddAttribute(69, "class", "abk-pkt");
                __builder.AddMarkupContent(70, "<b>Set the meeting place</b>");
                __builder.OpenElement(71, "span");
                __builder.AddAttribute(72, "class", "abk-k");
                // The hint shows only when the shift is for clients and none is picked yet.
                // Otherwise the text is empty.
                __builder.AddContent(73, Booking.Clients.Count == 0 && !StaffOnly ? "Pick a client to use their address" : "");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(74, "\r\n                                ");
                __builder.AddMarkupContent(75, "<span class=\"abk-sgbc\" aria-hidden=\"true\">▾</span>");
                __builder.CloseElement();
            }
            // The start list opens inline under the start row. Passing Booking.PlaceId marks the
            // chosen row with data-on.
            if (_open && !_end)
            {
                __builder.AddContent(76, Picker(Booking.PlaceId));
            }
            // Without a finish, the address line sits inside the start row. With a finish, both
            // lines move below the pair (see the EndShown branch after the pair closes).
            if (!EndShown)
            {
                __builder.OpenElement(77, "span");
                __builder.AddAttribute(78, "class", "abk-k");
                __builder.AddContent(79, Line);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            // The finish row shows once EndPlaceId is set or AddEnd has set _adding.
            if (EndShown)
            {
                __builder.OpenElement(80, "div");
                __builder.AddAttribute(81, "class", "abk-fr");
                __builder.AddMarkupContent(82, "<span class=\"abk-k\">Finishes at</span>\r\n                        ");
                __builder.OpenElement(83, "div");
                __builder.AddAttribute(84, "class", "abk-wcs");
                // EndCurrent looks up Suggestions on each read, so it is read once here.
                var b = EndCurrent;
                if (b != null)
                {
                    __builder.OpenElement(85, "div");
                    __builder.AddAttribute(86, "class", "abk-wc");
                    __builder.AddAttribute(87, "data-k", "p");
                    __builder.OpenElement(88, "span");
                    __builder.AddAttribute(89, "class", "abk-av");
                    __builder.AddAttribute(90, "aria-hidden", "true");
                    __builder.AddContent(91, PlaceIcons.Finish);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(92, "\r\n                                    ");
                    __builder.OpenElement(93, "span");
                    __builder.AddAttribute(94, "class", "abk-wcn");
                    __builder.OpenElement(95, "b");
                    __builder.AddContent(96, b.Name);
                    __builder.CloseElement();
                    __builder.OpenElement(97, "span");
                    __builder.AddAttribute(98, "class", "abk-k");
                    __builder.AddContent(99, b.Address);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(100, "\r\n                                    ");
                    __builder.OpenElement(101, "button");
                    __builder.AddAttribute(102, "type", "button");
                    __builder.AddAttribute(103, "class", "abk-btn");
                    __builder.AddAttribute(104, "aria-label", "Remove where it finishes");
                    // Remove clears EndPlaceId through RemoveEndAsync, so the shift again finishes
                    // where it starts.
                    __builder.AddAttribute(105, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, RemoveEndAsync));
                    __builder.AddContent(106, "Remove");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(107, "\r\n                                    ");
                    __builder.OpenElement(108, "button");
                    __builder.AddAttribute(109, "type", "button");
                    __builder.AddAttribute(110, "class", "abk-btn");
                    __builder.AddAttribute(111, "aria-label", "Change where it finishes");
                    __builder.AddAttribute(112, "aria-expanded", _open && _end ? "true" : "false");
                    __builder.AddAttribute(113, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleEnd));
                    // This mirrors the start button, but it opens the finish list.
                    __builder.AddAttribute(114, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, TypeToOpenEnd));
                    __builder.AddElementReferenceCapture(115, (Microsoft.AspNetCore.Components.ElementReference __value) => {
                        _endToggle = __value;
                    }
                    );
                    __builder.AddContent(116, "Change");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else
                {
                    // This branch shows the row added by AddEnd before a finish is picked.
                    __builder.OpenElement(117, "button");
                    __builder.AddAttribute(118, "type", "button");
                    __builder.AddAttribute(119, "class", "abk-pkc");
                    __builder.AddAttribute(120, "data-on", _open && _end ? "true" : "false");
                    __builder.AddAttribute(121, "aria-expanded", _open && _end ? "true" : "false");
                    __builder.AddAttribute(122, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, ToggleEnd));
                    __builder.AddAttribute(123, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, TypeToOpenEnd));
                    __builder.AddElementReferenceCapture(124, (Microsoft.AspNetCore.Components.ElementReference __value) => {
                        _endToggle = __value;
                    }
                    );
                    __builder.AddMarkupContent(125, "<span class=\"abk-pki\" aria-hidden=\"true\">+</span>\r\n                                    ");
                    __builder.AddMarkupContent(126, "<span class=\"abk-pkt\"><b>Set where it finishes</b><span class=\"abk-k\">Where the shift finishes</span></span>\r\n                                    ");
                    __builder.AddMarkupContent(127, "<span class=\"abk-sgbc\" aria-hidden=\"true\">▾</span>");
                    __builder.CloseElement();
                }
                // The finish list opens under the finish row and marks Booking.EndPlaceId as
                // picked.
                if (_open && _end)
                {
                    __builder.AddContent(128, Picker(Booking.EndPlaceId));
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // With a finish, the start line and the finish line are shown one after the other
            // below the pair.
            if (EndShown)
            {
                __builder.OpenElement(129, "span");
                __builder.AddAttribute(130, "class", "abk-k");
                __builder.AddContent(131, Line);
                __builder.CloseElement();
                __builder.AddMarkupContent(132, "\r\n                ");
                __builder.OpenElement(133, "span");
                __builder.AddAttribute(134, "class", "abk-k");
                __builder.AddContent(135, EndLine);
                __builder.CloseElement();
            }
            else if (!AtHouse)
            {
                __builder.OpenElement(136, "button");
                __builder.AddAttribute(137, "type", "button");
                __builder.AddAttribute(138, "class", "abk-add");
                __builder.AddAttribute(139, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, AddEnd));
                __builder.AddElementReferenceCapture(140, (Microsoft.AspNetCore.Components.ElementReference __value) => {
                    _addEnd = __value;
                }
                );
                __builder.AddContent(141, "+ Finishes somewhere else");
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Used only by MakePlaceAsync to turn a typed address into a place.
    /// </summary>
    [Inject]
    private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Used to import the drawer's JavaScript module on the first open.
    /// </summary>
    [Inject]
    private IJSRuntime Js { get; set; } = null!;

    /// <summary>
    /// Changed in place: ByPhone, PlaceId, PlaceAddress and EndPlaceId are written here before
    /// OnChanged is raised.
    /// </summary>
    [Parameter][EditorRequired] public ApptBookRequest Booking { get; set; } = null!;

    /// <summary>
    /// Client and office data. It is read with null-conditional access here, so a null Choices
    /// gives no client homes or offices in Suggestions.
    /// </summary>
    [Parameter] public ApptBookChoicesDto? Choices { get; set; }

    /// <summary>
    /// Saved places: client homes, plus care site, activity and other places added to Suggestions.
    /// </summary>
    [Parameter] public ApptBookDraftDto? Draft { get; set; }

    /// <summary>
    /// Raised after each change this component makes to Booking.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Together with AtHouse, this decides whether the phone choice is offered.
    /// </summary>
    [Parameter] public bool AsksHeld { get; set; } = true;

    /// <summary>
    /// A staff-only shift has no client to save a place to (SaveFor is null), leads with the
    /// office, and changes several hints.
    /// </summary>
    [Parameter] public bool StaffOnly { get; set; }

    /// <summary>
    /// A house shift: no phone option, no home or office default, and no button to finish somewhere
    /// else.
    /// </summary>
    [Parameter] public bool AtHouse { get; set; }

    /// <summary>The type is run from an office, so it leads with the worker's office.</summary>
    [Parameter] public bool OfficeType { get; set; }

    /// <summary>
    /// The type is done at home, so it leads with the lead staff member's home.
    /// </summary>
    [Parameter] public bool HomeType { get; set; }

    /// <summary>
    /// House shifts never offer phone, even when AsksHeld is true.
    /// </summary>
    private bool PhoneOffered => AsksHeld && !AtHouse;

    /// <summary>
    /// A null Booking.ByPhone counts as in person. A stored true is ignored when phone is not
    /// offered.
    /// </summary>
    private bool ByPhone => PhoneOffered && Booking.ByPhone==true;

    /// <summary>
    /// The first value of each option is the string that HeldAsync's callback compares against
    /// "phone".
    /// </summary>
    private static readonly DsSegment.Option[] HeldOptions =
    [
        new("person", "In person"),
        new("phone", "Held by phone")
    ];

    /// <summary>
    /// Id is null for a typed address not yet made into a place. OneOff marks a place for this
    /// shift only. SavedTo is the first name of the client a place was saved to, used by Line and
    /// EndLine.
    /// </summary>
    private sealed record Place(
        int? Id,
        string Name,
        string? Address,
        bool OneOff = false,
        string? SavedTo = null);
    /// <summary>
    /// Places made through the API in this component's life. They are kept so Suggestions, Current
    /// and EndCurrent can find them by id with their OneOff and SavedTo flags.
    /// </summary>
    private readonly List<Place> _made = [];

    /// <summary>Someone the place would belong to, when the address is being saved.</summary>
    private sealed record Owner(int Id, string First);

    /// <summary>
    /// Builds the full list in a fixed order: for each booked client their home and own places,
    /// then places made here, then offices, then the draft's care site, activity and other places.
    /// Earlier entries win on duplicate ids.
    /// </summary>
    private IReadOnlyList<Place> Suggestions
    {
        get
        {
            var list = new List<Place>();
            foreach (var c in Booking.Clients)
            {
                var h = Choices?.Clients.FirstOrDefault(x => x.Id == c.ClientId);
                // A home from Choices is preferred. Only when it is missing is the draft's saved
                // home for that client used.
                if (h?.HomePlaceId is { } home)
                {
                    list.Add(new Place(home, $"{DrawerSearch.First(h.Name)}'s home", h.Address));
                }
                else if (Draft?.Places.FirstOrDefault(d => d.Kind == ApptPlaceKind.Home && d.PersonId == c.ClientId) is { } saved)
                {
                    list.Add(new Place(saved.Id, saved.Name, saved.Address));
                }
                // A client's own places are added whether or not a home was found.
                foreach (var own in h?.Places ?? [])
                {
                    list.Add(new Place(own.Id, own.Name, own.Address));
                }
            }
            list.AddRange(_made);
            foreach (var office in Choices?.Offices ?? [])
            {
                list.Add(new Place(office.Id, office.Name, office.Address));
            }
            // Only these three kinds are taken from the draft. Draft home places enter only
            // through the per-client branch above.
            foreach (var p in Draft?.Places.Where(p => p.Kind is ApptPlaceKind.CareSite or ApptPlaceKind.Activity or ApptPlaceKind.Other) ?? [])
            {
                list.Add(new Place(p.Id,
                    p.Kind == ApptPlaceKind.Other && string.IsNullOrWhiteSpace(p.Name) ? "Saved place" : p.Name,
                    p.Address, p.OneOff));
            }
            // DistinctBy keeps the first place for each id. For example, if a place made here
            // shares id 9 with an office, the made entry stays, along with its SavedTo.
            return [.. list.DistinctBy(p => p.Id)];
        }
    }

    /// <summary>
    /// Filters Suggestions by the search text through DrawerSearch.Matches on name and address. It
    /// is recomputed on each read, and Picker reads it twice.
    /// </summary>
    private IReadOnlyList<Place> Options => [.. Suggestions.Where(p =>
        DrawerSearch.Matches(_query, p.Name, p.Address))];

    /// <summary>A place chosen for one client can be saved to them.</summary>
    private Owner? SaveFor
    {
        // Only the first booked client is offered as owner. Null is returned for staff-only
        // shifts, when there is no client, or when Choices has no name for the client. Null makes
        // the typed address one-off in Picker.
        get
        {
            if (StaffOnly) return null;
            var first = Booking.Clients.FirstOrDefault();
            if (first == null) return null;
            var name = Choices?.Clients.FirstOrDefault(x => x.Id == first.ClientId)?.Name;
            return string.IsNullOrEmpty(name) ? null
                : new Owner(first.ClientId, DrawerSearch.First(name));
        }
    }

    /// <summary>The meeting place, with its name whether it was typed or saved.</summary>
    private Place? Current
    {
        // Precedence: a chosen PlaceId (named as the lead's home, found in Suggestions, or "Saved
        // place"), then a typed address, then the lead's home for home types, then the office
        // default, then the first client's home. The defaults are only shown and are never written
        // to Booking.
        get
        {
            if (Booking.PlaceId is { } id)
            {
                // If PlaceId 7 is also the lead's home place, the name comes from
                // DrawerPlace.HomeName rather than from Suggestions.
                if (LeadHome is { } h && h.PlaceId == id)
                {
                    return new(id, DrawerPlace.HomeName(h), null);
                }
                // An id missing from every source still gets a card, named "Saved place" and
                // without an address.
                return Suggestions.FirstOrDefault(p => p.Id == id) ?? new(id, "Saved place", null);
            }
            // A typed address with no place id is shown as "Other address".
            if (!string.IsNullOrWhiteSpace(Booking.PlaceAddress))
            {
                return new(null, "Other address", Booking.PlaceAddress);
            }
            // These types lead with where the staff member lives, which is named from them.
            if (HomeType && !AtHouse)
            {
                // For home types, a missing lead home gives null rather than falling through to
                // the office or a client.
                return LeadHome is { } h ? new(h.PlaceId, DrawerPlace.HomeName(h), null) : null;
            }
            // Office types and staff-only shifts lead with the worker's office.
            if (DefaultOffice is { } off)
            {
                return new(off.Place.Id, off.Place.Name, off.Place.Address);
            }
            // As a last resort, the first client's address is used. Its Id comes from HomePlaceId
            // and may be null.
            var first = Booking.Clients.FirstOrDefault();
            if (first != null)
            {
                var c = Choices?.Clients.FirstOrDefault(x => x.Id == first.ClientId);
                // A client with an empty or missing address gives null, so the "Needed" tag shows.
                return c?.Address is { Length: > 0 } a ? new(c.HomePlaceId, $"{DrawerSearch.First(c.Name)}'s home", a) : null;
            }
            return null;
        }
    }

    /// <summary>The worker's office, where the type leads with it.</summary>
    /// <remarks>Client types lead with the client's own address. A staff-only shift does not.</remarks>
    private DrawerPlace.Office? DefaultOffice =>
        Booking.PlaceId == null && string.IsNullOrWhiteSpace(Booking.PlaceAddress)
        && !AtHouse && !HomeType && (StaffOnly || OfficeType)
            ? DrawerPlace.DefaultOffice(Booking.Staff.FirstOrDefault(w => w.Role == Raldalio.Core.Roster.BookingRole.Lead)?.WorkerId, Choices)
            : null;

    /// <summary>The lead's home, where their shift leads with it.</summary>
    private DrawerPlace.Home? LeadHome =>
        DrawerPlace.DefaultHome(Booking.Staff.FirstOrDefault(w => w.Role == Raldalio.Core.Roster.BookingRole.Lead)?.WorkerId, Choices);

    /// <summary>The shift starts at the lead's home and has no separate finish.</summary>
    private bool AtLeadHome => LeadHome is { } h && Current?.Id == h.PlaceId && Booking.EndPlaceId == null;

    /// <summary>
    /// The finish row shows while adding, even before any EndPlaceId is set.
    /// </summary>
    private bool EndShown => Booking.EndPlaceId != null || _adding;

    /// <summary>Start and end read as one pair once both are set and the list is closed.</summary>
    private bool Joined => EndShown && Current != null && EndCurrent != null && !_open;

    /// <summary>The finish place, named from its own choice list.</summary>
    private Place? EndCurrent
    {
        // This is named the same way as Current's chosen id, but without the lead-home case.
        get
        {
            // With no EndPlaceId there is nothing to name, even while _adding shows the row.
            if (Booking.EndPlaceId is not { } id)
            {
                return null;
            }
            return Suggestions.FirstOrDefault(p => p.Id == id) ?? new(id, "Saved place", null);
        }
    }

    /// <summary>
    /// This text comes from the finish place's flags: one-off, saved to a named client, or plain.
    /// With no finish it prompts for one.
    /// </summary>
    private string? EndLine => EndCurrent is { } e
        ? e.OneOff
            ? "For this shift only: it ends at this address, and the drive on from it is measured from here. It is not saved to anyone's places."
            : e.SavedTo is { } name
                ? DrawerPlace.SavedEndLine(name)
                : "The shift ends here. The drive on from it is measured from this place."
        : "Pick where the shift finishes. Without one it ends where it starts.";

    /// <summary>The address, as the drawer shows it.</summary>
    private string? Line
    {
        // The line under the start place follows the same order as Current's flags: lead home,
        // one-off, saved to a client, house shift, office default, staff-only or no clients, and
        // otherwise the client's address.
        get
        {
            if (Current is { } c)
            {
                // AtLeadHome also needs EndPlaceId to be null, so a home start with a separate
                // finish falls through to the other lines.
                return AtLeadHome
                    ? DrawerPlace.HomeLine(LeadHome)
                    : c.OneOff
                        ? "For this shift only: km and travel are measured from this address. It is not saved to anyone's places."
                        : c.SavedTo is { } name
                            ? DrawerPlace.SavedLine(name)
                            : AtHouse ? "A house shift is booked at the house it covers, or at the site's own address for every house on a site. A resident going out with the staff member is booked where they go."
                            : DefaultOffice is { } o ? DrawerPlace.OfficeLine(o)
                            : StaffOnly || Booking.Clients.Count == 0 ? "Starts at the office. Change it if they meet somewhere else."
                            : "Starts at the client's address. Change it if they meet somewhere else.";
            }
            // No start place and a home type means the lead or their home address is missing.
            if (HomeType && !AtHouse)
            {
                return "This type is done at home. Pick the staff member, and save their home address on their profile.";
            }
            // This is reached when Current is null, for example when no client with an address is
            // booked.
            return "Set the address first. Travel time and km are checked from it.";
        }
    }

    /// <summary>
    /// Returns without raising OnChanged when nothing changes. Because Booking.ByPhone is compared
    /// as a nullable, moving from null to false still counts as a change.
    /// </summary>
    private async Task HeldAsync(bool byPhone)
    {
        if (Booking.ByPhone == byPhone)
        {
            return;
        }
        Booking.ByPhone = byPhone;
        // Switching how the shift is held closes any open list and drops an unpicked finish row.
        _open = _adding = false;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// The formula _open = !_open || _end works like this: closed opens it, open on the start
    /// closes it, and open on the finish keeps it open but switches to the start. It also drops an
    /// unpicked finish row and resets the search state.
    /// </summary>
    private void Toggle()
    {
        _open = !_open || _end;
        _end = false;
        _adding = false;
        _query = "";
        _found = null;
        _problem = null;
    }

    /// <summary>
    /// This is the mirror of Toggle. If the list closes while the finish row was only being added,
    /// the row is dropped and focus goes back to a button, chosen by OnAfterRenderAsync.
    /// </summary>
    private void ToggleEnd()
    {
        _open = !_open || !_end;
        _end = true;
        if (!_open && _adding)
        {
            _adding = false;
            _focusBack = true;
        }
        _query = "";
        _found = null;
        _problem = null;
    }

    /// <summary>
    /// Setting _open to false first makes ToggleEnd always open: !false || !_end is true. The
    /// finish list therefore opens at once under the new row.
    /// </summary>
    private void AddEnd()
    {
        _adding = true; _open = false;
        ToggleEnd();
    }

    /// <summary>
    /// _end stays true so the focus logic targets the finish side. With EndShown now false, focus
    /// lands on the "Finishes somewhere else" button.
    /// </summary>
    private async Task RemoveEndAsync()
    {
        Booking.EndPlaceId = null;
        _adding = false; _open = false; _end = true;
        _focusBack = true;
        await OnChanged.InvokeAsync();
    }

    /// <summary>Escape closes the list and hands focus back to the button.</summary>
    private Task ListKeyAsync(KeyboardEventArgs e)
    {
        // Escape also drops an unpicked finish row. OnAfterRenderAsync then picks the button by
        // _end and EndShown.
        if (e.Key == "Escape") { _open = false; _adding = false; _focusBack = true; }
        return Task.CompletedTask;
    }

    private void TypeToOpen(KeyboardEventArgs e)
    {
        // Ignored while any list is open, so typing into an open list does not toggle it.
        if (DrawerSearch.OpensWith(e.Key, e.CtrlKey, e.AltKey, e.MetaKey) == null || _open) return;
        Toggle();
    }

    private void TypeToOpenEnd(KeyboardEventArgs e)
    {
        // Same rule as TypeToOpen, but it opens the finish list.
        if (DrawerSearch.OpensWith(e.Key, e.CtrlKey, e.AltKey, e.MetaKey) == null || _open) return;
        ToggleEnd();
    }

    /// <summary>
    /// If a reported address matches a known suggestion under DrawerPlace.SameAddress, that place
    /// is picked instead of a new one being made. A null address only clears the found state.
    /// </summary>
    private async Task FoundAsync(string? address)
    {
        _found = address;
        _problem = null;
        if (address == null) return;
        var known = Suggestions.FirstOrDefault(p => DrawerPlace.SameAddress(address, p.Address));
        if (known != null)
        {
            _found = null;
            await PickAsync(known.Id);
        }
    }

    /// <summary>
    /// Closes the list and sends focus back. The _end flag decides whether the id goes to the start
    /// or the finish.
    /// </summary>
    private async Task PickAsync(int? id)
    {
        _open = false;
        _focusBack = true;
        if (_end)
        {
            _adding = false;
            // Finishing where it starts needs no separate end.
            Booking.EndPlaceId = id == Current?.Id ? null : id;
            await OnChanged.InvokeAsync();
            return;
        }
        // The typed address is cleared so Current resolves by id. Picking null through "Clear it"
        // clears both, so Current falls back to the defaults.
        Booking.PlaceId = id;
        Booking.PlaceAddress = null;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Guarded by _busy so a second click cannot start another request. When the result has no
    /// place, its Problem text (or a fixed message) is shown.
    /// </summary>
    private async Task MakePlaceAsync(string address, Owner? owner)
    {
        if (_busy) return;
        _busy = true;
        _problem = null;
        try
        {
            var made = await Api.BookPlaceFromAddressAsync(new ApptBookPlaceRequest
            {
                Address = address,
                SaveForClientId = owner?.Id
            });
            if (made.Place is not { } p)
            {
                _problem = made.Problem ?? "The address was not set. Try again.";
                return;
            }
            // Saving the same address again goes on one row, so it may already be here.
            _made.RemoveAll(x => x.Id == p.Id);
            // SavedTo is the owner's first name, or null when the address was used without saving.
            _made.Add(new Place(p.Id, p.Name, p.Address, p.OneOff, owner?.First));
            _found = null;
            await PickAsync(p.Id);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Cancellation is left out of this catch, so it propagates. Every other failure
            // becomes a retry message.
            _problem = "The address was not set. Try again.";
        }
        finally
        {
            _busy = false;
        }
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is handled first, then the list is rewired only when something relevant changed.
        // JS failures, a lost connection, and invalid-operation errors are swallowed.
        try
        {
        if (_focusBack)
        {
            _focusBack = false;
            // The start side focuses _toggle. The finish side focuses _endToggle when the finish
            // row is shown, and otherwise _addEnd.
            await (!_end ? _toggle : EndShown ? _endToggle : _addEnd).FocusAsync();
        }
        // Nothing is done when the list stays closed, or stays open on the same side. Opening the
        // finish list while the start list is open still rewires, because _end changed.
        if (_open == _wasOpen && (!_open || _end == _wasEnd))
        {
            return;
        }
        _wasOpen = _open;
        _wasEnd = _end;
        // The old walker is released before a new one is made, and on close none is made.
        await ReleaseWalkAsync();
        if (_open)
        {
            // The module is imported once and kept for later opens.
            _js ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/roster-drawer.js");
            // _list was captured during the render just finished, so it points at the list now on
            // screen.
            _walk = await _js.InvokeAsync<IJSObjectReference>("walkList", _list, ".abk-pko");
            await _js.InvokeVoidAsync("focusFirst", _list, "input");
        }
        }
        catch (Microsoft.JSInterop.JSException) { }
        catch (Microsoft.JSInterop.JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// picked is the id marked with data-on. The search input stops click and keydown from reaching
    /// handlers on enclosing elements.
    /// </summary>
    private RenderFragment Picker(int? picked) => new(__b =>
    {
        __b.OpenElement(0, "div");
        __b.AddAttribute(1, "class", "abk-pkp");
        __b.AddAttribute(2, "role", "group");
        __b.AddAttribute(3, "aria-label",  _end ? "Set where the shift finishes" : "Set the meeting place");
        __b.OpenElement(4, "div");
        __b.AddAttribute(5, "class", "abk-srch");
        __b.AddAttribute(6, "role", "search");
        __b.OpenElement(7, "span");
        __b.AddAttribute(8, "class", "abk-ci");
        __b.AddAttribute(9, "aria-hidden", "true");
        __b.CloseElement();
        __b.AddMarkupContent(15, "\r\n                        ");
        __b.OpenElement(16, "input");
        __b.AddAttribute(17, "class", "abk-srchf");
        __b.AddAttribute(18, "placeholder", "Find a place, or type the address");
        __b.AddAttribute(19, "value", _query);
        __b.AddAttribute(20, "aria-label",  _end ? "Search where it finishes" : "Search where to start");
        __b.AddEventStopPropagationAttribute(21, "onclick", true);
        __b.AddEventStopPropagationAttribute(22, "onkeydown", true);
        // Each keystroke updates _query, and the re-render filters Options and may show
        // AddressTyped.
        __b.AddAttribute(23, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder<System.String>(this, __value => _query = __value, _query));
        __b.CloseElement();
        __b.CloseElement();
        __b.OpenElement(24, "div");
        __b.AddAttribute(25, "class", "abk-pko");
        __b.AddAttribute(26, "role", "listbox");
        __b.AddAttribute(27, "aria-label", "Places");
        // Only Escape is handled here, through ListKeyAsync.
        __b.AddAttribute(28, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, ListKeyAsync));
        __b.AddElementReferenceCapture(29, (Microsoft.AspNetCore.Components.ElementReference __value) => {
            _list = __value;
        }
        );
        __b.OpenRegion(30);
        foreach (var o in Options)
        {
            __b.OpenElement(49, "div");
            __b.AddAttribute(50, "class", "abk-pko");
            __b.AddAttribute(51, "role", "option");
            __b.AddAttribute(52, "aria-selected", "false");
            __b.AddAttribute(53, "data-on", o.Id==picked ? "true" : "false");
            // Each row's lambda captures its own o, so clicking a row picks that row's id.
            __b.AddAttribute(54, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => PickAsync(o.Id)));
            __b.OpenElement(55, "span");
            __b.AddAttribute(56, "class", "abk-av");
            __b.AddAttribute(57, "aria-hidden", "true");
            // One-off places get the typed-address icon and show their address through
            // PlaceIcons.ForAddress.
            __b.AddContent(58, o.OneOff ? PlaceIcons.Typed : PlaceIcons.For(o.Name));
            __b.CloseElement();
            __b.AddMarkupContent(59, "\r\n                            ");
            __b.OpenElement(60, "span");
            __b.AddAttribute(61, "class", "abk-pkt");
            __b.OpenElement(62, "b");
            __b.AddContent(63, o.Name);
            __b.CloseElement();
            __b.OpenElement(64, "span");
            __b.AddAttribute(65, "class", "abk-k");
            __b.AddContent(66, o.OneOff ? PlaceIcons.ForAddress(o.Address) : o.Address);
            __b.CloseElement();
            __b.CloseElement();
            __b.CloseElement();
            __b.AddMarkupContent(67, "\r\n                        ");
        }
        // The empty hint shows only with no search text and no suggestions. A search with no
        // matches shows nothing here.
        if (_query.Length == 0 && Options.Count == 0)
        {
            __b.OpenElement(68, "div");
            __b.AddAttribute(69, "class", "abk-empty");
            __b.AddContent(70, StaffOnly ? "Search for a place to start from, or type an address." : Booking.Clients.Count == 0 ? "Pick a client to use their address, or type one." : "Search saved places, or type an address.");
            __b.CloseElement();
            __b.AddMarkupContent(71, "\r\n                    ");
        }
        __b.CloseRegion();
        // The address block appears only when DrawerSearch.SeemsAddress accepts the text. The
        // cleaned text and the SaveFor owner are captured once for both callbacks.
        if (DrawerSearch.SeemsAddress(_query))
        {
            var found = DrawerSearch.Cleaned(_query);
            var client = SaveFor;
            __b.OpenRegion(72);
            __b.OpenComponent<EvtaRel.UI.Appointments.Drawer.AddressTyped>(73);
            __b.AddComponentParameter(74, "Address", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<string>(found));
            __b.AddComponentParameter(75, "Busy", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<bool>(_busy));
            __b.AddComponentParameter(76, "FoundAddress", _found);
            __b.AddComponentParameter(77, "FoundAddressChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<EventCallback<string>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, FoundAsync)));
            // With no owner the address can only be used for this shift.
            __b.AddComponentParameter(78, "OneOff", client is null);
            __b.AddComponentParameter(79, "SaveForName", client?.First);
            // SaveTo saves the place to the first client. UseAddress makes it with no owner.
            __b.AddComponentParameter(80, "SaveTo", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => MakePlaceAsync(found, client)));
            __b.AddComponentParameter(81, "UseAddress", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => MakePlaceAsync(found, null)));
            __b.CloseComponent();
            __b.CloseRegion();
        }
        if (_problem != null)
        {
            __b.OpenElement(82, "span");
            __b.AddAttribute(83, "class", "abk-warn");
            __b.AddContent(84, _problem);
            __b.CloseElement();
        }
        __b.OpenElement(85, "div");
        __b.AddAttribute(86, "class", "abk-pkg");
        __b.OpenElement(87, "button");
        __b.AddAttribute(88, "type", "button");
        __b.AddAttribute(89, "class", "abk-pko");
        // "Clear it" picks null: on the start it clears PlaceId and PlaceAddress, so the default
        // shows again. On the finish it removes EndPlaceId.
        __b.AddAttribute(90, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, async () => {await PickAsync(null);}));
        __b.AddContent(91, "\r\n                            ");
        __b.AddMarkupContent(92, "<span class=\"abk-av\" aria-hidden=\"true\"></span>\r\n                            <span class=\"abk-pkt\">\r\n                                <b>Clear it</b> <span class=\"abk-k\">Start from the default again.</span>\r\n                            </span>\r\n                        ");
        __b.CloseElement();
        __b.CloseElement();
        __b.CloseElement();
        __b.CloseElement();
    });
    /// <summary>
    /// The field is taken and nulled before awaiting, so a second call finds nothing to release.
    /// The walker's own dispose runs before the reference is dropped.
    /// </summary>
    private async Task ReleaseWalkAsync()
    {
        var walk = _walk;
        _walk = null;
        if (walk == null)
        {
            return;
        }
        try
        {
            await walk.InvokeVoidAsync("dispose");
            await walk.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// The walker is released before the module it came from.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await ReleaseWalkAsync();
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

    /// <summary>
    /// Starts empty and is reset by Toggle and ToggleEnd. Picker reads its Length for the empty
    /// hint.
    /// </summary>
    private string _query = "";
}
