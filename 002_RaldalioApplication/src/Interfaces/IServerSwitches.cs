using Raldalio.Core.Switches;

namespace Raldalio.Application.Interfaces;

/// <summary>What the servers hear: the switch catalogue, read the same way by
/// every server.</summary>
public interface IServerSwitches
{
    /// <summary>Whether a switch is on.</summary>
    bool IsOn(SwitchKey key);
}
