/*
 * Shows a cancellation screen for one booking: a summary line, an optional choice to include later
 * repeats, and a footer that runs the cancel call. The booking is found by matching the frame's
 * booking id against the context's bookings. The _andLater flag is the shared state: the segment
 * control sets it, and it changes the summary text, the footer label and the flag sent to the API.
 * When the context no longer holds the booking, a generic line is shown and no repeat choice
 * appears.
 */
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Property;

namespace EvtaRel.UI.Property.Flows;

/// <summary>Cancel a booking, with the choice, on a repeat, to cancel every later one too.</summary>
public class CancelBookingFlow : PropFlowBase
{
    /// <summary>
    /// The keys "this" and "later" are what the ValueChanged handler compares against, and only
    /// "later" turns _andLater on.
    /// </summary>
    private static readonly DsSegment.Option[] LaterOptions =
    [
        new("this", "This booking"),
        new("later", "This and every one after it"),
    ];

    /// <summary>
    /// Starts false, so a booking without a repeat, where the choice never renders, is always
    /// cancelled on its own.
    /// </summary>
    private bool _andLater;

    /// <summary>The booking, as the context has it now.</summary>
    private PropertyBookingDto? Booking =>
        Ctx.Bookings.FirstOrDefault(b => b.Id == Frame.Booking);

    private string Line
    {
        get
        {
            var b = Booking;
            // The booking can be gone from the context, for example after the cancel has run, so a
            // fixed sentence replaces the details.
            if (b is null)
                return "This booking is cancelled, and the car is free again for that time.";

            // Falls back to "The car" when the index has no item for the id or the item has no
            // Ident.
            var car = Index.Item(b.CarItemId)?.Ident ?? "The car";
            if (!_andLater)
                return $"{car} on {Raldalio.Client.Property.PropertyBookingRules.When(b)} for {b.BookedBy}. "
                    + "The car is free again for that time.";

            return $"{car} on {Raldalio.Client.Property.PropertyBookingRules.When(b)} for {b.BookedBy}, and every "
                + "later booking in its repeat. The cars are free again for those times.";
        }
    }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "pf-body");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "pf-note");
        __builder.AddContent(4, Line);
        __builder.CloseElement();
        // The pattern binds only a non-null RepeatWords, so the repeat choice appears just for
        // bookings that carry repeat text.
        if (Booking?.RepeatWords is { } repeat)
        {
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "pf-fld");
            __builder.OpenElement(7, "span");
            __builder.AddAttribute(8, "class", "pf-lbl");
            // This id is passed to the segment as LabelledBy, so the span acts as the control's
            // accessible label.
            __builder.AddAttribute(9, "id", "pf-cancel-later");
            __builder.AddContent(10, "Cancel ");
            __builder.OpenElement(11, "i");
            __builder.AddMarkupContent(12, "· ");
            __builder.AddContent(13, repeat);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(14, "\r\n            ");
            __builder.OpenComponent<DsSegment>(15);
            __builder.AddComponentParameter(16, "Options", LaterOptions);
            __builder.AddComponentParameter(17, "Value", _andLater ? "later" : "this");
            __builder.AddComponentParameter(18, "ValueChanged", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, (string v) => _andLater = v == "later"));
            __builder.AddComponentParameter(19, "LabelledBy", "pf-cancel-later");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(20, "\r\n");
        __builder.OpenComponent<PropFlowFoot>(21);
        __builder.AddComponentParameter(22, "Label", _andLater ? "Cancel this and every one after" : "Cancel booking");
        __builder.AddComponentParameter(23, "Danger", true);
        __builder.AddComponentParameter(24, "Busy", Busy);
        __builder.AddComponentParameter(25, "Problem", Problem);
        // GetValueOrDefault sends the type's default when the frame holds no booking id, and
        // _andLater is read when the click fires, not when the tree is built.
        __builder.AddComponentParameter(26, "OnDone", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => RunAsync(() => Api.CancelCarBookingAsync(Frame.Booking.GetValueOrDefault(), _andLater))));
        __builder.AddComponentParameter(27, "OnCancel", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, this.Ctx.Cancel));
        __builder.CloseComponent();
    }
}
