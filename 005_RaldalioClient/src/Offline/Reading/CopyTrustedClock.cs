using System;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Client.Offline.Reading;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// One clock for every decision a copy makes about the time. It serves the
/// greatest of the device clock, the instant the copy was built at and the
/// server high water recorded for the accounts on this device.
/// </summary>
/// <remarks>
/// <para><b>The reading.</b> The high water is read from the index of this
/// device's copies and from each copy's own small file. A clean reading stands
/// for <see cref="ReadAgainEvery"/>; one that did not finish is not tried again
/// for the same copy before <see cref="RetryAfter"/>.
/// </para>
/// <para><b>A server instant.</b> The clock keeps the greatest instant it has
/// been given. A device set an hour behind then carries the server's time.
/// </para>
/// <para><b>Forward only.</b> Setting the device clock back does not move this one.
/// </para>
/// </remarks>
public sealed class CopyTrustedClock
{
    /// <summary>
    /// The clock of the device that serves.
    /// </summary>
    private readonly TimeProvider _time;

    /// <summary>The one copy this device is serving.</summary>
    private readonly IOfflineSitting _sitting;

    /// <summary>The index of this device's copies, or null where none is open here.</summary>
    private readonly IOfflineEnrolmentIndex? _index;

    /// <summary>Each copy's own small file.</summary>
    private readonly ICopyMetaStore? _meta;

    /// <summary>The (UTC) tick to serve. Greatest so far.</summary>
    private long _highestTicks;

    /// <summary>The last reading, with when it was taken; null for yet.</summary>
    private ReadDone? _highWaterRead;

    /// <summary>
    /// The reading that failed, and when; null where it has not.
    /// </summary>
    private ReadKey? _incompleteFor;

    /// <summary>When it failed, on this clock.</summary>
    private long _incompleteAt;

    /// <summary>
    /// How long to wait before reading again after a failure.
    /// </summary>
    /// <remarks>
    /// Only the wait is recorded (<see cref="_incompleteFor"/>). Nothing is
    /// cached as if it were true: while the wait runs, the clock serves what it
    /// already had, and the first call after the wait reads again.
    /// </remarks>
    public static readonly TimeSpan RetryAfter = TimeSpan.FromSeconds(2);

    /// <summary>
    /// How stale a clean reading may be before the next open re-reads.
    /// </summary>
    /// <remarks>
    /// A minute costs at most one index read a minute; see
    /// <see cref="CopyAsOf.BuiltAtUtc"/> for the cut itself.
    /// </remarks>
    public static readonly TimeSpan ReadAgainEvery = TimeSpan.FromMinutes(1);

    /// <summary>
    /// One serialised read of the clock marks per clock.
    /// </summary>
    /// <remarks>
    /// Several callers may arrive together; one reads at a time and the rest
    /// take its reading.
    /// </remarks>
    private readonly SemaphoreSlim _reading = new(1, 1);

    /// <summary>
    /// Holds a server instant and watches the device's own clock.
    /// </summary>
    public CopyTrustedClock(
        TimeProvider time,
        IOfflineSitting sitting,
        IOfflineEnrolmentIndex? index = null,
        ICopyMetaStore? meta = null)
    {
        _time = time ?? throw new ArgumentNullException(nameof(time));
        _sitting = sitting ?? throw new ArgumentNullException(nameof(sitting));
        _index = index;
        _meta = meta;
    }

    /// <summary>
    /// The time to serve now - the later of the copy's server high water
    /// across every account with a copy, the server's instant it was built
    /// at, and the device clock - and fresher every open that ends clean,
    /// within the retry wait after one that did not.
    /// </summary>
    /// <param name="cancellationToken">Cancels the asking.</param>
    public async Task<DateTime> NowAsync(CancellationToken cancellationToken = default)
    {
        CopyAsOf? asOf = _sitting.AsOf;
        if (asOf is not null)
        {
            // A reading that still stands for this copy and phase is not
            // taken again.
            var phase = new ReadKey(asOf, _sitting.Phase);
            // Volatile.Read pairs with the Volatile.Write calls, so a reading published by another
            // task is seen without taking the semaphore on the fast path.
            ReadDone? held = Volatile.Read(ref _highWaterRead);
            if (!StillStands(held, phase))
            {
                // The read happens before the device clock and build instant are folded in, so a
                // high water from another account can raise the clock within this same call.
                await ReadHighWaterAsync(phase, cancellationToken).ConfigureAwait(false);
            }
        }

        // The device clock is folded in on every call, so the clock still moves forward when no
        // copy is open or no reading can be taken.
        Raise(_time.GetUtcNow().UtcDateTime);
        if (asOf is not null)
        {
            // The server's instant the copy was built at.
            Raise(asOf.BuiltAtUtc);
        }

        // Read once through Interlocked so a 64-bit value is never seen half-written on a 32-bit
        // process; the value only ever rises, so the caller may get an instant ahead of the device
        // clock but never behind one served earlier.
        return new DateTime(Interlocked.Read(ref _highestTicks), DateTimeKind.Utc);
    }

    /// <summary>
    /// Notes a server instant from anything else this process receives.
    /// </summary>
    /// <param name="serverUtc">A server instant (UTC).</param>
    public void SawServerTime(DateTime serverUtc)
    {
        // Refused rather than converted, so a local time cannot be folded in as if it were UTC.
        if (serverUtc.Kind != DateTimeKind.Utc)
        {
            throw new ArgumentException("A server time is UTC.", nameof(serverUtc));
        }

        Raise(serverUtc);
    }

    /// <summary>
    /// Reads the copies this device has, folding each account's recorded high
    /// water into the clock.
    /// </summary>
    private async Task ReadHighWaterAsync(
        ReadKey asOf, CancellationToken cancellationToken)
    {
        if (_index is null || _meta is null)
        {
            // No store to read from, so nothing of a reading can arrive. Cleared
            // until the sitting changes, all the same - which is what a reading
            // that came back clean would leave it as, so the next open does not
            // come asking here again.
            Volatile.Write(ref _highWaterRead, new ReadDone(asOf, long.MaxValue));
            return;
        }

        await _reading.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Another task may have taken the reading while this one waited.
            if (StillStands(_highWaterRead, asOf))
            {
                return;
            }

            // The wait applies only to the same copy and phase; a change of sitting reads at once
            // even inside the two seconds.
            if (Equals(_incompleteFor, asOf) && _time.GetElapsedTime(_incompleteAt) < RetryAfter)
            {
                return;
            }

            bool complete = false;
            try
            {
                // Marks folded in before a failure stay in the clock; only the completeness flag
                // is lost, so a partial read still moves time forward.
                complete = await ReadMarksAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception thrown) when (thrown is not OperationCanceledException)
            {
                // A reading that could not be taken leaves the clock on what it
                // had, without the cut being asked for again at once.
            }

            if (complete)
            {
                Volatile.Write(ref _highWaterRead, new ReadDone(asOf, _time.GetTimestamp()));
                _incompleteFor = null;
            }
            else
            {
                (_incompleteFor, _incompleteAt) = (asOf, _time.GetTimestamp());
            }
        }
        finally
        {
            _reading.Release();
        }
    }

    /// <summary>
    /// Reads every copy this device has, folding each account's recorded high
    /// water into the clock.
    /// </summary>
    /// <returns>
    /// Whether the reading had its say from every copy on this device. A copy
    /// that holds no high water is a say, not an unfinished one; a copy that
    /// will not read at all is not.
    /// </returns>
    private async Task<bool> ReadMarksAsync(CancellationToken cancellationToken)
    {
        var index = await _index!.ReadAsync(cancellationToken).ConfigureAwait(false);
        // An index that will not read leaves the reading unfinished; the
        // accounts it does list are still folded in.
        bool complete = index.Outcome != OfflineReadOutcome.Failed;
        // Accounts listed by an index that reported failure are still read, so whatever it did
        // return still raises the clock.
        foreach (var account in index.Accounts)
        {
            var metaRead = await _meta!.ReadAsync(account, cancellationToken).ConfigureAwait(false);
            // A store that will not read is not a store that holds no high
            // water. Only the outcome is decided before the members are read,
            // so the taken branch never touches a member the read did not
            // reach.
            if (metaRead.Outcome == OfflineReadOutcome.Failed)
            {
                complete = false;
            }
            else if (metaRead is { Found: true, Value.ServerHighWaterUtc: { } highWater })
            {
                Raise(highWater);
            }
        }

        return complete;
    }

    /// <summary>
    /// Whether a reading is still good: taken for the copy and phase asked
    /// about, within <see cref="ReadAgainEvery"/> - or where there was no store
    /// to read, for as long as that copy and phase hold.
    /// </summary>
    /// <param name="done">The last reading's answer; null for yet.</param>
    /// <param name="key">The copy and phase the reading is for.</param>
    /// <returns>True where the reading still stands.</returns>
    private bool StillStands(ReadDone? done, ReadKey key)
    {
        return done is not null
            && Equals(done.Key, key)
            && (done.At == long.MaxValue || _time.GetElapsedTime(done.At) < ReadAgainEvery);
    }

    /// <summary>
    /// Folds a UTC instant into the highest-so-far clock.
    /// </summary>
    private void Raise(DateTime utc)
    {
        // A non-UTC value is relabelled as UTC without conversion, so a local time's ticks are
        // taken as they stand; SawServerTime refuses such values before they get here.
        long instant = utc.Kind == DateTimeKind.Utc
            ? utc.Ticks
            : DateTime.SpecifyKind(utc, DateTimeKind.Utc).Ticks;

        long current = Interlocked.Read(ref _highestTicks);
        // Compare-and-swap loop: it retries only while this instant is still greater, so of two
        // racing raises the greater always wins and the value never drops.
        while (instant > current)
        {
            long observed = Interlocked.CompareExchange(ref _highestTicks, instant, current);
            if (observed == current)
            {
                break;
            }

            current = observed;
        }
    }

    /// <summary>
    /// The copy and phase one reading stands for.
    /// </summary>
    private sealed record ReadKey(CopyAsOf AsOf, OfflineSittingPhase Phase);

    /// <summary>
    /// One reading's answer, and when it was taken.
    /// </summary>
    private sealed record ReadDone(ReadKey Key, long At);
}
