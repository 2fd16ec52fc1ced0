namespace Raldalio.Client.Modules;

/// <summary>The route answer values its users name.</summary>
public enum RouteAnswer
{
    Off,
    Draw,
    Wait,
    // The names the pages give the guard's Draw and Wait.
    Ok = Draw,
    Open = Draw,
    Allowed = Draw,
    Pending = Wait,
}
