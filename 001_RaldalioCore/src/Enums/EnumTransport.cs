/*
 * Declares the taxi booking and transport card enums. Some of their members are aliases of other
 * members' numbers.
 */
namespace Raldalio.Core.Enums
{
    public enum TaxiBookingState
    {
        Booked = 0,
        Cancelled = 1
    }

    public enum TaxiCancelledWithCompany
    {
        NotYet = 0,
        ByPhone = 1,
        Online = 2,
        /// <summary>
        /// NotOneYet equals NotYet (0), which is also the default of an unset value.
        /// </summary>
        NotOneYet = NotYet
    }

    public enum TaxiTripPart
    {
        There = 1,
        Back = 2,
        /// <summary>
        /// TaxiTripPart has no zero member. Onward equals There (1) and Return equals Back (2).
        /// </summary>
        Onward = There,
        Return = Back
    }

    public enum TaxiVehicle
    {
        Car = 1,
        MobilityVan = 2
    }

    public enum TaxiVoucherCardState
    {
        InUse = 0,
        Lost = 1,
        Cancelled = 2,
        HandedBack = 3,
        /// <summary>
        /// Active equals InUse (0) and Returned equals HandedBack (3), so each pair compares equal.
        /// </summary>
        Active = InUse,
        Returned = HandedBack
    }

    public enum TransportCardRequestStatus
    {
        Draft = 0,
        Submitted = 1,
        UnderReview = 2,
        Approved = 3,
        Rejected = 4,
        Ordered = 5,
        Delivered = 6,
        Cancelled = 7
    }

    public enum TransportCardType
    {
        HopCard = 0,
        BeeCard = 1
    }
}
