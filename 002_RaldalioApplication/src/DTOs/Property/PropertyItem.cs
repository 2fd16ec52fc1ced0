/*
 * Four enums for a property item: where it stands, acts that change its standing, a booking's
 * state, and a return's outcome. Three of them carry alias names that share a main member's
 * number, so Out equals Issued and Requested equals Booked. Once a value is stored, an alias
 * cannot be told apart from its main name.
 */
using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Property;

public enum PropertyStatus
{
    InStore,
    Issued,
    Repairing,
    Lost,
    Disposed,
    InMaintenance = Repairing,
    LostStatus = Lost,
    Out = Issued,
    Retired = Disposed,
    Scrapped = Disposed,
    Repair = Repairing,
}

public enum PropertyStatusAct
{
    Repair,
    BackFromRepair,
    Dispose,
    Found,
    Move,
    BackInStore = BackFromRepair,
}

public enum PropertyBookingState
{
    Booked,
    PickedUp,
    Returned,
    Cancelled,
    Out = PickedUp,
    Pending = Booked,
    /// <summary>Booked and not yet picked up: the booking a profile card can act on.</summary>
    Requested = Booked,
}

public enum PropertyReturnOutcome
{
    Returned,
    Damaged,
    Lost,
    NotReturned
}
