namespace Raldalio.Application.DTOs.AppointmentCentre;

public enum ApptPeopleKind : byte
{
    /// <summary>Client or staff — nothing said about which.</summary>
    Any = 1,

    /// <summary>
    /// Any is 1 rather than 0, so an unset value does not mean Any.
    /// </summary>
    Staff = 2,
    Client = 3,
    All = Any,
    Workers = Staff,
    Both = Any,
    Clients = Client,
}
