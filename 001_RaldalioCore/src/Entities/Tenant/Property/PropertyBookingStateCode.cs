namespace Raldalio.Core.Entities.Tenant.Property;

/// <summary>Where a property booking stands.</summary>
public enum PropertyBookingStateCode
{
    Booked,
    Out,
    Returned,
    Cancelled,
}
