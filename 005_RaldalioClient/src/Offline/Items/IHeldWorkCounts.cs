using Raldalio.Core.Offline;

namespace Raldalio.Client.Offline.Items;

/// <summary>What its users ask of HeldWorkCountsWhileOff and the other implementations.</summary>
public interface IHeldWorkCounts
{
    Task<HeldWorkCounts> CountsAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}
