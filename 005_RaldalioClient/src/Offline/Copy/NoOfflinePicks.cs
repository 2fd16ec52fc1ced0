/*
 * Implements IOfflinePicks with no storage at all. Adding and removing always report Off without
 * reading or writing anything, and every person reads as not picked.
 */
using Raldalio.Application.Offline.Copy;

using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Client.Offline.Copy;

public sealed class NoOfflinePicks : IOfflinePicks
{
    public Task<CopyListResult> AddAsync(int personId, CancellationToken cancellationToken = default) =>
        Task.FromResult(CopyListResult.Off);

    public Task<CopyListResult> RemoveAsync(int personId, CancellationToken cancellationToken = default) =>
        Task.FromResult(CopyListResult.Off);

    public Task<bool> IsPickedAsync(int personId, CancellationToken cancellationToken = default) =>
        Task.FromResult(false);
}
