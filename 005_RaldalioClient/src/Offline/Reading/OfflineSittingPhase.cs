namespace Raldalio.Client;

/// <summary>The offline sitting phase values its users name.</summary>
public enum OfflineSittingPhase
{
    Off,
    Open,
    ReturnOffered,
    Closed,
    NotHeld,
}
