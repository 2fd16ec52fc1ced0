using Raldalio.Client.Offline.Items;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// After sign-in, refreshes the copy and sets its schedule going.
/// </summary>
public sealed class CopyRefreshStep : IAfterSignInStep
{
    private readonly CopyRefreshSchedule _schedule;

    public CopyRefreshStep(CopyRefreshSchedule schedule)
    {
        _schedule = schedule ?? throw new ArgumentNullException(nameof(schedule));
    }

    /// <summary>After the device check (10), before held items (40).</summary>
    public int Order => 30;

    public string Name => "copy refresh";

    public async Task<AfterSignInResult> RunAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        // A refresh that did not run or did not finish does not hold up the other steps: the
        // schedule tries again on its own clock.
        var outcome = await _schedule.SyncNowAsync(cancellationToken).ConfigureAwait(false);
        return outcome.Succeeded || outcome.Ending is CopyRefreshEnding.Skipped
            ? AfterSignInResult.Continue
            : AfterSignInResult.DidNotRun;
    }
}
