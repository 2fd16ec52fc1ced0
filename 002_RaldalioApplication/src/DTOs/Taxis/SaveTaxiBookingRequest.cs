/*
 * Holds the fields that save a taxi booking: the account, the pickup time, and the pickup and
 * destination as free text, each with an optional structured place. It also carries booking
 * numbers, optional return details and repeat settings. Nullable members such as Vehicle,
 * UsesTotalMobility and Repeat let a caller leave a choice unset instead of sending a default.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Taxis;

public class SaveTaxiBookingRequest
{
    public int AccountId { get; set; }
    public DateTime PickupAt { get; set; }
    public string PickupFrom { get; set; } = string.Empty;
    public TaxiPlaceDto? PickupFromPlace { get; set; }
    public string GoingTo { get; set; } = string.Empty;
    public TaxiPlaceDto? GoingToPlace { get; set; }
    public Guid? ConfirmationDocumentId { get; set; }
    public bool IsReturn { get; set; }
    public string? ReturnPickup { get; set; }
    public string? BookingNumber { get; set; }
    public string? ReturnBookingNumber { get; set; }
    public string? Note { get; set; }
    public TaxiVehicle? Vehicle { get; set; }
    public bool? UsesTotalMobility { get; set; }
    public TaxiRepeatRequest? Repeat { get; set; }
    public bool AndLater { get; set; }
    public DateTime? RepeatUntil { get; set; }
    public TaxiCancelledWithCompany? RepeatEndToldCompany { get; set; }
}
