/*
 * Finds one booking by id in the given list, resolves its car through the index, and raises a
 * frame naming that car and booking.
 */
namespace EvtaRel.UI.Property.Drawer;

using Raldalio.Application.DTOs.Property;
using Raldalio.Client.Property;
using Raldalio.Core.Property;
using Microsoft.AspNetCore.Components;

/// <summary>
/// One booking seen from its car's drawer.
/// </summary>
public partial class PropBookingView : ComponentBase
{
    [Parameter, EditorRequired] public PropertyIndex Index { get; set; } = default!;
    [Parameter, EditorRequired] public IReadOnlyList<PropertyBookingDto> Bookings { get; set; } = Array.Empty<PropertyBookingDto>();
    [Parameter, EditorRequired] public int BookingId { get; set; }
    [Parameter] public EventCallback<PropFrame> OnPush { get; set; }

    /// <summary>
    /// Null when no entry in Bookings has BookingId.
    /// </summary>
    PropertyBookingDto? Booking =>
        Bookings.FirstOrDefault(b => b.Id == BookingId);

    /// <summary>
    /// Skips the index lookup while the booking is missing.
    /// </summary>
    PropertyItemRowDto? Car =>
        Booking is null
            ? null
            : Index.Item(Booking.CarItemId);

    /// <summary>
    /// Sends BookingId even when Booking is null, with a null car id.
    /// </summary>
    Task Push(string mode) =>
        OnPush.InvokeAsync(new PropFrame(mode, Booking?.CarItemId, Booking: BookingId));
}
