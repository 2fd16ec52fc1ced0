namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// No copy is configured (development): every request is a fast Skipped and
/// nothing else changes.
/// </summary>
public sealed class NoCopySync : ICopySync
{
    /// <summary>
    /// The request returns a completed task at once, so a caller awaiting it never blocks and
    /// always gets CopyOff.
    /// </summary>
    public Task<CopyRefreshOutcome> SyncNowAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(CopyRefreshOutcome.Skipped(CopyRefreshSkip.CopyOff));

    /// <summary>
    /// A new pick behaves the same as SyncNowAsync, so nothing is queued for later.
    /// </summary>
    public Task<CopyRefreshOutcome> AfterNewPickAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(CopyRefreshOutcome.Skipped(CopyRefreshSkip.CopyOff));
}
