

namespace Raldalio.Client.Offline.Copy;

/// <summary>What its users ask of NoCopyRefreshPacer and the other implementations.</summary>
public interface ICopyRefreshPacer
{
    Task WaitForTurnAsync(CancellationToken cancellationToken = default);
}
