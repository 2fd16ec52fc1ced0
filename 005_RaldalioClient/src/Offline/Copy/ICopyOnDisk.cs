using System.Collections.Concurrent;

namespace Raldalio.Client.Offline.Copy;

/// <summary>What its users ask of NoCopyOnDisk and the other implementations.</summary>
public interface ICopyOnDisk
{
    Task<CopyOnDisk> ReadAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}
