using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The PIN: setting it, and using it to unlock the sign-in copy.
/// </summary>
/// <remarks>
/// <para>
/// Every try is counted before the PIN is checked. A wrong PIN may pause the next try, as the
/// policy says. Once the count reaches the policy's limit, the PIN key and the offline copy on this
/// computer are erased; changes waiting to send are kept. If the erase does not finish, it runs
/// again on the next try.
/// </para>
/// <para>
/// The count is kept per account in a store and in memory, so a store that loses a write does not
/// loosen the count within one run.
/// </para>
/// </remarks>
public sealed class OfflinePin
{
    private readonly IKeyVault _vault;
    private readonly IPinTryStore _store;
    private readonly IOfflineCopyEraser _eraser;
    private readonly TimeProvider _clock;
    /// <summary>
    /// Optional: when null, nothing is logged, including failed count writes and unfinished erases.
    /// </summary>
    private readonly Microsoft.Extensions.Logging.ILogger<OfflinePin>? _logger;

    // One PIN action at a time: two tries at a time could miss each other's count.
    private readonly SemaphoreSlim _oneAtATime = new(1, 1);

    // Per account, the most this run knows — so a store that loses a write still counts within the run.
    private readonly Dictionary<VaultAccount, PinTryRecord> _remembered = new();

    public OfflinePin(IKeyVault vault, IPinTryStore store, IOfflineCopyEraser eraser,
        PinTryPolicy? policy = null, TimeProvider? clock = null,
        Microsoft.Extensions.Logging.ILogger<OfflinePin>? logger = null)
    {
        _vault = vault;
        _store = store;
        _eraser = eraser;
        // With no policy given, the default policy is used.
        Policy = policy ?? PinTryPolicy.PausesThenEraseAtTen;
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
    }

    public PinTryPolicy Policy { get; }

    /// <summary>
    /// How many tries are left, and whether a pause is running — for the sign-in screen, before the
    /// try.
    /// </summary>
    public PinTryStatus Status(VaultAccount account)
    {
        // Read without the semaphore, so it may show the count just before a try that is running.
        PinTryState state = Current(account);
        DateTimeOffset now = _clock.GetUtcNow();
        int left = TriesLeft(state);
        // A pause whose end has passed is ignored, so no clearing write is needed when it runs
        // out.
        if (state.PausedUntil is DateTimeOffset until && until > now)
            return new PinTryStatus(left, until, OfflineSignInWording.AppPaused(left, until, now));

        return new PinTryStatus(left, null, OfflineSignInWording.BeforeTry(left));
    }

    /// <summary>
    /// Creates the account's PIN key for the chosen PIN, if both the hardware and the rules allow
    /// it — every refusal comes with one sentence to show.
    /// </summary>
    public async Task<PinSetOutcome> SetAsync(VaultAccount account, PinSecret pin, PinSecret repeated,
        PinHolderFacts holder, CancellationToken cancellationToken = default)
    {
        await _oneAtATime.WaitAsync(cancellationToken);
        try
        {
            if (!pin.SameAs(repeated))
                return new PinSetOutcome(PinSetKind.Mismatch, "The two PINs do not match.");

            var verdict = PinRules.Check(pin, holder);
            if (!verdict.Allowed)
                return new PinSetOutcome(PinSetKind.Refused, verdict.Sentence, Refusal: verdict.Refusal);

            // The PIN is checked for match and rules before the vault is asked, so a refused PIN
            // never creates a key.
            VaultResult<byte[]> created = await _vault.CreatePinKeyAsync(account, pin, cancellationToken);
            if (!created.Succeeded)
            {
                string sentence = created.Error == VaultError.NoTpm
                    ? "This computer's security chip cannot be used, so offline sign-in is not available here."
                    : "The PIN could not be set. Try again.";
                return new PinSetOutcome(PinSetKind.Failed, sentence, Error: created.Error);
            }

            // Setting a PIN clears any earlier wrong count and pause for the account.
            Record(account, PinTryState.Fresh); // a new key is a fresh start
            return new PinSetOutcome(PinSetKind.Made, "", created.Value);
        }
        finally
        {
            _oneAtATime.Release();
        }
    }

    /// <summary>
    /// Opens the copy's key ring with the PIN. The try is counted first; pausing and erasing happen
    /// here as the policy says. A try whose check could not finish is taken back, unless the PIN was
    /// already accepted.
    /// </summary>
    public async Task<UnlockOutcome> UnlockAsync(VaultAccount account, byte[] ringFile, SealingContext ring,
        PinSecret pin, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(ringFile);
        ArgumentNullException.ThrowIfNull(ring);
        ArgumentNullException.ThrowIfNull(pin);
        // Refuses a key ring from another tenant or account, so one account's count cannot be
        // spent opening another's copy.
        if (ring.TenantId != account.TenantId || ring.AccountId != account.AccountId)
            throw new ArgumentException("The key ring belongs to another enrolment.", nameof(ring));

        // One action at a time: two guesses must not count each other away.
        await _oneAtATime.WaitAsync(cancellationToken);
        try
        {
            DateTimeOffset now = _clock.GetUtcNow();
            PinTryState state = Current(account);

            // Checked before the pause: an erase that did not finish runs again on any try,
            // without the PIN being checked and even while paused.
            if (state.ConsecutiveWrong >= Policy.EraseAt)
                return await EraseAsync(account, pinRefused: false, cancellationToken);

            if (state.PausedUntil is DateTimeOffset until && until > now)
                return UnlockOutcome.Of(UnlockKind.PausedByApp,
                    OfflineSignInWording.AppPaused(TriesLeft(state), until, now), TriesLeft(state), until);

            // The try is counted before the PIN is checked, so breaking off the check cannot save a guess.
            PinTryState counted = new(state.ConsecutiveWrong + 1, null);
            Record(account, counted);
            VaultKeyUnwrapper? pinKey = null;
            SealResult<KeyRingOpened>? opened = null;
            VaultResult? refusal;
            try
            {
                VaultResult<VaultKeyUnwrapper> made = await VaultKeyUnwrapper.CreateAsync(_vault, account, pin, cancellationToken);
                // A null key means the vault refused or failed; that refusal is kept to choose the
                // sentence below.
                pinKey = made.Value;
                if (pinKey is null)
                {
                    refusal = made;
                }
                else
                {
                    // The key ring is opened off the caller's thread.
                    opened = await Task.Run(() => KeyRing.Open(ringFile, ring, pinKey), cancellationToken);
                    // The unwrapper may record a chip refusal while opening; it decides the
                    // outcome when the failure is the key's, not the copy's.
                    refusal = pinKey.LastRefusal;
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled check is taken back, so cancelling neither spends nor saves a try,
                // unless the PIN was already accepted.
                Record(account, TakenBack(state, pinKey));
                throw;
            }
            catch (Exception ex)
            {
                _logger?.LogWarning(ex, "The PIN check failed unexpectedly");

                PinTryState taken = TakenBack(state, pinKey);
                Record(account, taken);
                // An unexpected failure is reported, not thrown, and the try is taken back like a
                // cancellation.
                return UnlockOutcome.Of(UnlockKind.Failed, CouldNotFinish(pinKey), TriesLeft(taken));
            }

            if (opened is { Succeeded: true })
            {
                Record(account, PinTryState.Fresh);
                // Tries left is the full limit, matching the fresh count just recorded.
                return UnlockOutcome.Unlocked(opened.Value, Policy.EraseAt);
            }

            if (opened?.Failure == SealFailure.AuthenticationFailed)
            {
                // An authentic try with the wrong PIN: it stays counted.
                if (counted.ConsecutiveWrong >= Policy.EraseAt)
                    return await EraseAsync(account, pinRefused: true, cancellationToken);

                TimeSpan? pause = Policy.PauseAfter(counted.ConsecutiveWrong);
                // With a pause of 30 seconds after this count, the next try is allowed at now + 30
                // s.
                PinTryState next = counted with { PausedUntil = pause is { } length ? now + length : null };
                Record(account, next);

                return UnlockOutcome.Of(UnlockKind.WrongPin,
                    OfflineSignInWording.WrongPin(TriesLeft(next), next.PausedUntil, now),
                    TriesLeft(next), next.PausedUntil);
            }

            // Every other failure does not count against the PIN: the try is taken back, or the
            // count starts fresh once the PIN was accepted.
            PinTryState restored = TakenBack(state, pinKey);
            Record(account, restored);

            // A failure of the PIN key itself is answered with the vault's refusal; every other failure is the copy's.
            if (opened?.Failure is SealFailure failure
                && failure is not (SealFailure.KeyUnwrapRefused or SealFailure.KeyUnwrapUnavailable or SealFailure.KeyUnwrapFailed))
                return UnlockOutcome.NotOpened(failure, TriesLeft(restored));

            return NotCounted(refusal, TriesLeft(restored), now, CouldNotFinish(pinKey));
        }
        finally
        {
            _oneAtATime.Release();
        }
    }

    /// <summary>A try whose check could not finish is taken back; once the PIN was accepted the count starts fresh.</summary>
    private static PinTryState TakenBack(PinTryState before, VaultKeyUnwrapper? pinKeyUsed)
        => pinKeyUsed is { PinAccepted: true } ? PinTryState.Fresh : before;

    /// <summary>The sentence for a check that could not finish, depending on whether the PIN was accepted.</summary>
    private static string CouldNotFinish(VaultKeyUnwrapper? pinKeyUsed)
        => pinKeyUsed is { PinAccepted: true }
            ? "The PIN is right, but the offline copy could not be opened just now. Try again."
            : "The PIN could not be checked. Try again.";

    /// <summary>The outcome of a try that does not count against the PIN, from the vault's refusal.</summary>
    private static UnlockOutcome NotCounted(VaultResult? result, int triesLeft, DateTimeOffset now, string failed)
        => result?.Error switch
        {
            VaultError.TpmLockout => UnlockOutcome.Of(UnlockKind.PausedByChip,
                OfflineSignInWording.ChipPaused(result!.RetryAt, now), triesLeft, result!.RetryAt),
            VaultError.KeyMissing => UnlockOutcome.Of(UnlockKind.NotSetUp,
                "Offline sign-in is not set up on this computer. Sign in online to set a PIN.", triesLeft),
            VaultError.NoTpm => UnlockOutcome.Of(UnlockKind.NoTpm,
                "This computer's security chip cannot be used, so offline sign-in is not available here.", triesLeft),
            _ => UnlockOutcome.Of(UnlockKind.Failed, failed, triesLeft),
        };

    /// <summary>
    /// Too many wrong tries: the PIN key goes, then the copy itself. Changes waiting to send are kept.
    /// </summary>
    private async Task<UnlockOutcome> EraseAsync(VaultAccount account, bool pinRefused, CancellationToken cancellationToken)
    {
        // The PIN key goes first, so that even if erasing the copy fails, the PIN can no longer
        // open it.
        VaultResult key = await _vault.DeletePinKeyAsync(account, cancellationToken);
        bool copy = false;
        // An erase failure is logged and treated as unfinished; cancellation is still thrown, and
        // the count stays as it was.
        try { copy = await _eraser.EraseCopyAsync(account, OfflineEraseReason.WrongPins, cancellationToken); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning(ex, "Could not erase the offline copy after too many wrong PINs");
        }

        // The count starts fresh only when both the key and the copy are gone.
        if (key.Succeeded && copy)
        {
            Record(account, PinTryState.Fresh);
            return UnlockOutcome.Of(UnlockKind.Erased,
                pinRefused
                    ? "That PIN is not right. The offline copy has been removed from this computer. "
                      + "Changes waiting to send are kept. Sign in online to set a new PIN."
                    : "Too many PIN tries in a row were counted, so the offline copy has been removed from this "
                      + "computer. Changes waiting to send are kept. Sign in online to set a new PIN.", 0);
        }

        _logger?.LogWarning("The erase after too many wrong PINs did not finish ({KeyError}, copy erased: {Copy}); it runs again on the next try",
            key.Error, copy);

        // Pinning the count at the limit makes every later try retry the erase before anything
        // else.
        Record(account, new PinTryState(Policy.EraseAt, null)); // and again the next time someone tries
        return UnlockOutcome.Of(UnlockKind.EraseUnfinished,
            pinRefused
                ? "That PIN is not right. Offline sign-in has stopped on this computer. Changes waiting to send "
                  + "are kept. Sign in online to set a new PIN."
                : "Too many PIN tries in a row were counted, so offline sign-in has stopped on this computer. "
                  + "Changes waiting to send are kept. Sign in online to set a new PIN.", 0);
    }

    /// <summary>What is left before erasing happens.</summary>
    private int TriesLeft(PinTryState state) => Math.Max(0, Policy.EraseAt - state.ConsecutiveWrong);

    /// <summary>
    /// The state to count from: the store's record, or what this run counted when that is newer —
    /// a failed write must not loosen the count within one run.
    /// </summary>
    private PinTryState Current(VaultAccount account)
    {
        // Lock on the dictionary, since Status reads it outside the semaphore.
        lock (_remembered) return Latest(account).State;
    }

    /// <summary>The record that follows, remembered so a failed write cannot loosen the count.</summary>
    private void Record(VaultAccount account, PinTryState state)
    {
        lock (_remembered)
        {
            // Next builds on the latest record, so the sequence keeps rising even when the store
            // missed earlier writes.
            PinTryRecord next = Latest(account).Next(state);
            _remembered[account] = next;
            // A failed write is only logged: the remembered record keeps the count for this run.
            if (!_store.Write(account, next))
            {
                _logger?.LogWarning("The wrong-PIN count could not be written to the disk. "
                    + "This run keeps the new count; after a restart the count is the one last written");
            }
        }
    }

    /// <summary>The later of the store's record and what this run counted — the count never falls back.</summary>
    private PinTryRecord Latest(VaultAccount account)
    {
        PinTryRecord fromDisk = _store.Read(account);
        // The store wins only with a higher sequence; an equal or lower one means a lost or stale
        // write, and memory is kept.
        if (_remembered.TryGetValue(account, out PinTryRecord remembered) && fromDisk.Sequence <= remembered.Sequence)
            return remembered;
        // Adopting the store's record keeps later sequences above it.
        _remembered[account] = fromDisk; // a restart, or a newer count was written elsewhere
        return fromDisk;
    }
}
