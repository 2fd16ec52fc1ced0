

namespace Raldalio.Client.Offline.Items;

/// <summary>What its users ask of AlwaysOnline and the other implementations.</summary>
public interface IOutboxConnection
{
    bool IsOnline { get; }
}
