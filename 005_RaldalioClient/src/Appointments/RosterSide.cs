namespace Raldalio.Client.Appointments;

/// <summary>The roster side values its users name.</summary>
public enum RosterSide
{
    Staff,
    Client,
    Place,
    Workers,
    Worker,
    ClientView,
    Left,
    Self,
    Outside,
    Primary,
    Admin = Staff,
    Everyone = ClientView,
}
