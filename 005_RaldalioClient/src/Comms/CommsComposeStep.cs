namespace Raldalio.Client.Comms;

/// <summary>The comms compose step values its users name.</summary>
public enum CommsComposeStep
{
    Check,
    People,
    Pick,
    Compose,
    Letters,
    Who,
    Letter,
}
