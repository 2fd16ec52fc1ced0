namespace Raldalio.Client.Appointments;

/// <summary>The roster side values its users name.</summary>
public enum RosterSide
{
    Staff,
    Client,
    Place,
    Admin,
    Workers,
    Worker,
    ClientView,
    Left,
    Self,
    Everyone,
    Outside,
    Primary,
}
