using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.Offline.Copy;

namespace Raldalio.Client.Offline.Copy;

/// <summary>What its users ask of NoOfflineRecentOpens and the other implementations.</summary>
public interface IOfflineRecentOpens
{
    Task<CopyListResult> RecordOpenAsync(int personId, CancellationToken cancellationToken = default);
}
