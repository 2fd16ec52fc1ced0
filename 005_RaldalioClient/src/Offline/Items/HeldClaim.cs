namespace Raldalio.Client.Offline.Items;

/// <summary>The held claim values its users name.</summary>
public enum HeldClaim
{
    NotNow,
    Gone,
    Claimed,
}
