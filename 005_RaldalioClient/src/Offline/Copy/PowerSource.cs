namespace Raldalio.Client.Offline;

/// <summary>The power source values its users name.</summary>
public enum PowerSource
{
    Battery,
}
