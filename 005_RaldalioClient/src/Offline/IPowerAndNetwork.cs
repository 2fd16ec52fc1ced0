namespace Raldalio.Client.Offline;

/// <summary>
/// The host's power and network changes, which the background refresh and the device check
/// watch (the Windows host implements it).
/// </summary>
public interface IPowerAndNetwork
{
    /// <summary>The machine moved to another power source.</summary>
    event Action<PowerSource> PowerChanged;

    /// <summary>The network went up (<c>true</c>) or down.</summary>
    event Action<bool> NetworkChanged;

    /// <summary>The network in use now is metered: the background refresh keeps its turn small.</summary>
    bool Metered { get; }
}
