using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Taxis;

/// <summary>
/// A taxi or Total Mobility fare booked for a client: a trip from one place to
/// another. A client can hold many of these.
/// </summary>
public class TaxiBooking
{
    public int Id { get; set; }

    public int ClientId { get; set; }

    /// <summary>
    /// Which of the client's taxi accounts takes this trip.
    /// </summary>
    public int TaxiInformationId { get; set; }

    public TaxiAccount? Account { get; set; }

    public DateTime PickupAt { get; set; }

    /// <summary>
    /// What is known of the pickup place.
    /// </summary>
    public string PickupFrom { get; set; } = string.Empty;

    public string? PickupFromName { get; set; }

    public string? PickupFromStreet { get; set; }

    public string? PickupFromSuburb { get; set; }

    public string? PickupFromCity { get; set; }

    public string? PickupFromPostcode { get; set; }

    public string GoingTo { get; set; } = string.Empty;

    public string? GoingToName { get; set; }

    public string? GoingToStreet { get; set; }

    public string? GoingToSuburb { get; set; }

    public string? GoingToCity { get; set; }

    public string? GoingToPostcode { get; set; }

    /// <summary>
    /// When true, ReturnPickup and ReturnBookingNumber describe the second leg, and either leg can
    /// be cancelled on its own.
    /// </summary>
    public bool IsReturn { get; set; }

    public string? ReturnPickup { get; set; }

    public string? BookingNumber { get; set; }

    public string? ReturnBookingNumber { get; set; }

    public string? Note { get; set; }

    /// <summary>
    /// The booking's lifecycle state.
    /// </summary>
    public TaxiBookingState State { get; set; }

    public DateTime CreatedAt { get; set; }

    public int CreatedById { get; set; }

    public DateTime? ModifiedAt { get; set; }

    public int? ModifiedById { get; set; }

    #region Cancellation

    /// <summary>
    /// These fields cancel the whole booking. The Part fields cancel one leg of a return.
    /// </summary>
    public DateTime? CancelledAt { get; set; }

    public int? CancelledById { get; set; }

    public string? CancelReason { get; set; }

    /// <summary>
    /// Whether the taxi company was told when this fare was cancelled, when known.
    /// </summary>
    public TaxiCancelledWithCompany? CancelledWithCompany { get; set; }

    /// <summary>
    /// Which leg of a two-way trip the cancellation covered.
    /// </summary>
    public TaxiTripPart? CancelledPart { get; set; }

    /// <summary>
    /// Used only when CancelledPart is set.
    /// </summary>
    public DateTime? PartCancelledAt { get; set; }

    public int? PartCancelledById { get; set; }

    public string? PartCancelReason { get; set; }

    public TaxiCancelledWithCompany? PartCancelledWithCompany { get; set; }

    #endregion

    /// <summary>
    /// The confirmation document kept for this booking, if any.
    /// </summary>
    public Guid? ConfirmationDocumentId { get; set; }

    /// <summary>
    /// The vehicle this fare asks for, when known.
    /// </summary>
    public TaxiVehicle? Vehicle { get; set; }

    /// <summary>
    /// Whether the client travels on a Total Mobility scheme card.
    /// </summary>
    public bool UsesTotalMobility { get; set; }

    /// <summary>
    /// The standing repeat pattern this booking was made from, if it was.
    /// </summary>
    public int? RepeatId { get; set; }

    public TaxiBookingRepeat? Repeat { get; set; }
}
