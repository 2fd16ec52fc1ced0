using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline.Copy;

/// <summary>What its users ask of NoCommittedCopyReader and the other implementations.</summary>
public interface ICommittedCopyReader
{
    Task<CommittedCopy> ReadCommittedAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}
