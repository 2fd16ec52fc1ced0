/*
 * Shows the pool car booked for a visit's shift, or a picker for assigning one, and sends assign
 * and remove requests through the API client. The parameters decide the mode: the picker appears
 * when the viewer may assign and either the parent holds Open true or no car is booked; otherwise
 * the booked car and its Change and Remove buttons are drawn. While picking, OnParametersSetAsync
 * and the span and extra controls call ReadAsync, whose sequence counter lets only the latest
 * free-car answer land. Writes go through WriteAsync, which reports results to the parent through
 * OnChanged or OnStale. Each action records a Land target that OnAfterRenderAsync uses after the
 * next render to move focus through a JS module.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// A pool-car visit's car, and the floating picker that puts one. The span and the extra
/// time read the free cars again.
/// </summary>
public class VisitPoolCar : ComponentBase, IDisposable
{
    /// <summary>
    /// Where focus should go after the next render; None means no move is pending. LandOn sets it
    /// and OnAfterRenderAsync consumes it, mapping each value to an element reference or falling
    /// back to the heading.
    /// </summary>
    private enum Land { None, Picker, Change, Head, Assign, Remove }

    /////<summary>The visit being looked at.</summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;

    /////<summary>The open centre.</summary>
    [Parameter] public ApptCentreDto? Centre { get; set; }

    /////<summary>Whether the floating picker is up over the detail.</summary>
    [Parameter] public bool Open { get; set; }

    /// <summary>
    /// Raised with true to open the picker over a booked car (StartChangeAsync) and with false to
    /// close it (KeepAsync); Open itself is only read here, never written.
    /// </summary>
    [Parameter] public EventCallback<bool> OpenChanged { get; set; }

    /////<summary>The detail again, after the booking moved.</summary>
    [Parameter] public EventCallback<ApptShiftDetailDto?> OnChanged { get; set; }

    /////<summary>Somebody else changed the booking first.</summary>
    [Parameter] public EventCallback OnStale { get; set; }

    /////<summary>There is no pool car and no picker anymore.</summary>
    [Parameter] public EventCallback OnLost { get; set; }

    /// <summary>
    /// When cascaded, the picker registers with it so that a refresh rereads the free cars; without
    /// it, reads happen only on parameter changes and on span or extra changes.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Registration with Freshness, held only while picking; it is disposed and cleared when the
    /// picker goes away, and ??= creates it at most once per picking stretch.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Used only in the repeat explanation text; no request sends it.
    /// </summary>
    private const int CarRepeatAhead = 28;

    /// <summary>
    /// Created in OnInitialized and asked in OnAfterRenderAsync whether focus may be moved, given
    /// the element that was pressed.
    /// </summary>
    private DetailKeyboard? _keyboard;
    /// <summary>
    /// Section and heading references are passed to the JS reveal call; the heading is the fallback
    /// focus target.
    /// </summary>
    private ElementReference _section;
    private ElementReference _head;
    /// <summary>
    /// Button references captured at render time, used as focus targets and as the pressed element
    /// handed to LandOn.
    /// </summary>
    private ElementReference _change, _assign, _remove, _removeAfter, _keepCar;
    /// <summary>
    /// One slot per free car, reallocated in ReadAsync together with _free so the capture for index
    /// at always has a slot.
    /// </summary>
    private ElementReference[] _cars = [];
    /// <summary>
    /// The element the user pressed when the pending landing was requested, or null.
    /// </summary>
    private ElementReference? _pressed;

    [Inject] private IJSRuntime Js { get; set; } = null!;
    /// <summary>
    /// Refocus helper: LandOn calls Want, each render calls Drawn, OnAfterRenderAsync checks Ready
    /// and calls Take once it goes ahead, and a switch to another visit calls Drop.
    /// </summary>
    private readonly DetailRefocus _keys = new();
    /// <summary>
    /// The JS module, imported on the first focus move and released in Dispose.
    /// </summary>
    private IJSObjectReference? _js;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Minutes of extra time each side offered by the select; the default _extra of 15 is one of
    /// them, and 0 is labelled None.
    /// </summary>
    private static readonly int[] Extras = [0, 15, 30, 45, 60];
    /// <summary>
    /// Choices for the How long radios: false books the shift only, true the whole day.
    /// </summary>
    private static readonly IReadOnlyList<(bool Value, string Label)> Spans =
    [(false, "This shift"), (true, "All day")];
    /// <summary>
    /// Choices shown only for a series card; true asks for every shift in the repeat.
    /// </summary>
    private static readonly IReadOnlyList<(bool Value, string Label)> Which =
    [(false, "This one"), (true, "Every shift in this repeat")];

    /// <summary>
    /// The last free-car answer for the current span and extra; null while a reread is pending
    /// after a change, or after a failed read.
    /// </summary>
    private ApptFreeCarsDto? _free;
    /// <summary>
    /// Set at the start of each render to the _free then drawn, so OnAfterRenderAsync can tell
    /// whether the car buttons it would focus exist yet.
    /// </summary>
    private ApptFreeCarsDto? _drawnFree;
    /// <summary>
    /// The card from the previous parameter set, compared with the new one to detect a switch to a
    /// different visit.
    /// </summary>
    private ApptShiftCardDto? _card;
    /// <summary>
    /// PropertyItemId of the chosen free car, or null; ReadAsync clears it when the car is no
    /// longer in the list.
    /// </summary>
    private int? _pick;
    private bool _allDay;
    /// <summary>
    /// Minutes each side; the request ignores it when _allDay is set.
    /// </summary>
    private int _extra = 15;
    /// <summary>
    /// True while a write is awaited; buttons then carry aria-disabled and the handlers return
    /// early.
    /// </summary>
    private bool _busy;
    private bool _every;
    /// <summary>
    /// Incremented on every read and whenever picking stops, so a read that finishes late sees a
    /// different value and discards its result.
    /// </summary>
    private int _readSeq;
    private string? _problem;
    /// <summary>
    /// _readProblem is the message from a failed read; _readFor is the Key|Version the current read
    /// was started for, or null when not picking.
    /// </summary>
    private string? _readProblem, _readFor;
    /// <summary>
    /// Message from a successful write, shown under the booked car.
    /// </summary>
    private string? _note;
    private Land _land;

    /// <summary>
    /// Draws nothing when there is neither a picker nor a booked car. In picker mode a is the car
    /// being replaced, or null for a first assignment.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The refocus helper is told of each render, with the busy flag, before anything is drawn.
        _keys.Drawn(_busy);
        // Captured here rather than in ReadAsync, because only a list that has been rendered has
        // its button references filled in.
        _drawnFree = _free;
        if (Picking || Detail.Car is not null)
        {
            var a = Detail.Car;
            {
                __builder.OpenElement(0, "section");
                __builder.AddAttribute(1, "class", "avd-sec");
                __builder.AddElementReferenceCapture(2, __value => _section = __value);
                {
                    __builder.OpenElement(3, "h3");
                    __builder.AddAttribute(4, "class", "avd-sh");
                    __builder.AddAttribute(5, "tabindex", "-1");
                    __builder.AddElementReferenceCapture(6, __value => _head = __value);
                    __builder.AddContent(7, "Pool car");
                    __builder.OpenElement(8, "span");
                    __builder.AddAttribute(9, "class", "avd-shr");
                    // Office comes from the booked car when there is one, else from the free-car
                    // answer, so in a first assignment the header fills in once the read returns.
                    __builder.AddContent(10, a?.Office ?? _free?.Office);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    // The booked-car view appears only when not picking; with Open true the picker
                    // replaces it even though a car exists.
                    if (a is not null && !Picking)
                    {
                        __builder.OpenElement(11, "div");
                        __builder.AddAttribute(12, "class", "avd-car");
                        {
                            __builder.OpenElement(13, "span");
                            __builder.AddAttribute(14, "class", "avd-csw");
                            __builder.AddAttribute(15, "data-car", a.Colour);
                            __builder.AddAttribute(16, "aria-hidden", "true");
                            __builder.CloseElement();
                        }

                        __builder.AddMarkupContent(17, "\r\n                ");
                        __builder.OpenElement(18, "b");
                        __builder.AddContent(19, a.Rego);
                        __builder.CloseElement();
                        // Model is shown only when it has at least one character; null or empty
                        // skips the span.
                        if (a.Model is { Length: > 0 } model)
                        {
                            __builder.OpenElement(20, "span");
                            __builder.AddAttribute(21, "class", "avd-k");
                            __builder.AddContent(22, model);
                            __builder.CloseElement();
                        }

                        __builder.CloseElement();
                        __builder.AddMarkupContent(23, "\r\n            ");
                        __builder.OpenElement(24, "div");
                        __builder.AddAttribute(25, "class", "avd-rows");
                        foreach (DetailRow row in DetailRows.Car(a))
                        {
                            __builder.OpenElement(26, "span");
                            __builder.AddContent(27, row.Label);
                            __builder.OpenElement(28, "b");
                            __builder.AddContent(29, row.Value);
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }

                        __builder.CloseElement();
                        // The note from the last successful write, kept until the next write, a
                        // Change start, or a switch to another visit.
                        if (_note is { } note)
                        {
                            __builder.OpenElement(30, "span");
                            __builder.AddAttribute(31, "class", "avd-k");
                            __builder.AddAttribute(32, "role", "status");
                            __builder.AddContent(33, note);
                            __builder.CloseElement();
                        }

                        // The action row is drawn only when it would hold at least one button.
                        if (CanChange || Detail.Actions?.RemoveCar is not null)
                        {
                            __builder.OpenElement(34, "div");
                            __builder.AddAttribute(35, "class", "avd-acts");
                            if (CanChange)
                            {
                                __builder.OpenElement(36, "button");
                                __builder.AddAttribute(37, "type", "button");
                                __builder.AddAttribute(38, "class", "dcancel");
                                __builder.AddAttribute(39, "onclick",
                                    EventCallback.Factory.Create<MouseEventArgs>(this, StartChangeAsync));
                                __builder.AddElementReferenceCapture(40, __value => _change = __value);
                                __builder.AddContent(41, "Change car");
                                __builder.CloseElement();
                            }

                            if (Detail.Actions?.RemoveCar is { } remove)
                            {
                                __builder.OpenElement(42, "button");
                                __builder.AddAttribute(43, "type", "button");
                                __builder.AddAttribute(44, "class", "dcancel");
                                // With a Why reason or during a write the button is marked
                                // aria-disabled but stays clickable, so RemoveAsync repeats the
                                // same checks; null leaves the attribute out.
                                __builder.AddAttribute(45, "aria-disabled",
                                    remove.Why is null && _busy != true
                                        ? null
                                        : "true");
                                __builder.AddAttribute(46, "title", remove.Why);
                                __builder.AddAttribute(47, "onclick",
                                    EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(remove, false)));
                                __builder.AddElementReferenceCapture(48, __value => _remove = __value);
                                // Wording depends on whether the car booking repeats; a repeating
                                // one also gets a second button for this shift and every later
                                // one.
                                __builder.AddContent(49, a.Repeats ? "Remove from this one" : "Remove");
                                __builder.CloseElement();
                                if (a.Repeats)
                                {
                                    __builder.OpenElement(50, "button");
                                    __builder.AddAttribute(51, "type", "button");
                                    __builder.AddAttribute(52, "class", "dcancel");
                                    __builder.AddAttribute(53, "aria-disabled",
                                        remove.Why is null && _busy != true
                                            ? null
                                            : "true");
                                    __builder.AddAttribute(54, "title", remove.Why);
                                    __builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                                        () => RemoveAsync(remove, true)));
                                    __builder.AddElementReferenceCapture(56, __value => _removeAfter = __value);
                                    __builder.AddContent(57, "Remove this and every one after");
                                    __builder.CloseElement();
                                }

                                // The reason is written out as text as well as being set as the
                                // title.
                                if (remove.Why is { } why)
                                {
                                    __builder.OpenElement(58, "span");
                                    __builder.AddAttribute(59, "class", "avd-k");
                                    __builder.AddContent(60, "Remove: ");
                                    __builder.AddContent(61, why);
                                    __builder.CloseElement();
                                }
                            }

                            __builder.CloseElement();
                        }
                    }
                    else
                    {
                        __builder.OpenElement(62, "div");
                        __builder.AddAttribute(63, "class", "avd-picker");
                        // The Which shifts choice appears only for a series card; for a single
                        // shift _every has no effect, because AssignAsync also requires IsSeries.
                        if (Detail.Card.IsSeries)
                        {
                            __builder.OpenComponent<VisitRadios<bool>>(64);
                            __builder.AddComponentParameter(65, "Label", "Which shifts");
                            __builder.AddComponentParameter(66, "Choices", Which);
                            __builder.AddComponentParameter(67, "Value", _every);
                            __builder.AddComponentParameter(68, "OnPick",
                                EventCallback.Factory.Create<bool>(this, SetEvery));
                            __builder.CloseComponent();
                        }

                        __builder.OpenElement(69, "div");
                        __builder.AddAttribute(70, "class", "avd-inl");
                        __builder.OpenComponent<VisitRadios<bool>>(71);
                        __builder.AddComponentParameter(72, "Label", "How long");
                        __builder.AddComponentParameter(73, "Choices", Spans);
                        __builder.AddComponentParameter(74, "Value", _allDay);
                        __builder.AddComponentParameter(75, "OnPick",
                            EventCallback.Factory.Create<bool>(this, SetSpanAsync));
                        __builder.CloseComponent();
                        // The extra-time select is hidden for all-day bookings, whose request
                        // sends 15 minutes whatever was chosen.
                        if (!_allDay)
                        {
                            __builder.OpenElement(76, "label");
                            __builder.AddAttribute(77, "class", "avd-inl");
                            __builder.AddMarkupContent(78,
                                "<span class=\"avd-k\">Extra each side</span>\r\n                            ");
                            __builder.OpenElement(79, "select");
                            __builder.AddAttribute(80, "class", "avd-fin");
                            // Value and options use the invariant culture, the same culture
                            // SetExtraAsync parses the selected value with.
                            __builder.AddAttribute(81, "value",
                                _extra.ToString(CultureInfo.InvariantCulture));
                            __builder.AddAttribute(82, "onchange",
                                EventCallback.Factory.Create<ChangeEventArgs>(this, SetExtraAsync));
                            foreach (var m in Extras)
                            {
                                __builder.OpenElement(83, "option");
                                __builder.AddAttribute(84, "value", m.ToString(CultureInfo.InvariantCulture));
                                __builder.AddContent(85, m == 0 ? "None" : m + " min");
                                __builder.CloseElement();
                            }

                            __builder.CloseElement();
                            __builder.CloseElement();
                        }

                        __builder.CloseElement();
                        if (_free is { } free)
                        {
                            __builder.OpenElement(86, "span");
                            __builder.AddAttribute(87, "class", "avd-k");
                            __builder.AddContent(88, free.Window);
                            __builder.CloseElement();
                            // Same condition as the EveryShift flag AssignAsync sends, so the note
                            // shows exactly when a repeat booking will be requested.
                            if (_every && Detail.Card.IsSeries)
                            {
                                __builder.OpenElement(89, "span");
                                __builder.AddAttribute(90, "class", "avd-k");
                                __builder.AddContent(91, "Each later shift in the repeat is booked the same way, ");
                                __builder.AddContent(92, CarRepeatAhead);
                                __builder.AddContent(93,
                                    " days ahead, until the repeat ends. A date this car is not free takes another free car from the office.");
                                __builder.CloseElement();
                            }

                            if (free.Cars.Count > 0)
                            {
                                // Index of the picked car, or 0 when none is picked; only that
                                // button gets tabindex 0, making a roving tabindex over the radio
                                // group.
                                var current = Current(free);
                                __builder.OpenElement(94, "div");
                                __builder.AddAttribute(95, "class", "avd-ol");
                                __builder.AddAttribute(96, "role", "radiogroup");
                                __builder.AddAttribute(97, "aria-label", "Free cars");
                                __builder.AddAttribute(98, "data-arrows", true);
                                for (var i = 0; i < free.Cars.Count; i++)
                                {
                                    var c = free.Cars[i];
                                    // Copied into a local so each button's handlers and reference
                                    // capture keep their own index rather than the loop variable's
                                    // final value.
                                    var at = i;
                                    // Buttons whose id equals _pick are on; with _pick null, none
                                    // is.
                                    var on = c.PropertyItemId == _pick;
                                    __builder.OpenElement(99, "button");
                                    __builder.AddAttribute(100, "type", "button");
                                    __builder.AddAttribute(101, "class", "avd-op");
                                    __builder.AddAttribute(102, "role", "radio");
                                    __builder.AddAttribute(103, "aria-checked", on ? "true" : "false");
                                    // null drops the data-on attribute for cars that are not
                                    // picked.
                                    __builder.AddAttribute(104, "data-on", on ? "1" : null);
                                    __builder.AddAttribute(105, "tabindex", at == current ? 0 : -1);
                                    __builder.AddAttribute(106, "onclick",
                                        EventCallback.Factory.Create<MouseEventArgs>(this,
                                            () => PickCar(c.PropertyItemId)));
                                    // Stepping keys move both the pick and the focus, handled in
                                    // KeyAsync with this button's index.
                                    __builder.AddAttribute(107, "onkeydown",
                                        EventCallback.Factory.Create<KeyboardEventArgs>(this,
                                            e => KeyAsync(e, free, at)));
                                    // Fills the slot for this index; _cars was sized to
                                    // free.Cars.Count when this list was stored.
                                    __builder.AddElementReferenceCapture(108,
                                        __value => _cars[at] = __value);
                                    {
                                        __builder.OpenElement(109, "span");
                                        __builder.AddAttribute(110, "class", "avd-oi");
                                        {
                                            __builder.OpenElement(111, "span");
                                            __builder.AddAttribute(112, "class", "avd-csw");
                                            __builder.AddAttribute(113, "data-car", c.Colour);
                                            __builder.AddAttribute(114, "aria-hidden", "true");
                                            __builder.CloseElement();
                                        }

                                        __builder.CloseElement();
                                    }

                                    __builder.AddMarkupContent(115, "\r\n                                    ");
                                    __builder.OpenElement(116, "span");
                                    __builder.AddAttribute(117, "class", "avd-on");
                                    __builder.AddContent(118, c.Rego);
                                    __builder.CloseElement();
                                    __builder.AddMarkupContent(119, "\r\n                                    ");
                                    __builder.AddMarkupContent(120,
                                        "<span class=\"avd-ov avd-free\">Free</span>\r\n                                    ");
                                    __builder.OpenElement(121, "span");
                                    __builder.AddAttribute(122, "class", "avd-od");
                                    __builder.AddContent(123, c.Model);
                                    __builder.CloseElement();
                                    __builder.CloseElement();
                                }

                                __builder.CloseElement();
                            }
                            else if (free.NoneFree is { Length: > 0 } why)
                            {
                                __builder.OpenElement(124, "span");
                                __builder.AddAttribute(125, "class", "avd-k");
                                __builder.AddAttribute(126, "data-w", "1");
                                __builder.AddContent(127, why);
                                __builder.CloseElement();
                            }
                        }
                        else if (_readProblem is null)
                        {
                            // Shown while a read is pending and no read error is waiting; after a
                            // failure the alert below takes its place.
                            __builder.AddMarkupContent(128,
                                "<span class=\"avd-k\">Looking for free cars…</span>");
                        }

                        // A read error and a write error can both show, one under the other.
                        if (_readProblem is { } readProblem)
                        {
                            __builder.OpenElement(129, "div");
                            __builder.AddAttribute(130, "class", "avd-problem");
                            __builder.AddAttribute(131, "role", "alert");
                            __builder.AddContent(132, readProblem);
                            __builder.CloseElement();
                        }

                        if (_problem is { } problem)
                        {
                            __builder.OpenElement(133, "div");
                            __builder.AddAttribute(134, "class", "avd-problem");
                            __builder.AddAttribute(135, "role", "alert");
                            __builder.AddContent(136, problem);
                            __builder.CloseElement();
                        }

                        __builder.OpenElement(137, "div");
                        __builder.AddAttribute(138, "class", "avd-acts");
                        __builder.OpenElement(139, "button");
                        __builder.AddAttribute(140, "type", "button");
                        __builder.AddAttribute(141, "class", "dsave");
                        // Disabled until a picked car is in the current free list; while busy it
                        // only carries aria-disabled, and AssignAsync returns early.
                        __builder.AddAttribute(142, "disabled", Picked is null);
                        __builder.AddAttribute(143, "aria-disabled", _busy == true ? "true" : null);
                        __builder.AddAttribute(144, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, AssignAsync));
                        __builder.AddElementReferenceCapture(145, __value => _assign = __value);
                        // The label names the picked car's registration once there is one.
                        __builder.AddContent(146,
                            Picked is { } f ? "Assign " + f.Rego : "Pick a car");
                        __builder.CloseElement();
                        // Keep appears only when replacing a booked car; a first assignment has
                        // nothing to keep.
                        if (a is not null)
                        {
                            __builder.OpenElement(147, "button");
                            __builder.AddAttribute(148, "type", "button");
                            __builder.AddAttribute(149, "class", "dcancel");
                            __builder.AddAttribute(150, "aria-disabled", _busy == true ? "true" : null);
                            __builder.AddAttribute(151, "onclick",
                                EventCallback.Factory.Create<MouseEventArgs>(this, KeepAsync));
                            __builder.AddElementReferenceCapture(152, __value => _keepCar = __value);
                            __builder.AddContent(153, "Keep ");
                            __builder.AddContent(154, a.Rego);
                            __builder.CloseElement();
                        }

                        __builder.CloseElement();
                        __builder.CloseElement();
                    }

                    // Outside the picker a write error, such as a refused Remove, shows below the
                    // booked car; inside, the picker draws it itself.
                    if (a is not null && !Picking && _problem is { } carProblem)
                    {
                        __builder.OpenElement(155, "div");
                        __builder.AddAttribute(156, "class", "avd-problem");
                        __builder.AddAttribute(157, "role", "alert");
                        __builder.AddContent(158, carProblem);
                        __builder.CloseElement();
                    }

                    __builder.CloseElement();
                }
            }
        }
    }

    /// <summary>
    /// Assigning needs both the viewer's permission on the centre and an AssignCar action with no
    /// blocking Why; a missing Centre or action counts as no.
    /// </summary>
    private bool MayAssign => Centre?.Viewer.CanAssignCars == true && Detail.Actions?.AssignCar is { Why: null };
    private bool CanChange => Detail.Car is not null && MayAssign;
    /// <summary>
    /// True with no booked car whenever assigning is allowed, and with a booked car only while Open
    /// is true. Example: permission granted, car booked, Open false gives the booked-car view.
    /// </summary>
    private bool Picking => MayAssign && (Open || Detail.Car is null);

    /// <summary>
    /// The picked car only while it is in the current list; null when _free is null, for example
    /// during a reread.
    /// </summary>
    private ApptFreeCarDto? Picked => _free?.Cars.FirstOrDefault(c => c.PropertyItemId == _pick);

    /// <summary>
    /// FindIndex gives -1 when nothing matches, which is clamped to 0. Example: ids 7, 9, 12 and
    /// _pick 9 give 1; _pick null gives 0.
    /// </summary>
    private int Current(ApptFreeCarsDto free) => Math.Max(0, free.Cars.FindIndex(c => c.PropertyItemId == _pick));

    public void Dispose()
    {
        _freshnessSource?.Dispose();
        // The release tasks are started and not awaited; ReleaseAsync catches the JS errors of a
        // closed connection itself.
        _ = ReleaseAsync();
        _ = _keyboard?.DisposeAsync();
    }

    /// <summary>
    /// Disposes the imported module if one was loaded; JS errors and a disconnected circuit are
    /// ignored.
    /// </summary>
    private async Task ReleaseAsync()
    {
        try
        {
            if (_js is not null)
            {
                await _js.DisposeAsync();
            }
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }
    }

    protected override void OnInitialized()
    {
        // The keyboard helper needs IJSRuntime, which is injected before OnInitialized runs.
        _keyboard = new DetailKeyboard(Js);
        // Starting with the picker open asks for focus to land in it after the first render.
        if (Open)
        {
            LandOn(Land.Picker);
        }
    }

    /// <summary>
    /// Records the focus target and pressed element, replacing any earlier request, and tells the
    /// refocus helper a move is wanted.
    /// </summary>
    private void LandOn(Land where, ElementReference? pressed = null)
    {
        _land = where;
        _pressed = pressed;
        _keys.Want();
    }

    protected override async Task OnParametersSetAsync()
    {
        // On a switch to another visit every pick and choice returns to its default and any
        // pending focus move is dropped, so nothing carries across visits. The first call has no
        // _card and keeps the defaults.
        if (_card is not null && !DetailWords.SameVisit(_card, Detail.Card))
        {
            _land = Land.None;
            _keys.Drop();
            _problem = null;
            _pick = null;
            _allDay = false;
            _extra = 15;
            _every = false;
            _note = null;
        }

        _card = Detail.Card;
        // Leaving picker mode drops the freshness registration, the free list and any read error;
        // bumping _readSeq makes a read still in flight discard its answer.
        if (!Picking)
        {
            _freshnessSource?.Dispose();
            _freshnessSource = null;
            _readFor = null;
            _free = null;
            _readProblem = null;
            _readSeq++;
            return;
        }

        // The read is tied to the card's key and version. Example: key abc at version 4 gives
        // abc|4; another parameter set with the same pair reads nothing, while a version bump
        // rereads.
        var key = Detail.Card.Key + "|" + Detail.Card.Version;
        if (key == _readFor)
        {
            return;
        }

        _readFor = key;
        // The callback goes through InvokeAsync so the reread and render run on the component's
        // dispatcher; StateHasChanged is needed because nothing else renders for a refresh.
        _freshnessSource ??= Freshness?.Register(() => InvokeAsync(async () =>
        {
            await ReadAsync();
            StateHasChanged();
        }));
        // Blazor renders again once this task completes, drawing the answer or the read error.
        await ReadAsync();
    }

    /// <summary>
    /// Moves focus once a landing is pending and the refocus helper allows it, consuming the
    /// request so the move happens once.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_land is Land.None || !_keys.Ready(_busy))
        {
            return;
        }

        ////The free cars were asked for before they were drawn, so this waits until they are.
        if (_land == Land.Picker && Picking && _readProblem == null &&
            (_free == null || !ReferenceEquals(_drawnFree, _free)))
        {
            return;
        }

        // From here the request is consumed: clearing _land and _pressed before any await keeps a
        // later render from handling it again.
        _keys.Take(_busy);
        var land = _land;
        var pressed = _pressed;
        _land = Land.None;
        _pressed = null;
        // The keyboard helper may refuse, given the pressed element; the request is dropped
        // anyway.
        if (_keyboard is null || !await _keyboard.LandableAsync(pressed))
        {
            return;
        }

        // With no picker and no car the section is no longer drawn, so the parent is told instead
        // of focus moving.
        if (!Picking && Detail.Car is null)
        {
            await OnLost.InvokeAsync();
            return;
        }

        // Each target is used only when its element is drawn in the current mode; otherwise focus
        // falls back to the heading. Example: after a refused Assign whose pick has left the list,
        // Picked is null and the heading gets focus.
        var target = land switch
        {
            Land.Picker when Picking && _free is { } free && free.Cars is { Count: > 0 } &&
                             ReferenceEquals(free, _drawnFree) => _cars[Current(free)],
            Land.Change when CanChange && !Picking => _change,
            Land.Assign when Picking && Picked is not null => _assign,
            Land.Remove when !Picking && Detail.Actions?.RemoveCar is not null => _remove,
            _ => _head
        };
        try
        {
            // The module is imported on first use and kept in _js for later moves.
            _js ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-detail.js");
            // The catches cover a failing script, a closed connection and a call made while JS
            // interop is unavailable, leaving focus where it was.
            await _js.InvokeVoidAsync("reveal", _section, target);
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

    private async Task ReadAsync()
    {
        // Each read takes a new sequence number; the checks after the await drop this answer if a
        // later read, or leaving picker mode, bumped the counter meanwhile.
        var seq = ++_readSeq;
        try
        {
            // Key, span and extra come from the current state; the card version is not sent with
            // the read.
            var free = await Api.GetFreePoolCarsAsync(Detail.Card.Key, _allDay, _extra);
            if (seq != _readSeq)
            {
                return;
            }

            _free = free;
            // The reference array is reallocated together with _free so the next render's captures
            // match the list.
            _cars = new ElementReference[free.Cars.Count];
            // A pick that is still free is kept. Otherwise a single free car is chosen
            // automatically, and a longer or empty list leaves nothing picked. Example: pick 3 and
            // answer [7] give 7; answer [7, 9] gives null.
            if (free.Cars.All(c => c.PropertyItemId != _pick))
            {
                _pick = free.Cars.Count == 1 ? free.Cars[0].PropertyItemId : null;
            }

            _readProblem = null;
            // Tells the freshness registration that this read finished.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            if (seq != _readSeq)
            {
                return;
            }

            // On failure the list is cleared so no old cars can be picked, and the message
            // replaces the Looking text.
            _free = null;
            _readProblem = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Ignores a re-pick of the current span; otherwise clears the old list and error so the picker
    /// shows Looking until the reread returns.
    /// </summary>
    private async Task SetSpanAsync(bool allDay)
    {
        if (allDay == _allDay)
        {
            return;
        }

        _allDay = allDay;
        _problem = null;
        _free = null;
        await ReadAsync();
    }

    private async Task SetExtraAsync(ChangeEventArgs e)
    {
        // An unparseable or unchanged value does nothing. Example: choosing 30 while _extra is 15
        // stores 30 and rereads; choosing 15 again returns at once.
        if (!int.TryParse(e.Value?.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var extra) ||
            extra == _extra)
        {
            return;
        }

        _extra = extra;
        _problem = null;
        _free = null;
        await ReadAsync();
    }

    /// <summary>
    /// Changes only the choice; no reread follows, since the free-car request does not include it.
    /// </summary>
    private void SetEvery(bool every)
    {
        _every = every;
        _problem = null;
    }

    /// <summary>
    /// Only records the pick; the Assign button's label and disabled state follow from Picked on
    /// the next render.
    /// </summary>
    private void PickCar(int id)
    {
        _pick = id;
        _problem = null;
    }

    /// <summary>
    /// free and at are the list and index of the button that had the key; a key that
    /// DetailKeys.Step does not map returns without change.
    /// </summary>
    private async Task KeyAsync(KeyboardEventArgs e, ApptFreeCarsDto free, int at)
    {
        if (DetailKeys.Step(e.Key, free.Cars.Count, at) is not { } next)
        {
            return;
        }

        // Selects the car at the new index and focuses its button so the roving tabindex and the
        // focus agree; a focus failure is ignored.
        PickCar(free.Cars[next].PropertyItemId);
        try
        {
            await _cars[next].FocusAsync();
        }
        catch
        {
        }
    }

    /// <summary>
    /// Opens the picker over the booked car: the Which shifts choice starts on every shift when the
    /// car booking repeats, and focus is asked to land in the picker once it appears.
    /// </summary>
    private Task StartChangeAsync()
    {
        _problem = null;
        _note = null;
        _every = Detail.Car?.Repeats == true;
        LandOn(Land.Picker, _change);
        return OpenChanged.InvokeAsync(true);
    }

    /// <summary>
    /// Closes the picker without writing and asks focus to land on the Change car button.
    /// </summary>
    private Task KeepAsync()
    {
        if (_busy)
        {
            return Task.CompletedTask;
        }

        _problem = null;
        LandOn(Land.Change, _keepCar);
        return OpenChanged.InvokeAsync(false);
    }

    private async Task AssignAsync()
    {
        // Needs a picked car still in the list and no write in flight.
        if (Picked is not { } car || _busy)
        {
            return;
        }

        // ExtraMinutes is 15 for an all-day booking whatever the select showed; EveryShift needs
        // both the choice and a series card. Success lands on Change car, refusal back on Assign.
        await WriteAsync(() => Api.AssignPoolCarAsync(new ApptCarAssignRequest
        {
            Key = Detail.Card.Key,
            Version = Detail.Card.Version,
            PropertyItemId = car.PropertyItemId,
            BookingId = car.BookingId,
            AllDay = _allDay,
            ExtraMinutes = _allDay ? 15 : _extra,
            EveryShift = _every && Detail.Card.IsSeries
        }), Land.Change, Land.Assign, _assign);
    }

    private Task RemoveAsync(ApptActDto remove, bool everyAfter)
    {
        // Repeats the checks behind aria-disabled. everyAfter chooses between this shift and this
        // one plus later ones; success lands on the heading, refusal on the button that was
        // pressed.
        if (remove.Why is not null || _busy)
        {
            return Task.CompletedTask;
        }

        return WriteAsync(() => Api.RemovePoolCarAsync(new ApptCarRemoveRequest
        {
            Key = Detail.Card.Key,
            Version = Detail.Card.Version,
            EveryAfter = everyAfter
        }), Land.Head, Land.Remove, everyAfter ? _removeAfter : _remove);
    }

    /// <summary>
    /// Runs one write and routes its result. landed is the focus target when the write succeeded
    /// and returned a shift, refused otherwise; pressed is passed to LandOn each time.
    /// </summary>
    private async Task WriteAsync(Func<Task<ApptWriteResultDto>> write, Land landed, Land refused,
        ElementReference pressed)
    {
        // Busy is set before the await so a second click returns early; note and problem are
        // cleared so only this write's outcome shows.
        _busy = true;
        _problem = null;
        _note = null;
        ApptWriteResultDto? result = null;
        try
        {
            result = await write();
            // A Problem in the result is shown like an exception message; the note is kept only on
            // success.
            _problem = result.Problem;
            if (result.Problem is null)
            {
                _note = result.Note;
            }
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }

        // A success without a returned Shift still lands on the refused target. Example: Problem
        // null and Shift null give refused.
        var then = result is { Problem: null, Shift: not null } ? landed : refused;

        _busy = false;
        // Focus request made before the parent callbacks run.
        LandOn(then, pressed);
        try
        {
            if (result?.Problem is { } problem)
            {
                // A stale problem also tells the parent; the message stays shown here.
                if (DetailWrites.IsStale(problem))
                {
                    await OnStale.InvokeAsync();
                }
            }
            else if (result?.Shift is { } detail)
            {
                // The new detail goes to the parent, which may pass it back as Detail.
                await OnChanged.InvokeAsync(detail);
            }
        }
        catch (Exception ex)
        {
            // An exception from a parent callback is shown as a problem here.
            _problem = ex.ToUserMessage();
        }


        // Asked again after the callbacks, since a parameter update they cause can clear _land in
        // OnParametersSetAsync when the card counts as another visit.
        LandOn(then, pressed);
    }
}
