using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Taxis;

public class TaxiBookingDto
{
    public int Id { get; set; }
    public int ClientId { get; set; }
    public int AccountId { get; set; }
    public string CompanyName { get; set; } = string.Empty;

    /// <summary>The company's phone number, for the call button.</summary>
    public string? CompanyPhone { get; set; }

    /// <summary>The client's account number with the company, for the call script.</summary>
    public string? CompanyAccountNumber { get; set; }

    /// <summary>Your own reference, for the call script.</summary>
    public string? AccountReference { get; set; }

    /// <summary>
    /// PickupFrom and GoingTo hold the address text, while the matching place objects below carry
    /// fuller details when there are any.
    /// </summary>
    public DateTime PickupAt { get; set; }
    public string PickupFrom { get; set; } = string.Empty;
    public string GoingTo { get; set; } = string.Empty;

    /// <summary>Pick-up details.</summary>
    public TaxiPlaceDto? PickupFromPlace { get; set; }

    /// <summary>Drop-off details, likewise.</summary>
    public TaxiPlaceDto? GoingToPlace { get; set; }

    /// <summary>The driver's confirmation, once they give one.</summary>
    public TaxiConfirmationDto? Confirmation { get; set; }
    /// <summary>
    /// ReturnPickup and ReturnBookingNumber apply only when IsReturn is true.
    /// </summary>
    public bool IsReturn { get; set; }
    public string? ReturnPickup { get; set; }
    public string? BookingNumber { get; set; }
    public string? ReturnBookingNumber { get; set; }
    public string? Note { get; set; }

    /// <summary>Type of vehicle asked for, NULL meaning standard.</summary>
    public TaxiVehicle? Vehicle { get; set; }

    /// <summary>Whether the client travels on a Total Mobility card,
    /// so the driver prices the journey on it.</summary>
    public bool UsesTotalMobility { get; set; }
    public TaxiBookingState State { get; set; }
    public string? BookedByName { get; set; }
    public DateTime BookedAt { get; set; }

    /// <summary>
    /// Each group of who-and-when fields stays null until that event happens.
    /// </summary>
    public string? ChangedByName { get; set; }
    public DateTime? ChangedAt { get; set; }

    public string? CancelledByName { get; set; }
    public DateTime? CancelledAt { get; set; }
    public string? CancelReason { get; set; }

    /// <summary>Whether the cancellation was passed on to the company.</summary>
    public TaxiCancelledWithCompany? CancelledWithCompany { get; set; }

    /// <summary>Which part a part cancellation took.</summary>
    public TaxiTripPart? CancelledPart { get; set; }

    public string? PartCancelledByName { get; set; }
    public DateTime? PartCancelledAt { get; set; }
    public string? PartCancelReason { get; set; }

    /// <summary>
    /// Set only when part of the trip was cancelled, and kept apart from the whole-trip
    /// cancellation fields.
    /// </summary>
    public TaxiCancelledWithCompany? PartCancelledWithCompany { get; set; }

    public TaxiVisitDto? Visit { get; set; }
    public bool VisitChecked { get; set; }

    /// <summary>The pattern it came from, when it was booked as one
    /// of a repeating run.</summary>
    public TaxiBookingRepeatDto? Repeat { get; set; }
    /// <summary>The names the booking was made under, as the taxi company wrote them.</summary>
    public List<string> Names { get; set; } = new();
}

/// <summary>
/// The pattern a booking came from.
/// </summary>
public class TaxiBookingRepeatDto
{
    public int Id { get; set; }
    /// <summary>
    /// Same bitmask as TaxiRepeatRequest.WeekDays, Monday in the lowest bit. For example, Monday
    /// and Wednesday is 1 + 4 = 5.
    /// </summary>
    public byte WeekDays { get; set; }
    /// <summary>
    /// 1 means every week and 2 every other; the default of 1 is weekly.
    /// </summary>
    public int EveryWeeks { get; set; } = 1;
    /// <summary>
    /// FirstDate and LastDate bound the run, and both dates themselves get a booking.
    /// </summary>
    public DateTime FirstDate { get; set; }
    public DateTime LastDate { get; set; }
    public bool OnPublicHolidays { get; set; }
}

/// <summary>
/// How to repeat — the times come on the booking itself.
/// </summary>
public class TaxiRepeatRequest
{
    /// <summary>Days of the week as a bitmask, Monday the lowest bit.</summary>
    public byte WeekDays { get; set; }

    /// <summary>1 every week, 2 every other.</summary>
    public int EveryWeeks { get; set; } = 1;

    /// <summary>The last day a booking goes in on.</summary>
    public DateTime? Until { get; set; }

    /// <summary>Whether a public holiday gets one too.</summary>
    public bool OnPublicHolidays { get; set; }
}
