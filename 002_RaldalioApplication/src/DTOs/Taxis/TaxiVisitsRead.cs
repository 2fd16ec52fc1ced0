/*
 * Four visit read states, and each of their six aliases shares one of their numbers.
 */
namespace Raldalio.Application.DTOs.Taxis;

public enum TaxiVisitsRead
{
    Off,
    Withheld,
    Read,
    OwnOnly,
    Checked = Read,
    NothingBooked = OwnOnly,
    AsRecorded = Read,
    Partially = OwnOnly,
    Unavailable = Off,
}
