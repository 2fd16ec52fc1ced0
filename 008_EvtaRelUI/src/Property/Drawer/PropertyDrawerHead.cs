using Raldalio.Client.Property;

namespace EvtaRel.UI.Property.Drawer;

/// <summary>
/// What the drawer shows as its head (the eyebrow, title, sub and tag) for the
/// frame on top, derived from the frame so the head and the body can't drift apart.
/// </summary>
public static class PropertyDrawerHead
{
    /// <param name="Eyebrow">The small caps line over the title, in full words.</param>
    /// <param name="TagTone">Lets a head line read as a problem without the markup. Null
    /// when the line is plain.</param>
    /// <param name="Mono">The title is a label's ident, in the mono face that types it.</param>
    public sealed record Head(string Eyebrow, string Title, string? Sub, string? Tag, string? TagTone, bool Mono);

    /// <summary>
    /// Fallback for a frame that has resolved nothing.
    /// </summary>
    public static readonly Head Empty = new("Property", "Property", null, null, null, false);

    /// <summary>
    /// Builds the head from the top frame, the index and the loaded bookings. A frame naming a
    /// booking that isn't in the list falls back to the plain booking head.
    /// </summary>
    public static Head For(PropFrame frame, PropertyIndex index, IReadOnlyList<Raldalio.Application.DTOs.Property.PropertyBookingDto> bookings)
    {
        // Resolved once and shared by both branches. An id the index no longer knows gives null,
        // the same as a frame with no item.
        var item = frame.Item is { } i ? index.Item(i) : null;

        // Flow frames take their words from the mode's fixed title, not from the store, so a sheet
        // keeps its head while its item is still being made.
        if (frame.IsFlow)
        {
            // The tuple is ordered title first, eyebrow second, which is the reverse of the Head
            // record's order.
            var (title, eyebrow) = frame.FlowTitle;
            // Modes that take no sub are listed before the fallback, so an item on the frame
            // doesn't add a kind-and-ident line under them.
            string? sub = frame.Mode switch
            {
                "returnAll" => index.PersonName(frame.Holder),
                "issue" when frame.Holder is { } h && item is null => "To " + index.PersonName(h),
                "addItem" or "book" or "editKind" => null,
                "bringBack" or "pickup" or "cancelBooking" => null,
                _ => item is null ? null : $"{index.KindName(item)} {item.Ident}",
            };
            // A flow head never carries a tag and never uses the mono face.
            return new Head(eyebrow, title, sub, null, null, false);
        }

        // Order matters here. The first "booking" arm has to come before the bare one, and the
        // null-item guard has to come before the last arm, which dereferences item.
        return frame.Mode switch
        {
            "holder" when index.Person(frame.Holder) is var person =>
                new Head(
                    "Property held by",
                    person?.Name ?? "Someone",
                    string.Join(" · ", new[] { person?.Position, person?.OfficeId is { } office ? index.OfficeName(office) : "No office recorded" }.Where(s => !string.IsNullOrEmpty(s))),
                    person?.Leaving is null ? null : "Leaving",
                    "warn",
                    false),
            "booking" when bookings.FirstOrDefault(x => x.Id == frame.Booking) is { } booking
                && index.Item(booking.CarItemId) is { } car =>
                new Head(
                    "Pool car booking",
                    car.Ident,
                    $"{car.Model} · {index.OfficeName(car.OfficeId)}",
                    PropertyBookingRules.StateWord(booking),
                    booking.NotBroughtBack ? "error" : booking.NeedsAnotherCar ? "warn" : null,
                    true),
            // The booking or its car is gone — don't print the booking's id where its
            // number would be.
            "booking" => new Head("Pool car booking", "Booking", null, null, null, false),
            _ when item is null => Empty,
            _ =>
                new Head(
                    PropertyItemWords.Eyebrow(index, item),
                    item.Ident,
                    PropertyItemWords.Sub(index, item),
                    PropertyExport.StatusWord(item.Status),
                    item.Status == Raldalio.Application.DTOs.Property.PropertyStatus.Repair ? "warn" : null,
                    PropertyIndex.IdentIsMono(item.Ident)),
        };
    }
}
