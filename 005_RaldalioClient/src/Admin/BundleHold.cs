namespace Raldalio.Client.Admin;

/// <summary>The bundle hold values its users name.</summary>
public enum BundleHold
{
    None,
    Full,
    Some,
}
