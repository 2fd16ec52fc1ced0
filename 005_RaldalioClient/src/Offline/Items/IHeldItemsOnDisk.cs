
namespace Raldalio.Client.Offline.Items;

/// <summary>What its users ask of HeldItemsOnDisk and the other implementations.</summary>
public interface IHeldItemsOnDisk
{
    Task<bool> HoldsAnyAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}
