using Raldalio.Client.Offline;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Closes an open sitting for <c>UserRevoked</c>, and blocks
/// until the close has finished: removing a wrap first would leave the records sealed
/// under it for good.
/// </summary>
/// <remarks>
/// <para>
/// A sitting that is there but belongs to another account is left alone: its own parties
/// own it.
/// </para>
/// <para>
/// When the sitting has reached <see cref="OfflineSittingPhase.Closed"/> already nothing is
/// closed again, and an opening sitting is waited on before the <c>CloseIfOpenAsync</c>
/// close is tried.
/// </para>
/// </remarks>
public interface IRevocationSittingCloser
{
    /// <summary>
    /// Closes the sitting for <paramref name="account"/> if there is one open.
    /// </summary>
    /// <remarks>
    /// Returns once that closing has finished, or straight away when there is nothing in the
    /// way. An opening sitting is waited on first, but only for a bounded time, so a sitting
    /// still lighting up cannot hold the removal that follows this call behind its own start.
    /// </remarks>
    public Task CloseIfOpenAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}

/// <summary>
/// Closes nothing, for where there is no sitting of its own to close.
/// </summary>
public sealed class NoRevocationSittingCloser : IRevocationSittingCloser
{
    /// <summary>
    /// Always done at once, so the removal after it is never held up.
    /// </summary>
    public Task CloseIfOpenAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
}

/// <summary>
/// Closes the window's one sitting when it is open for the revoked account: the
/// source of truth has said the sign-in is over, and an unmanaged sitting is never
/// handed back with its keys standing.
/// </summary>
public sealed class SittingRevocationCloser : IRevocationSittingCloser
{
    /// <summary>
    /// How long a sitting still opening is waited on before the close is tried
    /// anyway.
    /// </summary>
    public static readonly TimeSpan OpeningWait = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How often Opening is read again while waiting. The wait can run past OpeningWait by up to
    /// one poll.
    /// </summary>
    private static readonly TimeSpan Poll = TimeSpan.FromMilliseconds(250);

    private OfflineSitting _sitting;
    /// <summary>
    /// Both waiting and timing go through this provider, so a fake clock can drive the opening wait
    /// in tests.
    /// </summary>
    private readonly TimeProvider _clock;

    public SittingRevocationCloser(OfflineSitting sitting, TimeProvider? clock = null)
    {
        _sitting = sitting;
        _clock = clock ?? TimeProvider.System;
    }

    public async Task CloseIfOpenAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        // A timestamp from the same provider, so the elapsed time is measured by the clock that
        // also drives Task.Delay.
        var started = _clock.GetTimestamp();

        // Bounded: after OpeningWait the close is tried whether or not opening has finished.
        // Example: 30 s at 250 ms is about 120 polls.
        while (_sitting.Opening && _clock.GetElapsedTime(started) < OpeningWait)
        {
            // Cancellation throws here, so the close below is not tried and the caller must not go
            // on to remove the wrap.
            await Task.Delay(Poll, _clock, cancellationToken).ConfigureAwait(false);
        }

        // A closed sitting is not closed twice, and a sitting for another account is left to its
        // own parties.
        if (_sitting.Phase != OfflineSittingPhase.Closed && _sitting.Account == account)
        {
            // Awaited, so the caller removes the wrap only after this close has finished.
            await _sitting.CloseAsync(SittingCloseReason.Revoked).ConfigureAwait(false);
        }
    }
}
