/*
 * Carries pool car data in three forms: an office's cars with their bookings over a From–To
 * period, a short card with the car's rego and model, and the car booked for one visit, with its
 * booking times, repeat details and who booked it.
 */
namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>The pool cars of an office and their bookings for a period.</summary>
public sealed class ApptPoolCarsDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }
    /// <summary>
    /// Both office fields are nullable, so a period view can name no office.
    /// </summary>
    public int? OfficeId { get; set; }
    public string? Office { get; set; }
    public List<ApptPoolCarDto> Cars { get; set; } = [];
}

public sealed class ApptPoolCarDto
{
    public int PropertyItemId { get; set; }
    public string Rego { get; set; } = "";
    public string? Model { get; set; }
    public string? Colour { get; set; }
    public List<ApptCarBookingDto> Bookings { get; set; } = [];
}

public sealed class ApptCardCarDto
{
    public int PropertyItemId { get; set; }
    public string Rego { get; set; } = "";
    public string? Model { get; set; }
}

/// <summary>The pool car booked for a visit.</summary>
public sealed class ApptVisitCarDto
{
    public int PropertyItemId { get; set; }
    /// <summary>
    /// Nullable, unlike PropertyItemId, so a visit car can name the car without naming a booking.
    /// </summary>
    public int? BookingId { get; set; }
    public string Rego { get; set; } = "";
    public string? Model { get; set; }
    public string? Colour { get; set; }
    public string? Office { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public bool AllDay { get; set; }
    public string? Covers { get; set; }
    public bool Repeats { get; set; }
    public int AlsoCount { get; set; }
    public string? BookedBy { get; set; }
}
