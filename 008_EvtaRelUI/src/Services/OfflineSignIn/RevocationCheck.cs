using Raldalio.Client.Offline;
using Raldalio.Core.Offline.Sealing;

using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Gates offline sign-in on a signed revocation list. Every path that reads or writes the kept list
/// or erases runs under _one, so checks never overlap and each sees the stop the one before it
/// took.
/// </summary>
public sealed class RevocationCheck : IRevocationGate
{
    /// <summary>The budget of the launch, hourly and reconnect checks.</summary>
    public static readonly TimeSpan Budget = TimeSpan.FromSeconds(15);

    /// <summary>The budget of the check that comes before offline sign-in unlocks the signing key — the
    /// key is withheld until it has run, so the window is capped to keep unlocking quick. Within this
    /// window a withdrawal that already landed keeps the key withheld, which is the whole point.</summary>
    public static readonly TimeSpan BeforePinBudget = TimeSpan.FromSeconds(4);

    private readonly IRevocationListClient _client;
    private readonly string _publicKey;
    private readonly bool _hasKey;
    private readonly RevocationState _state;
    private readonly IRevocationListStore _store;
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly IKeyVault _vault;
    private readonly IOfflineCopyEraser _eraser;
    private readonly IRevocationSittingCloser _sitting;
    private readonly ILogger<RevocationCheck>? _logger;

    // More than one caller comes through here at a time. One at a time: a stop that has just been taken
    // is seen by every check that queued behind it, and the kept list is read and written by one caller
    // at a time.
    private readonly SemaphoreSlim _one = new(1, 1);
    private int _loaded;

    /// <summary>Counts the checks run from here this run. A check that came after a queued one and found
    /// that a check ran meanwhile trusts that answer rather than fetching again — the list barely changes,
    /// and a login that checked twice is waiting twice on a server that has not moved.</summary>
    private long _fetches;
    private RevocationCheckEnding _lastEnding;

    /// <summary>How long a sign-in on this computer waits for the check that runs before it so the
    /// signing key is not unlocked under a stop that has just landed. The check's own budget is what
    /// stops it; this only stops one queueing behind a check that is already out stopping the list.</summary>
    public TimeSpan BeforePinWait { get; init; } = BeforePinBudget;

    public RevocationCheck(
        IRevocationListClient client,
        string publicKey,
        RevocationState state,
        IRevocationListStore store,
        IOfflineEnrolmentStore enrolments,
        IKeyVault vault,
        IOfflineCopyEraser eraser,
        IRevocationSittingCloser? sitting = null,
        ILogger<RevocationCheck>? logger = null)
    {
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _publicKey = publicKey ?? string.Empty;
        // The key is imported once only to learn whether it reads; without a usable key every
        // public entry answers as if the check were off and nothing is fetched or erased.
        using (var key = RevocationKeys.TryImportPublic(_publicKey)) _hasKey = key is not null;
        _state = state ?? throw new ArgumentNullException(nameof(state));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _enrolments = enrolments ?? throw new ArgumentNullException(nameof(enrolments));
        _vault = vault ?? throw new ArgumentNullException(nameof(vault));
        _eraser = eraser ?? throw new ArgumentNullException(nameof(eraser));
        _sitting = sitting ?? new NoRevocationSittingCloser();
        _logger = logger;
    }

    public bool HasKey => _hasKey;

    public async Task<RevocationCheckOutcome> CheckAsync(string why, TimeSpan budget, CancellationToken cancellationToken = default)
    {
        // With no key there is nothing to verify against, so no list can be trusted and none is
        // fetched.
        if (!HasKey) return RevocationCheckOutcome.Of(RevocationCheckEnding.Off);

        await _one.WaitAsync(cancellationToken).ConfigureAwait(false);
        try { return await CheckUnderLockAsync(why, budget, cancellationToken).ConfigureAwait(false); }
        finally { _one.Release(); }
    }

    /// <summary>Waits for the pass that is out checking for a stop, or runs one, then says whether one is
    /// kept — for a sign-in that is about to unlock the signing key. The answer comes from the kept list
    /// rather than a fetch the sign-in cannot trust: a list older than the one already taken is never
    /// kept, so a signed list an attacker replayed would not read as every account free. When the wait
    /// runs out the list kept is what answers. False only when this computer takes no lists at all or no
    /// standing list covers the enrolment.</summary>
    public async Task<bool> StopsAsync(OfflineEnrolmentRecord enrolment, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(enrolment);
        if (!HasKey) return false;

        // Read before queueing: if the counter moved by the time the lock is held, a check
        // finished while this caller waited and its ending is reused.
        var seen = Interlocked.Read(ref _fetches);
        // The wait is bounded by BeforePinWait, not by the check's budget, so a sign-in never
        // waits the full fifteen-second budget of a scheduled check that is already running.
        if (!await _one.WaitAsync(BeforePinWait, cancellationToken).ConfigureAwait(false))
        {
            // Without the lock only the kept state answers; an erase cannot run here, so it is
            // handed to a task that waits for the queue.
            if (!_state.Covers(enrolment)) return false;
            // The kept stop is acted on once the pass that holds the queue is done.
            _ = EraseKeptStopWhenFreeAsync(enrolment);
            return true;
        }
        try
        {
            // One pass for a burst of sign-ins: if a fetch landed while this caller queued, that reading
            // is the one asked about — the kept list makes the same call, and fetching again would hold
            // every one of them behind the same unreachable server for no reason.
            var reading = Interlocked.Read(ref _fetches) != seen
                ? _lastEnding
                : (await CheckUnderLockAsync("before-pin", BeforePinBudget, cancellationToken).ConfigureAwait(false)).Ending;
            // Read after the check, since a newer list taken just now may have lifted or added the
            // stop.
            if (!_state.Covers(enrolment)) return false;
            // A pass that took the list has already erased; otherwise the kept stop is acted on here.
            if (reading is not RevocationCheckEnding.Taken) await EraseKeptStopUnderLockAsync(enrolment, cancellationToken).ConfigureAwait(false);
            return true;
        }
        finally { _one.Release(); }
    }

    /// <summary>Acts on a stop that was kept rather than taken — the wait for the queue ran out — once the
    /// pass that is out returns, rather than only when something checks next. Best effort: a stop that
    /// could not be erased is tried again at the next check.</summary>
    private async Task EraseKeptStopWhenFreeAsync(OfflineEnrolmentRecord enrolment)
    {
        try
        {
            // No cancellation token: this runs detached from the sign-in that started it, and must
            // still act after that caller has gone.
            await _one.WaitAsync().ConfigureAwait(false);
            try { await EraseKeptStopUnderLockAsync(enrolment, CancellationToken.None).ConfigureAwait(false); }
            finally { _one.Release(); }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning("The revocation list's kept stop could not be acted on again ({Exception})", ex.GetType().Name);
        }
    }

    /// <summary>Loads the list kept on this computer, once, so a check with the network down still stops
    /// the computer.</summary>

    public async Task LoadKeptAsync(CancellationToken cancellationToken = default)
    {
        // Fast path without the lock; LoadKeptUnderLockAsync checks the flag again under it.
        if (!HasKey || Volatile.Read(ref _loaded) == 1) return;
        await _one.WaitAsync(cancellationToken).ConfigureAwait(false);
        try { await LoadKeptUnderLockAsync(cancellationToken).ConfigureAwait(false); }
        finally { _one.Release(); }
    }

    private async Task<RevocationCheckOutcome> CheckUnderLockAsync(string why, TimeSpan budget, CancellationToken cancellationToken)
    {
        RevocationCheckOutcome result;
        try
        {
            // The kept list is loaded first so an unreachable server still leaves the last
            // verified stop standing.
            await LoadKeptUnderLockAsync(cancellationToken).ConfigureAwait(false);
            result = await FetchAndActAsync(budget, cancellationToken).ConfigureAwait(false);
            _logger?.LogInformation("Revocation list check ({Why}): {Ending}, {Stopped} stopped here, {Erased} erased",
                why, result.Ending, result.Stopped, result.Erased);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("The revocation list check failed ({Exception})", ex.GetType().Name);
            result = RevocationCheckOutcome.Of(RevocationCheckEnding.Unreachable);
        }
        // Stands even when the check threw: a sign-in that queued behind this check takes its answer
        // rather than asking a server that has already been shown to be unreachable.
        _lastEnding = result.Ending;
        // Incremented after _lastEnding is written, so a caller that sees the new count reads the
        // matching ending.
        Interlocked.Increment(ref _fetches);
        return result;
    }

    private async Task LoadKeptUnderLockAsync(CancellationToken cancellationToken)
    {
        if (Volatile.Read(ref _loaded) == 1) return;
        var file = await _store.ReadAsync(cancellationToken).ConfigureAwait(false);
        var read = file is null ? null : RevocationList.ReadSigned(file, _publicKey);
        // Only a list verified against the key on this computer is taken; a damaged or unknown one is
        // read again from the server rather than trusted because it is here.
        if (read is { Verified: true, List: { } list } && (_state.Sequence is not { } known || list.Sequence >= known))
        {
            var enrolments = await _enrolments.ListAsync(cancellationToken).ConfigureAwait(false);
            _state.Take(list, enrolments.Where(e => list.Covers(e.DeviceId, e.TenantId)).Select(e => e.Account));
        }
        // Set even when nothing was taken, so a missing or unverified file is read only once per
        // run.
        Volatile.Write(ref _loaded, 1);
    }

    private async Task EraseKeptStopUnderLockAsync(OfflineEnrolmentRecord enrolment, CancellationToken cancellationToken)
    {
        // _state is read again: the sign-in may have queued while the server was being reached, and a
        // newer list there may have withdrawn the account.
        try { if (_state.Covers(enrolment)) await EraseAsync(enrolment, cancellationToken).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("The revocation list's kept stop could not be acted on again ({Exception})", ex.GetType().Name);
        }
    }

    private async Task<RevocationCheckOutcome> FetchAndActAsync(TimeSpan budget, CancellationToken cancellationToken)
    {
        var fetch = await _client.FetchAsync(budget, cancellationToken).ConfigureAwait(false);
        switch (fetch.Ending)
        {
            case RevocationFetchEnding.NoList:
                return RevocationCheckOutcome.Of(RevocationCheckEnding.NoList);
            case RevocationFetchEnding.Unreachable:
                return RevocationCheckOutcome.Of(RevocationCheckEnding.Unreachable);
        }

        // The server is asked but trusted only once verified against the key on this computer — a
        // forged file changes nothing here, and the decision stays with the last verified list.
        var read = RevocationList.ReadSigned(fetch.File!, _publicKey);
        // An unverified list ends the check without touching state or erasing; the last verified
        // list still decides.
        if (!read.Verified)
        {
            _logger?.LogWarning("A revocation list was refused ({Outcome}); nothing is erased", read.Outcome);
            return RevocationCheckOutcome.Of(RevocationCheckEnding.Refused);
        }
        var list = read.List!;
        // An equal sequence is accepted, so the same list landing again refreshes the erase of
        // anything left unfinished.
        if (_state.Sequence is { } known && list.Sequence < known)
        {
            _logger?.LogWarning("A revocation list older than the one already taken was refused; nothing is erased");
            return RevocationCheckOutcome.Of(RevocationCheckEnding.Older);
        }

        // A list that cannot be written down still stops the accounts: the stop is not the list on disk.
        if (!await _store.WriteAsync(fetch.File!, cancellationToken).ConfigureAwait(false))
            _logger?.LogWarning("The revocation list could not be kept on this computer; it is acted on all the same");

        var enrolments = await _enrolments.ListAsync(cancellationToken).ConfigureAwait(false);
        var covered = enrolments.Where(e => list.Covers(e.DeviceId, e.TenantId)).ToList();
        // The state is taken before erasing, so a stop stands even if every erase below fails.
        _state.Take(list, covered.Select(e => e.Account));

        var erased = 0;
        foreach (var enrolment in covered)
            if (await EraseAsync(enrolment, cancellationToken).ConfigureAwait(false)) erased++;

        return new RevocationCheckOutcome(RevocationCheckEnding.Taken, covered.Count, erased);
    }

    private async Task<bool> EraseAsync(OfflineEnrolmentRecord enrolment, CancellationToken cancellationToken)
    {
        // A sitting open on the account is closed before anything is erased so it is not carried past
        // the end of the right to be offline.
        try { await _sitting.CloseIfOpenAsync(enrolment.Account, cancellationToken).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("The offline sitting could not be closed for the revocation list ({Exception})", ex.GetType().Name);
        }

        var account = new VaultAccount(enrolment.TenantId, enrolment.AccountId);
        // The PIN key is deleted before the copy is erased; a failed copy erase still leaves the
        // copy unable to be unlocked with the PIN.
        var key = await _vault.DeletePinKeyAsync(account, cancellationToken).ConfigureAwait(false);
        var copy = false;
        try { copy = await _eraser.EraseCopyAsync(account, OfflineEraseReason.Barred, cancellationToken).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("The offline copy could not be erased for the revocation list ({Exception})", ex.GetType().Name);
        }
        if (!key.Succeeded || !copy)
            _logger?.LogWarning("The revocation list stops offline access here; the erase did not finish (PIN key deleted: {Key}, copy erased: {Copy}) and runs again at the next check",
                key.Succeeded, copy);

        // True only when both the key and the copy are gone; anything less is retried at the next
        // check because the account stays covered.
        return key.Succeeded && copy;
    }
}
