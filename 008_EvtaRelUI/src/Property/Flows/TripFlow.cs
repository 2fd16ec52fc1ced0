// Pick up and bring back: one card with the same fields, an optional odometer reading, the time and an
// optional note. On a return the car can also be sent for repair.

using EvtaRel.UI.Appointments.Drawer;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;

using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Time;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Property.Flows;

/// <summary>Records the pick-up or the return of a booked car.</summary>
public class TripFlow : PropFlowBase
{
    /// <summary>
    /// Null while the box is empty, and sent as null.
    /// </summary>
    private int? _odometer;
    private string _note = "";
    /// <summary>
    /// Only the return card shows this box. SaveAsync also ANDs it with IsReturn, so a pick-up
    /// never asks for repair.
    /// </summary>
    private bool _repair;
    private DateTime _at;

    /// <summary>
    /// Any mode other than "bringBack" is treated as a pick-up.
    /// </summary>
    private bool IsReturn => Frame.Mode == "bringBack";

    /// <summary>
    /// Looked up again on each access. It is null if no loaded booking has the frame's id.
    /// </summary>
    private PropertyBookingDto? Booking => Ctx.Bookings.FirstOrDefault(b => b.Id == Frame.Booking);

    /// <summary>
    /// Null when the booking is missing. The form still renders, just without the subject header.
    /// </summary>
    private PropertyItemRowDto? Car =>
        Booking is { } b ? Index.Item(b.CarItemId) : null;

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        DateTime now = NzClock.Now;
        // Seconds and fractions are dropped, so 14:37:52 becomes 14:37:00.
        _at = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
    }

    private Task SaveAsync() =>
        RunAsync(() =>
        {
            var request = new BookingTripRequest
            {
                At = _at,
                Odometer = _odometer,
                Note = string.IsNullOrWhiteSpace(_note) ? null : _note.Trim(),
                SendForRepair = IsReturn && _repair,
            };
            // A missing booking id is sent as 0.
            int id = Frame.Booking ?? 0;
            // The same request goes to a different endpoint depending on the mode.
            return IsReturn ? Api.BringBackCarAsync(id, request) : Api.PickUpCarAsync(id, request);
        });

    /// <inheritdoc />
    protected override object Typing() => new { _odometer, _note, _repair, _at };

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pf-body");
        if (Car is { } car)
        {
            __builder.OpenComponent<PropSubject>(2);
            __builder.AddComponentParameter(3, nameof(PropSubject.Item), car);
            __builder.CloseComponent();
        }
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "pf-g2");
        __builder.OpenElement(6, "label");
        __builder.AddAttribute(7, "class", "pf-fld");
        __builder.AddMarkupContent(8, "<span class=\"pf-lbl\">Odometer <i>km, optional</i></span>\r\n            ");
        __builder.OpenElement(9, "input");
        __builder.AddAttribute(10, "class", "pf-inp pf-mono");
        __builder.AddAttribute(11, "type", "number");
        __builder.AddAttribute(12, "min", "0");
        __builder.AddAttribute(13, "inputmode", "numeric");
        __builder.AddAttribute(14, "placeholder", "84562");
        __builder.AddAttribute(15, "value", BindConverter.FormatValue(_odometer, global::System.Globalization.CultureInfo.InvariantCulture));
        // Invariant culture parses the number input's value the same way in every locale.
        __builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, __value => _odometer = __value, _odometer, global::System.Globalization.CultureInfo.InvariantCulture));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(17, "\r\n        ");
        __builder.OpenElement(18, "div");
        __builder.AddAttribute(19, "class", "pf-fld");
        __builder.OpenComponent<TimeField>(20);
        __builder.AddComponentParameter(21, "Label", "Time");
        __builder.AddComponentParameter(22, "StepMinutes", 5);
        __builder.AddComponentParameter(23, "Value", _at);
        __builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<DateTime>(this, __v => _at = __v));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(25, "\r\n    ");
        __builder.OpenElement(26, "label");
        __builder.AddAttribute(27, "class", "pf-fld");
        __builder.AddMarkupContent(28, "<span class=\"pf-lbl\">Anything wrong with it? <i>optional</i></span>\r\n        ");
        __builder.OpenElement(29, "input");
        __builder.AddAttribute(30, "class", "pf-inp");
        __builder.AddAttribute(31, "type", "text");
        __builder.AddAttribute(32, "placeholder", "Low tyre, warning light…");
        __builder.AddAttribute(33, "value", BindConverter.FormatValue(_note));
        __builder.AddAttribute(34, "oninput", EventCallback.Factory.CreateBinder(this, __value => _note = __value, _note));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.CloseElement();
        if (IsReturn)
        {
            __builder.OpenElement(35, "label");
            __builder.AddAttribute(36, "class", "pf-check");
            __builder.OpenElement(37, "input");
            __builder.AddAttribute(38, "type", "checkbox");
            __builder.AddAttribute(39, "checked", _repair);
            // The box's value is not read. Each change flips _repair, and the checked attribute is
            // re-rendered from it.
            __builder.AddAttribute(40, "onchange", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, () => _repair = !_repair));
            __builder.CloseElement();
            __builder.AddMarkupContent(41, "\r\n            ");
            __builder.AddMarkupContent(42, "<span>Something’s wrong. Send it for repair, and it cannot be booked until it is back.</span>");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(43, "\r\n");
        __builder.OpenComponent<PropFlowFoot>(44);
        // On a return the label follows the checkbox, "Returned, send for repair" or "Returned";
        // any other mode gets "Picked up".
        __builder.AddComponentParameter(45, "Label", IsReturn ? _repair ? "Returned, send for repair" : "Returned" : "Picked up");
        __builder.AddComponentParameter(46, "Busy", Busy);
        __builder.AddComponentParameter(47, "Problem", Problem);
        // Unlike StatusFlow, no CanDone is passed, since every field on this card is optional.
        __builder.AddComponentParameter(48, "OnDone", EventCallback.Factory.Create(this, SaveAsync));
        __builder.AddComponentParameter(49, "OnCancel", EventCallback.Factory.Create(this, Ctx.Cancel));
        __builder.CloseComponent();
    }
}
