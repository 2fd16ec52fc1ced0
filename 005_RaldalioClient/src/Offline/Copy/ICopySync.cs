

namespace Raldalio.Client.Offline.Copy;

/// <summary>What its users ask of NoCopySync and the other implementations.</summary>
public interface ICopySync
{
    Task<CopyRefreshOutcome> SyncNowAsync(CancellationToken cancellationToken = default);
    Task<CopyRefreshOutcome> AfterNewPickAsync(CancellationToken cancellationToken = default);
}
