using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.Offline.Copy;

namespace Raldalio.Client.Offline.Copy;

/// <summary>What its users ask of NoOfflinePicks and the other implementations.</summary>
public interface IOfflinePicks
{
    Task<CopyListResult> AddAsync(int personId, CancellationToken cancellationToken = default);
    Task<CopyListResult> RemoveAsync(int personId, CancellationToken cancellationToken = default);
    Task<bool> IsPickedAsync(int personId, CancellationToken cancellationToken = default);
}
