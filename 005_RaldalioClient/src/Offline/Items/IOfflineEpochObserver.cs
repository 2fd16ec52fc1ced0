using Raldalio.Core.Offline;

namespace Raldalio.Client.Offline.Items;

/// <summary>What its users ask of OutboxEpochObserver and the other implementations.</summary>
public interface IOfflineEpochObserver
{
    Task SeenAsync(OfflineAccount account, EpochSaid said, CancellationToken cancellationToken = default);
}
