namespace Raldalio.Core;

/// <summary>How an alert kind is routed.</summary>
public enum AlertRoute
{
    Fixed,
    Positions,
    Leader,
    Both,
    Off = 4,
    Organisation = 5,
    TeamLeaders = Leader
}
