namespace Raldalio.Core.Comms;

/// <summary>How a comms group finds its people.</summary>
public enum CommsGroupKind
{
    Picked,
    Filter,
    List = 2
}
