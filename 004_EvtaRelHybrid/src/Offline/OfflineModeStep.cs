using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// After sign-in, writes the offline mode the organisation's administrator set to the mode file,
/// which <see cref="OfflineModeConfigurationSource"/> reads at the next start. Sign-in goes on
/// whatever the answer; a mode that could not be read leaves the file as it was.
/// </summary>
internal sealed class OfflineModeStep(
    IRaldalioApiClient api, IOfflineModeFile file, TimeProvider time, ILogger<OfflineModeStep>? logger) : IAfterSignInStep
{
    /// <summary>How long the mode is waited for before sign-in goes on without it.</summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(15);

    /// <summary>Before the held items (40): the mode is settled first.</summary>
    public int Order => 10;

    public string Name => "offline mode";

    public async Task<AfterSignInResult> RunAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        using var wait = new CancellationTokenSource(Wait, time);
        using var both = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, wait.Token);
        try
        {
            var mode = await api.GetOfflineModeAsync(both.Token).ConfigureAwait(false);
            if (mode is null) return AfterSignInResult.DidNotRun;
            file.Write(mode);
            return AfterSignInResult.Continue;
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            logger?.LogWarning("The offline mode was not kept ({Exception})", ex.GetType().Name);
            return AfterSignInResult.DidNotRun;
        }
    }
}
