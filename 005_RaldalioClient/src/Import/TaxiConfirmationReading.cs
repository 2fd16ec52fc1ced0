using Raldalio.Core.Enums;

namespace Raldalio.Client.Import;

/// <summary>A taxi company's confirmation as the booking form takes it.</summary>
public sealed class TaxiConfirmationReading
{
    public string? CompanyName { get; init; }
    public string? AccountReference { get; init; }
    public DateTime? PickupAt { get; init; }
    public bool IsReturn { get; init; }
    /// <summary>The return pick-up as the form writes it, such as 3:30pm.</summary>
    public string? ReturnPickup { get; init; }
    /// <summary>Null where the confirmation does not say.</summary>
    public TaxiVehicle? Vehicle { get; init; }
    public bool UsesTotalMobility { get; init; }
    public string? PickupFrom { get; init; }
    public string? GoingTo { get; init; }
    /// <summary>Weeks between the taxis, as the repeat choices count them; 0 for one taxi.</summary>
    public int Repeat { get; init; }
    public DateTime? LastPickupAt { get; init; }
    public IReadOnlyList<DayOfWeek> Days { get; init; } = [];
    public string? BookingNumber { get; init; }
    public string? ReturnBookingNumber { get; init; }
    public string? Note { get; init; }
}
