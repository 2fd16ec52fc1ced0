namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// The no-op pacer: every refresh round gets its turn at once.
/// </summary>
public sealed class NoCopyRefreshPacer : ICopyRefreshPacer
{
    /// <summary>The completed task, the one value this pacer ever returns.</summary>
    public Task WaitForTurnAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
}
