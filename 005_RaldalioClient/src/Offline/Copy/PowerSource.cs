namespace Raldalio.Client.Offline.Copy;

/// <summary>The power source values its users name.</summary>
public enum PowerSource
{
    Battery,
}
