using Raldalio.Application.DTOs.Property;

namespace Raldalio.Client.Property;

/// <summary>A booking on the calendar, with the cell it is laid out in.</summary>
public sealed record PropertyCalendarBlock(PropertyBookingDto Booking, double Top, double Height, int Lane, int Lanes);
