using System.Collections;
using System.Linq;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.Offline;
using global::Raldalio.Client;
using global::Raldalio.Client.Offline;
using global::Raldalio.Client.Offline.Items;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Updates;

/// <summary>
/// The things Raldalio holds an update off for: drafts not yet saved, forms
/// still open, and work held for the server. Raldalio counts its own queue
/// from its own storage — the same <see cref="HeldWorkCounts"/> the sign-out
/// gate reads.
/// </summary>
public sealed class UpdateHolds : IDisposable
{
    /// <summary>
    /// How long a count of held work may take before it is treated as nothing
    /// waiting.
    /// </summary>
    public static readonly TimeSpan ItemCountLimit = TimeSpan.FromSeconds(3);

    /// <summary>
    /// The configuration key that switches the held-work outbox, and with it
    /// this gate.
    /// </summary>
    public const string OutboxEnabledKey = "Offline:OutboxEnabled";

    private readonly IDraftInventory _drafts;
    private readonly EditorRegistry _editors;
    // The two read one store: the count for this one's own answer, the
    // accounts for the hold that can be noted now and answered later.
    private readonly IHeldWorkCounts _counts;
    private readonly IHeldWorkAccounts _accounts;
    private readonly ISessionStorage _session;
    private readonly IUpdateService _updates;
    private readonly TimeProvider _time;
    private readonly ILogger? _logger;
    private readonly TimeSpan _itemCountLimit;
    private int _started;
    private UpdateHold _lastHold = UpdateHold.None;

    /// <param name="time">The clock the wait is measured against; absent, the system clock.</param>
    /// <param name="itemCountLimit">
    /// How long a count may take; absent, <see cref="ItemCountLimit"/>.
    /// </param>
    public UpdateHolds(
        IDraftInventory drafts,
        EditorRegistry editors,
        IHeldWorkCounts counts,
        IHeldWorkAccounts accounts,
        ISessionStorage session,
        IUpdateService updates,
        IConfiguration? configuration = null,
        TimeProvider? time = null,
        ILogger<UpdateHolds>? logger = null,
        TimeSpan? itemCountLimit = null)
    {
        _drafts = drafts;
        _editors = editors;
        _counts = counts;
        _accounts = accounts;
        _session = session;
        _updates = updates;
        _time = time ?? TimeProvider.System;
        _logger = logger;
        _itemCountLimit = itemCountLimit ?? ItemCountLimit;
        // Read through the same switch as the data provider's outbox; without
        // configuration the gate is off.
        ItemWaitOn = configuration is not null && HeldWorkSettings.OutboxEnabled(configuration);
    }

    /// <summary>
    /// Whether Raldalio counts what is waiting to be sent. When this is off the
    /// gate is off entirely — no number, and no hold on an update.
    /// </summary>
    public bool ItemWaitOn { get; }

    /// <summary>
    /// The current instant, in UTC, as the gate reads it.
    /// </summary>
    public DateTime NowUtc => _time.GetUtcNow().UtcDateTime;

    /// <summary>
    /// Starts noting the account that signs in, so that its held work is
    /// counted even before anyone checks a hold.
    /// </summary>
    public void Start()
    {
        // Exchange makes a second Start a no-op, so the session handler is attached once; with the
        // gate off it is never attached and Dispose has nothing to detach.
        if (!ItemWaitOn || Interlocked.Exchange(ref _started, 1) != 0) return;
        _session.SessionChanged += OnSessionChanged;
        OnSessionChanged();
    }

    public void Dispose()
    {
        // Only a started gate attached the handler, so only then is it removed.
        if (Volatile.Read(in _started) != 0) _session.SessionChanged -= OnSessionChanged;
    }

    private void OnSessionChanged()
    {
        // A sign-out leaves the last account in force until somebody signs in again.
        if (OfflineAccount.Of(_session) is { } account) _ = NoteAsync(account);
    }

    /// <summary>
    /// Runs fire-and-forget from the session event, so every failure has to end here rather than go
    /// unobserved.
    /// </summary>
    private async Task NoteAsync(OfflineAccount account)
    {
        try
        {
            // A SessionChanged listener has nowhere to throw to, so a failure
            // is only logged.
            if (!await _accounts.NoteAsync(account, default).ConfigureAwait(false))
                _logger?.LogInformation("The account that signed in could not be noted for the update gate");
        }
        catch (Exception ex)
        {
            _logger?.LogInformation("Noting the account for the update gate failed ({Exception})", ex.GetType().Name);
        }
    }

    /// <summary>
    /// What is waiting in <em>every</em> account's file, bounded by the count limit.
    /// </summary>
    public Task<int> ItemsWaitingInTimeAsync()
        => InTimeAsync(ItemsWaitingAsync);

    /// <summary>
    /// What is waiting for the account <em>in force</em>, bounded by the count limit.
    /// </summary>
    public Task<int> SignedInItemsWaitingInTimeAsync()
        => InTimeAsync(SignedInItemsWaitingAsync);

    /// <summary>
    /// Bounds a count to the count limit; a count that runs out of time reads
    /// as nothing waiting.
    /// </summary>
    private async Task<int> InTimeAsync(Func<CancellationToken, Task<int>> count)
    {
        if (!ItemWaitOn) return 0;
        using CancellationTokenSource limit = new(_itemCountLimit);
        try
        {
            // WaitAsync bounds even a count that ignores its token, so the caller gets an answer
            // within the limit either way.
            return await count(limit.Token).WaitAsync(limit.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // A hung count must not wedge the gate.
            _logger?.LogInformation("Held work was not counted in time; nothing holds the update for it");
            // Zero here means the update is not held for held work; drafts and open forms still
            // hold it on their own.
            return 0;
        }
    }

    /// <summary>
    /// What is waiting across every noted account and the signed-in one — a
    /// counting failure counted as nothing waiting.
    /// </summary>
    public async Task<int> ItemsWaitingAsync(CancellationToken cancellationToken = default)
    {
        if (!ItemWaitOn) return 0;

        // A set, so the signed-in account that was also noted is counted once, not twice.
        HashSet<OfflineAccount> accounts = new();
        try
        {
            // Incomplete accounts are skipped; a listing that fails still leaves the signed-in
            // account to count.
            foreach (OfflineAccount account in await _accounts.ListAsync(cancellationToken).ConfigureAwait(false))
                if (account.IsComplete) accounts.Add(account);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogInformation("The accounts with held work could not be listed ({Exception})", ex.GetType().Name);
        }
        // And the account the client holds, even if it has never been noted.
        if (OfflineAccount.Of(_session) is { } session) accounts.Add(session);
        // Cancellation is not caught here or in CountAsync, so a cancelled count reaches the
        // caller rather than reading as zero.
        return await CountAsync(accounts, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// What is waiting in the signed-in account's own file only; nothing when
    /// the client holds no account.
    /// </summary>
    public async Task<int> SignedInItemsWaitingAsync(CancellationToken cancellationToken = default)
    {
        if (!ItemWaitOn || OfflineAccount.Of(_session) is not { } account) return 0;
        return await CountAsync(new[] { account }, cancellationToken).ConfigureAwait(false);
    }

    private async Task<int> CountAsync(IEnumerable<OfflineAccount> accounts, CancellationToken cancellationToken)
    {
        int waiting = 0;
        foreach (OfflineAccount account in accounts)
        {
            try
            {
                // Only what can still be sent counts.
                HeldWorkCounts counts = await _counts.CountsAsync(account, cancellationToken).ConfigureAwait(false);
                // Negative counts are clamped, so one odd file cannot cancel another account's
                // waiting work.
                waiting += Math.Max(0, counts.CanStillSend);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                // A failing account adds nothing but the others are still counted, so the total
                // can fall short but never throws.
                _logger?.LogInformation("An account's held work could not be counted ({Exception})", ex.GetType().Name);
            }
        }
        return waiting;
    }

    /// <summary>
    /// Clears the kept start of the wait for held work, if one is kept.
    /// </summary>
    public void ForgetItemWait()
    {
        try
        {
            // Skips the write when nothing is kept, so an idle gate does not touch the update
            // service's store.
            if (_updates.HeldWorkWaitSinceUtc.HasValue)
            {
                _updates.RecordHeldWorkWait(null);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogInformation("The wait for held work could not be forgotten ({Exception})", ex.GetType().Name);
        }
    }

    /// <summary>
    /// What Raldalio would hold the update back for, with a fixed answer for
    /// <paramref name="required"/>. <paramref name="itemsWaiting"/> is the count
    /// the caller read; left absent this reads it.
    /// </summary>
    public Task<UpdateHold> CheckAsync(
        bool required,
        int? itemsWaiting = null,
        CancellationToken cancellationToken = default)
        => CheckAsync(() => Task.FromResult(required), itemsWaiting, cancellationToken);

    /// <summary>
    /// The judgement. <paramref name="required"/> is asked only when something is
    /// waiting and no draft or form holds the update. While work is waiting the
    /// start of the wait is kept; once nothing is waiting it is forgotten.
    /// </summary>
    /// <param name="itemsOfEveryAccount">
    /// Whether a supplied count covers every account's file, and so whether a
    /// zero may forget the kept wait. A caller that counts one account passes
    /// <c>false</c>.
    /// </param>
    public async Task<UpdateHold> CheckAsync(
        Func<Task<bool>> required,
        int? itemsWaiting = null,
        CancellationToken cancellationToken = default,
        bool itemsOfEveryAccount = true)
    {
        ArgumentNullException.ThrowIfNull(required);

        // Forms are counted before the draft flush; WithFormsOpenNow recounts them afterwards for
        // callers that need the later figure.
        int open = _editors.Unkept().Count;
        int unconfirmed;
        try
        {
            // A held save counts as unconfirmed, and a flush is the only thing
            // that moves it.
            await _drafts.FlushAsync(cancellationToken).ConfigureAwait(false);
            unconfirmed = _drafts.Current.Count(d => d.State != DraftSaveState.Saved);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("Held drafts could not be read before an update ({Exception})", ex.GetType().Name);
            // Treating an unreadable draft list as one unsaved draft holds the update rather than
            // risk losing work.
            unconfirmed = 1; // unknown counts as unconfirmed — hold quietly
        }

        // A supplied count is trusted as given, only clamped at zero; with the gate off held work
        // never counts.
        int items = ItemWaitOn ? Math.Max(0, itemsWaiting ?? await ItemsWaitingAsync(cancellationToken).ConfigureAwait(false)) : 0;

        // The kept start of the wait.
        DateTime? since = _updates.HeldWorkWaitSinceUtc;
        // required is asked only when held work alone would hold the update; when it answers true
        // the wait is neither started nor kept.
        bool blocked = unconfirmed == 0 && open == 0 && items > 0
            && await required().ConfigureAwait(false);
        DateTime now = NowUtc;

        try
        {
            // The wait starts only when held work is the sole hold, so time spent behind drafts or
            // forms does not run the clock.
            if (items > 0 && unconfirmed == 0 && open == 0 && !blocked)
            {
                // A kept start ahead of this clock is treated as never kept.
                if (since is null || since > now)
                {
                    // Example: a kept start one hour ahead of now is replaced by now, so the wait
                    // restarts at zero instead of reading negative.
                    since = now;
                    _updates.RecordHeldWorkWait(now);
                }
            }
            else if (items == 0 && since.HasValue && itemsOfEveryAccount)
            {
                // Forgotten only when the count covered every account's file.
                _updates.RecordHeldWorkWait(null);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogInformation("The start of the wait for held work could not be kept ({Exception})", ex.GetType().Name);
        }

        // A failure to keep the start does not change the answer: since still carries the value
        // computed above.
        return UpdateHoldRules.Decide(unconfirmed, open, items, blocked, since, now);
    }

    /// <summary>The hold last remembered.</summary>
    public UpdateHold LastHold => Volatile.Read(in _lastHold);

    /// <summary>Raised when a different hold is remembered.</summary>
    public event Action? LastHoldChanged;

    /// <summary>
    /// Keeps a hold for <see cref="LastHold"/>; a listener that fails is logged
    /// and does not stop the others.
    /// </summary>
    public void Remember(UpdateHold hold)
    {
        ArgumentNullException.ThrowIfNull(hold);
        // Exchange compares by reference, so an equal but distinct hold still raises the event;
        // the same instance does not.
        if (Interlocked.Exchange(ref _lastHold, hold) == hold || LastHoldChanged is not { } changed) return;
        // Each listener is called on its own so one that throws cannot stop the rest.
        foreach (Action listener in changed.GetInvocationList().Cast<Action>())
        {
            try
            {
                listener();
            }
            catch (Exception ex)
            {
                _logger?.LogInformation("A listener to the update's hold failed ({Exception})", ex.GetType().Name);
            }
        }
    }

    /// <summary>
    /// The download's hold: what the signed-in account has waiting, unless
    /// <paramref name="required"/> answers true. An answer that cannot be read
    /// counts as false.
    /// </summary>
    public async Task<UpdateHold> DownloadHoldAsync(Func<Task<bool>> required)
    {
        ArgumentNullException.ThrowIfNull(required);
        // Drafts and forms are passed as zero below, so this hold rests on the signed-in account's
        // held work alone.
        if (!ItemWaitOn) return UpdateHold.None;
        int items = await SignedInItemsWaitingInTimeAsync().ConfigureAwait(false);
        if (items <= 0) return UpdateHold.None;

        bool blocked;
        try
        {
            blocked = await required().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogInformation("The server's minimum could not be read before a download ({Exception})", ex.GetType().Name);
            // An unreadable minimum counts as not required, so the download stays held for the
            // waiting work.
            blocked = false;
        }
        if (blocked) return UpdateHold.None;

        DateTime now = NowUtc;
        // The kept start; one ahead of this clock is replaced.
        DateTime? since = _updates.HeldWorkWaitSinceUtc;
        if (since is null || since > now)
        {
            since = now;
            try
            {
                _updates.RecordHeldWorkWait(now);
            }
            catch (Exception ex)
            {
                _logger?.LogInformation("The start of the wait for held work could not be kept ({Exception})", ex.GetType().Name);
            }
        }

        return UpdateHoldRules.Decide(0, 0, items, false, since, now);
    }

    /// <summary>
    /// The judgement a <b>sign-out</b> waits for: <see cref="CheckAsync(Func{Task{bool}}, int?, CancellationToken, bool)"/>
    /// on the signed-in account's count, then <see cref="WithFormsOpenNow"/>.
    /// </summary>
    public async Task<UpdateHold> BeforeSignOutForUpdateAsync(Func<Task<bool>> required)
    {
        ArgumentNullException.ThrowIfNull(required);
        if (!ItemWaitOn) return UpdateHold.None;
        // Unlike the full check, only the signed-in account is counted, so itemsOfEveryAccount is
        // false and a zero cannot forget another account's wait.
        int items = await SignedInItemsWaitingInTimeAsync();
        if (items <= 0) return UpdateHold.None;
        UpdateHold hold = await CheckAsync(required, items, default, false);
        return WithFormsOpenNow(hold);
    }

    /// <summary>
    /// Recounts the open forms after the judgement: any hold but these two
    /// becomes an open-forms hold while forms are open.
    /// </summary>
    public UpdateHold WithFormsOpenNow(UpdateHold hold)
    {
        ArgumentNullException.ThrowIfNull(hold);
        // Checking and Decline pass through unchanged; any other hold, None included, becomes
        // OpenForms while a form is open.
        if (hold.Reason is UpdateHoldReason.Checking or UpdateHoldReason.Decline) return hold;
        int open = _editors.Unkept().Count;
        if (open <= 0) return hold;
        return new UpdateHold(UpdateHoldReason.OpenForms, open, null);
    }
}
