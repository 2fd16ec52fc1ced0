namespace Raldalio.Core.Comms;

/// <summary>Where a broadcast stands on a given day.</summary>
public enum BroadcastState
{
    Upcoming,
    Showing,
    Ended,
    Withdrawn,
}
