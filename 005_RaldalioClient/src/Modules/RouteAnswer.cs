namespace Raldalio.Client.Modules;

/// <summary>The route answer values its users name.</summary>
public enum RouteAnswer
{
    Off,
    Draw,
    Wait,
    Ok,
    Open,
    Allowed,
    Pending,
}
