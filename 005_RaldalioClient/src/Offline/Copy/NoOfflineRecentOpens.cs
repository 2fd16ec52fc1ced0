/*
 * Implements IOfflineRecentOpens with no storage: recording any open always reports Off, and
 * nothing is kept.
 */
using Raldalio.Application.Offline.Copy;

using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Client.Offline.Copy;

public sealed class NoOfflineRecentOpens : IOfflineRecentOpens
{
    public Task<CopyListResult> RecordOpenAsync(int personId, CancellationToken cancellationToken = default) =>
        Task.FromResult(CopyListResult.Off);
}
