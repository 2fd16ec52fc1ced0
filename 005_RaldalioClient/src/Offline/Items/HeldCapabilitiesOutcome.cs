namespace Raldalio.Client.Offline.Items;

/// <summary>The held capabilities outcome values its users name.</summary>
public enum HeldCapabilitiesOutcome
{
    Found,
    NotFound,
    SignedOut,
    Unreachable,
    Failed,
}
