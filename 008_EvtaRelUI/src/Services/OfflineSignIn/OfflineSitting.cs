using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// A <see cref="IOfflineSitting"/>: the offline sitting on screen. It opens the copy with a PIN,
/// locks it when idle or when the operating system locks, asks the server on a jittered cadence
/// whether the device may go on, and closes the sitting.
/// </summary>
public sealed partial class OfflineSitting : IOfflineSitting, IDisposable
{
    /// <summary>How often the close checks run.</summary>
    public static readonly TimeSpan TickEvery = TimeSpan.FromSeconds(5);

    /// <summary>
    /// The least time between two checks started by network changes.
    /// </summary>
    public static readonly TimeSpan NetworkSettle = TimeSpan.FromSeconds(5);

    /// <summary>
    /// How long after the sitting closes before the windows may be recorded again.
    /// </summary>
    public static readonly TimeSpan CaptureLiftAfter = TimeSpan.FromSeconds(2);

    /// <summary>
    /// The seal failures under which the key ring is set aside rather than tried again: a
    /// retry cannot change any of them.
    /// </summary>
    private static readonly HashSet<SealFailure> NeverOpens =
    [
        SealFailure.ChallengeMalformed,
        SealFailure.WrapAuthentication,
        SealFailure.RingAuthentication,
        SealFailure.UnknownKeyVersion,
        SealFailure.SecretSealMalformed,
    ];

    private readonly OfflineSittingChecks _checks;
    private readonly OfflinePin _pin;
    private readonly ICopyStore _copies;
    private readonly IOfflineFiles _files;
    private readonly DeviceCheckClient _deviceChecks;
    private readonly OfflineCopyHousekeeping _housekeeping;
    private readonly ISittingLockSignals _signals;
    private readonly ISittingCaptureGuard _capture;
    private readonly IOfflineNavigationSnapshots _snapshots;
    private readonly IWindowsNetwork _network;
    private readonly ISessionStorage _session;
    private readonly IHeldSessionEnd _heldSession;
    private readonly TimeProvider _clock;
    private readonly Func<double> _random;
    private readonly ILogger<OfflineSitting>? _logger;

    private readonly object _gate = new();
    private readonly SemaphoreSlim _opening = new(1, 1);
    private readonly SemaphoreSlim _captureCalls = new(1, 1);
    private int _captureEpoch;
    private volatile OfflineSittingPhase _phase;
    // guarded by _gate from here:
    private OfflineAccount? _account;
    private OfflineEnrolmentRecord? _enrolment;
    private IOpenedCopy? _copy;
    private CopyAsOf? _asOf;
    private CopyMeta? _meta;
    private DateTime? _usableUntil;
    private DateTime? _closesAt;
    private SittingCloseReason? _lastCloseReason;
    private TimeSpan _idleLimit = SittingRules.IdleLimit();
    private long _lastActivity;
    private long? _firstAnswerAt;
    private long? _returnOfferedAt;
    private long? _lastNetworkCheck;
    private int _lockEpoch;
    private int _closeEpoch;
    private bool _listening;
    private bool _lockSignalsOn;
    private ITimer? _tick;
    private ITimer? _checkTimer;
    private Task? _check;
    private bool _disposed;

    /// <summary>
    /// The component that creates an offline sitting.
    /// </summary>
    /// <param name="checks">The <see cref="OfflineSittingChecks"/> the PIN passes first.</param>
    /// <param name="pin">The <see cref="OfflinePin"/> that opens the key ring.</param>
    /// <param name="copies">The <see cref="ICopyStore"/> holding the ring the PIN opens.</param>
    /// <param name="files">The <see cref="IOfflineFiles"/>, which sets aside a ring that will never open.</param>
    /// <param name="deviceChecks">The holder of the device-check calls, asked on the sitting's cadence.</param>
    /// <param name="housekeeping">The clean-up pass run at signing in and after a sitting closes.</param>
    /// <param name="signals">The operating system's own statement that the screen locked.</param>
    /// <param name="capture">The window's recorded-screen protection.</param>
    /// <param name="snapshots">Where the page's place is copied when the sitting locks.</param>
    /// <param name="network">The connectivity observer.</param>
    /// <param name="session">The <see cref="ISessionStorage"/>; a session arriving while a copy is open closes the sitting.</param>
    /// <param name="clock">The time source.</param>
    /// <param name="random">The jitter source.</param>
    /// <param name="logger">A diagnostic sink.</param>
    /// <param name="heldSession">The session held apart at signing in, ended before an offline open at sign-in.</param>
    public OfflineSitting(
        OfflineSittingChecks checks, OfflinePin pin, ICopyStore copies, IOfflineFiles files,
        DeviceCheckClient deviceChecks, OfflineCopyHousekeeping housekeeping,
        ISittingLockSignals signals, ISittingCaptureGuard capture,
        IOfflineNavigationSnapshots snapshots, IWindowsNetwork network, ISessionStorage session,
        TimeProvider? clock = null, Func<double>? random = null,
        ILogger<OfflineSitting>? logger = null, IHeldSessionEnd? heldSession = null)
    {
        // Every dependency but the clock, the jitter source, the logger and the held-session end
        // is required; those have defaults below.
        _checks = checks ?? throw new ArgumentNullException(nameof(checks));
        _pin = pin ?? throw new ArgumentNullException(nameof(pin));
        _copies = copies ?? throw new ArgumentNullException(nameof(copies));
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _deviceChecks = deviceChecks ?? throw new ArgumentNullException(nameof(deviceChecks));
        _housekeeping = housekeeping ?? throw new ArgumentNullException(nameof(housekeeping));
        _signals = signals ?? throw new ArgumentNullException(nameof(signals));
        _capture = capture ?? throw new ArgumentNullException(nameof(capture));
        _snapshots = snapshots ?? throw new ArgumentNullException(nameof(snapshots));
        _network = network ?? throw new ArgumentNullException(nameof(network));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        // Without an explicit holder, ending the held session goes through the session storage
        // itself.
        _heldSession = heldSession ?? new LogoutHeldSession(session);
        _clock = clock ?? TimeProvider.System;
        _random = random ?? Random.Shared.NextDouble;
        _logger = logger;
    }

    /// <inheritdoc />
    public OfflineSittingPhase Phase => _phase;

    /// <inheritdoc />
    public IOpenedCopy? Copy
    {
        get
        {
            lock (_gate)
            {
                // The copy is handed out only while it is open or returning online; a locked
                // sitting reports null even while the account is still known.
                return _phase == OfflineSittingPhase.Unlocked || _phase == OfflineSittingPhase.Closing
                    ? _copy : null;
            }
        }
    }

    /// <inheritdoc />
    public CopyAsOf? AsOf { get { lock (_gate) { return _asOf; } } }

    /// <inheritdoc />
    public DateTime? UsableUntilUtc { get { lock (_gate) { return _usableUntil; } } }

    /// <inheritdoc />
    public DateTime? ClosesAtUtc { get { lock (_gate) { return _closesAt; } } }

    /// <inheritdoc />
    public event Action? Changed;

    /// <inheritdoc />
    public OfflineAccount? Account { get { lock (_gate) { return _account; } } }

    /// <inheritdoc />
    public SittingCloseReason? LastCloseReason { get { lock (_gate) { return _lastCloseReason; } } }

    /// <inheritdoc />
    public TimeSpan IdleLimit { get { lock (_gate) { return _idleLimit; } } }

    /// <inheritdoc />
    public bool HoldsProbes => _phase != OfflineSittingPhase.None;

    /// <inheritdoc />
    public bool Opening => _opening.CurrentCount == 0;

    /// <inheritdoc />
    public Task? CheckInFlight { get; private set; }

    /// <summary>The pending lift of the recorded-screen protection, if any.</summary>
    public Task? CaptureLiftInFlight { get; private set; }

    /// <inheritdoc />
    public async Task<SittingOpenOutcome> OpenAsync(
        OfflineAccount account, PinSecret pin, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(pin);
        // A full session beats every offline state: an offline copy must not open beside a live one.
        if (_session.SessionId is not null)
        {
            return SessionHeldOutcome();
        }

        // A zero timeout makes this a try-enter: a second open returns at once with AlreadyOpening
        // instead of queueing behind the first.
        if (!await _opening.WaitAsync(0, cancellationToken).ConfigureAwait(false))
        {
            return new SittingOpenOutcome(SittingOpenEnding.Refused, "The offline copy is already being opened.",
                SittingRefusal.AlreadyOpening);
        }

        var signalsStartedHere = false;
        try
        {
            bool reEntry;
            int epoch;
            int closeEpoch;
            OfflineSittingPhase startPhase;
            lock (_gate)
            {
                ObjectDisposedException.ThrowIf(_disposed, this);
                startPhase = _phase;
                switch (_phase)
                {
                    case OfflineSittingPhase.None:
                        reEntry = false;
                        break;
                    case OfflineSittingPhase.Locked:
                        // A locked sitting can only be re-entered by its own account; any other
                        // account is refused as not enrolled here.
                        if (_account == account)
                        {
                            reEntry = true;
                            break;
                        }

                        return new SittingOpenOutcome(SittingOpenEnding.Refused,
                            "Offline sign-in is not set up on this computer. Sign in online to set a PIN.",
                            SittingRefusal.NotEnrolled);
                    case OfflineSittingPhase.Unlocked:
                    case OfflineSittingPhase.Closing:
                        // An open that is already running for the same account counts as opened,
                        // so a repeated call does nothing.
                        return _account == account
                            ? new SittingOpenOutcome(SittingOpenEnding.Opened, string.Empty, SittingRefusal.None)
                            : new SittingOpenOutcome(SittingOpenEnding.Refused,
                                "The offline copy is already being opened.", SittingRefusal.AlreadyOpening);
                    default:
                        return new SittingOpenOutcome(SittingOpenEnding.Refused,
                            "The offline copy is already being opened.", SittingRefusal.AlreadyOpening);
                }
                // The two epochs are read in the same lock in which the phase was read, so a
                // lock or close that happens during the open can be noticed afterwards.
                epoch = _lockEpoch;
                closeEpoch = _closeEpoch;
            }

            if (!reEntry)
            {
                // Lock signals start before the PIN is tried, so a screen lock during a first open
                // is noticed. On re-entry they are still running from the sitting.
                signalsStartedHere = StartLockSignals();
            }

            var outcome = await OpenOrUnlockAsync(account, pin, reEntry, startPhase, epoch, closeEpoch,
                cancellationToken).ConfigureAwait(false);
            // LockedMeanwhile also hands the signals over, because a locked sitting still needs
            // them to come back through UnlockAsync.
            if (outcome.Ending == SittingOpenEnding.Opened || outcome.Ending == SittingOpenEnding.LockedMeanwhile)
            {
                // The lock signals now belong to the sitting, so they are not stopped below.
                signalsStartedHere = false;
            }

            return outcome;
        }
        finally
        {
            // A refused or failed first open stops only the signals it started itself, so it never
            // switches off signals that belong to an existing sitting.
            if (signalsStartedHere)
            {
                StopLockSignals();
            }

            // Released in finally, so an exception or a cancellation never leaves Opening stuck at
            // true.
            _opening.Release();
        }
    }

    private async Task<SittingOpenOutcome> OpenOrUnlockAsync(
        OfflineAccount account, PinSecret pin, bool reEntry, OfflineSittingPhase startPhase,
        int epoch, int closeEpoch, CancellationToken cancellationToken)
    {
        if (!reEntry)
        {
            // Housekeeping runs only on a first open; a re-entry must not clean up files under a
            // sitting that is still locked.
            await _housekeeping.RunAsync(account, cancellationToken).ConfigureAwait(false);
        }

        // Every check before the PIN goes anywhere.
        var preflight = await _checks.BeforePinAsync(account, reEntry, cancellationToken).ConfigureAwait(false);
        if (!preflight.Allowed)
        {
            // On a locked re-entry, a refusal that means the copy can no longer be used closes the
            // sitting, rather than leaving it locked with no way in.
            if (reEntry && EndsLockedSitting(preflight.Refusal))
            {
                // Only Expired maps to its own close reason; every other ending refusal is
                // recorded as Revoked.
                await CloseAsync(preflight.Refusal == SittingRefusal.Expired
                    ? SittingCloseReason.Expired
                    : SittingCloseReason.Revoked).ConfigureAwait(false);
            }

            return new SittingOpenOutcome(SittingOpenEnding.Refused, preflight.Sentence, preflight.Refusal);
        }

        // The null-forgiving operator relies on BeforePinAsync always supplying an enrolment when
        // it allows the PIN.
        var enrolment = preflight.Enrolment!;

        var ringRead = await _copies.ReadRingAsync(account, cancellationToken).ConfigureAwait(false);
        if (!ringRead.Found)
        {
            // No ring: nothing to open the PIN against.
            var refusal = ringRead.Outcome == OfflineReadOutcome.Unreadable
                ? SittingRefusal.CopyNotReadable
                : SittingRefusal.NoCopy;
            return new SittingOpenOutcome(SittingOpenEnding.Refused,
                OfflineSittingChecks.SentenceFor(refusal), refusal);
        }

        var vaultAccount = new VaultAccount(account.TenantId, account.AccountId);
        // The ring's scope binds tenant, account and device to the ring's path, and it is handed
        // to the unlock with the ring bytes.
        var ringScope = OfflineScopes.Copy(account.TenantId, account.AccountId, enrolment.DeviceId)
            .At("offline/keyring.bin");
        var unlock = await _pin.UnlockAsync(vaultAccount, ringRead.Bytes, ringScope, pin, cancellationToken)
            .ConfigureAwait(false);

        if (unlock.Kind != UnlockKind.Unlocked)
        {
            // A ring that failed under an outcome a retry can never change is set aside.
            if (unlock.Kind == UnlockKind.CopyNotOpened
                && unlock.CopyFailure is { } failure
                && NeverOpens.Contains(failure))
            {
                await SetRingAsideAsync(account, failure, cancellationToken).ConfigureAwait(false);
            }

            // A failed re-entry that has used up the sitting closes it.
            if (reEntry && unlock.Kind is UnlockKind.LockedOut or UnlockKind.Revoked or UnlockKind.NotSetUp)
            {
                await CloseAsync(SittingCloseReason.Revoked).ConfigureAwait(false);
            }

            return new SittingOpenOutcome(SittingOpenEnding.PinNotAccepted, unlock.Sentence, SittingRefusal.None,
                unlock);
        }

        return await OpenCopyAsync(account, enrolment, preflight, unlock, startPhase, epoch, closeEpoch,
            cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public Task<SittingOpenOutcome> OpenAtSignInAsync(
        OfflineAccount account, PinSecret pin, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(pin);
        // The held session is ended first; otherwise the live-session check at the top of
        // OpenAsync would refuse this open.
        _heldSession.EndHeldSession();
        return OpenAsync(account, pin, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SittingOpenOutcome> UnlockAsync(PinSecret pin, CancellationToken cancellationToken = default)
    {
        OfflineAccount? lockedAccount;
        lock (_gate)
        {
            // Only a locked sitting supplies an account; None, Unlocked, Closing and Ended all
            // fall through to the NoCopy refusal.
            lockedAccount = _phase == OfflineSittingPhase.Locked ? _account : null;
        }

        if (lockedAccount is not { } account)
        {
            return Task.FromResult(new SittingOpenOutcome(SittingOpenEnding.Refused,
                "There is no offline copy on this computer. Sign in online to make one.",
                SittingRefusal.NoCopy));
        }

        return OpenAsync(account, pin, cancellationToken);
    }

    private static SittingOpenOutcome SessionHeldOutcome()
        => new(SittingOpenEnding.Refused,
            OfflineSittingChecks.SentenceFor(SittingRefusal.SessionHeld),
            SittingRefusal.SessionHeld);

    private static bool EndsLockedSitting(SittingRefusal refusal) => refusal is
        SittingRefusal.NotEnrolled or SittingRefusal.OffHere or SittingRefusal.NoCopy
        or SittingRefusal.Expired or SittingRefusal.CopyNotReadable or SittingRefusal.NotSetUp;

    /// <inheritdoc />
    public void Lock(SittingLockCause cause)
    {
        bool wasOpen;
        OfflineAccount? account;
        IOpenedCopy? held;
        lock (_gate)
        {
            // Bumped before the open check, so even a lock that finds nothing open invalidates an
            // open running at the same time.
            _lockEpoch++;
            wasOpen = _phase == OfflineSittingPhase.Unlocked || _phase == OfflineSittingPhase.Closing;
            account = _account;
        }

        if (!wasOpen || account is not { } current)
        {
            return;
        }

        // Snapshots are taken outside the lock, before the phase changes, so the page's place is
        // saved while the copy is still readable.
        _snapshots.CaptureAll(current);

        lock (_gate)
        {
            // A close or another lock may have run during the snapshot; only a sitting that is
            // still open is locked here.
            if (_phase != OfflineSittingPhase.Unlocked && _phase != OfflineSittingPhase.Closing)
            {
                return;
            }

            // The account, enrolment and meta are kept on purpose, so the same account can
            // re-enter with its PIN; only the opened copy is dropped.
            _phase = OfflineSittingPhase.Locked;
            held = _copy;
            _copy = null;
            _closesAt = null;
            _returnOfferedAt = null;
        }

        // Disposed after the gate is released, so disposing never runs under the lock.
        held?.Dispose();
        RaiseChanged();
        _logger?.LogInformation("The offline sitting locked ({Cause})", cause);
    }

    /// <inheritdoc />
    public void ReportActivity()
    {
        lock (_gate)
        {
            if (_phase == OfflineSittingPhase.Unlocked || _phase == OfflineSittingPhase.Closing)
            {
                _lastActivity = _clock.GetTimestamp();
            }
        }
    }

    /// <inheritdoc />
    public Task ReturnNowAsync() => CloseAsync(SittingCloseReason.ReturnedOnline);

    /// <inheritdoc />
    public async Task CloseAsync(SittingCloseReason reason)
    {
        bool wasOpen;
        OfflineAccount? snapshotAccount;
        IOpenedCopy? held;
        OfflineAccount? account;
        lock (_gate)
        {
            // Bumped even when nothing is open, so an open that read the close epoch earlier can
            // see that a close was asked for while it ran.
            _closeEpoch++;
            if (_phase is OfflineSittingPhase.None or OfflineSittingPhase.Ended)
            {
                return;
            }

            // Bumping the lock epoch too makes an open in progress treat the close like a lock, so
            // it does not unlock a copy that is being closed.
            _lockEpoch++;
            wasOpen = _phase is OfflineSittingPhase.Unlocked or OfflineSittingPhase.Closing;
            snapshotAccount = _account;
        }

        // A one-way ending drops the snapshots; any other close keeps the page's place.
        if (reason == SittingCloseReason.Ended)
        {
            _snapshots.Clear();
        }
        else if (wasOpen && snapshotAccount is { } current)
        {
            _snapshots.CaptureAll(current);
        }

        // The phase is checked again because the snapshot step ran outside the lock and a
        // concurrent close may already have finished.
        lock (_gate)
        {
            if (_phase == OfflineSittingPhase.None || _phase == OfflineSittingPhase.Ended)
            {
                return;
            }

            // Ended is None, so the sitting reads as closed from here: the copy is detached and
            // listeners are told, while the fields below still describe it until the reset.
            _phase = OfflineSittingPhase.Ended;
            _lastCloseReason = reason;
            held = _copy;
            _copy = null;
            account = _account;
        }

        // Raised before the copy is disposed, so subscribers see the sitting ended and stop using
        // the copy before it goes away.
        RaiseChanged();
        held?.Dispose();
        StopListening();
        lock (_gate)
        {
            // The reset to None happens only after listening stopped, so no tick or check timer
            // fires against a half-cleared sitting.
            _phase = OfflineSittingPhase.None;
            _account = null;
            _enrolment = null;
            _asOf = null;
            _meta = null;
            _usableUntil = null;
            _closesAt = null;
            _returnOfferedAt = null;
            _firstAnswerAt = null;
            _listening = false;
        }

        RaiseChanged();
        _logger?.LogInformation("The offline sitting closed ({Reason})", reason);
        LiftCaptureSoon();

        // The clean-up after the state is lifted.
        if (account is { } closed)
        {
            // Runs only after the state is lifted, so housekeeping never touches files that an
            // open copy still holds.
            await _housekeeping.RunAsync(closed).ConfigureAwait(false);
        }
    }

    /// <inheritdoc />
    public Task CheckNowAsync()
    {
        lock (_gate)
        {
            // Concurrent callers, whether timer, network or manual, share the check already
            // running instead of starting a second request.
            if (_check is { IsCompleted: false } inFlight)
            {
                return inFlight;
            }

            // Task.Run keeps the check off the caller's thread, so a timer or event callback
            // returns at once.
            _check = Task.Run(RunCheckAsync);
            CheckInFlight = _check;
            return _check;
        }
    }

    private async Task RunCheckAsync()
    {
        try
        {
            OfflineEnrolmentRecord? enrolment;
            lock (_gate)
            {
                // Read under the gate; a sitting that closed meanwhile yields null and no request
                // is sent.
                enrolment = _phase == OfflineSittingPhase.None ? null : _enrolment;
            }

            if (enrolment is null)
            {
                return;
            }

            var outcome = await _deviceChecks.AskAsync(
                enrolment, withSession: false, cancellationToken: default).ConfigureAwait(false);
            await HeardAsync(enrolment, outcome).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning("A device check in the offline sitting failed ({Exception})", ex.GetType().Name);
        }
        finally
        {
            // Re-armed in finally, so a failed or thrown check still schedules the next one;
            // ArmCheck does nothing once the phase is None.
            ArmCheck();
        }
    }

    /// <summary>
    /// What a check's answer does: a status that ends the sitting closes it, and two answered
    /// ready checks far enough apart start the return online.
    /// </summary>
    private async Task HeardAsync(OfflineEnrolmentRecord enrolment, DeviceCheckOutcome outcome)
    {
        var now = _clock.GetTimestamp();

        if (outcome is { Ending: DeviceCheckEnding.Answered, Status: { } status })
        {
            lock (_gate)
            {
                // Server time and the server's cap are folded into the meta only while the sitting
                // holds meta, so a closed sitting is never revived by a late answer.
                if (_meta is { } meta && outcome.ServerUtc is { } serverUtc)
                {
                    _meta = CopyMetaRules.SawServerTime(meta with
                    {
                        ServerCapUtc = outcome.UsableUntilCapUtc,
                    }, serverUtc);
                }

                if (_meta is { } refreshed)
                {
                    _usableUntil = SittingRules.UsableUntil(refreshed);
                }
            }

            // The sitting closes before the server's instruction is carried out, so nothing reads
            // the copy while ActAsync works on it.
            if (SittingRules.StatusClosesSitting(status) || outcome.EraseCopy)
            {
                await CloseAsync(SittingCloseReason.Revoked).ConfigureAwait(false);
                await _deviceChecks.ActAsync(enrolment, outcome, cancellationToken: default).ConfigureAwait(false);
                return;
            }

            // A copy the server rates below this reader's floor needs an update, which closes the
            // sitting without any revocation step.
            if (_checks.BelowReaderFloor(outcome.CopyReaderFloor))
            {
                await CloseAsync(SittingCloseReason.NeedsUpdate).ConfigureAwait(false);
                return;
            }
        }

        // Anything but an answered ready check starts the count of ready answers again.
        if (outcome is not { Ending: DeviceCheckEnding.Answered, Status: OfflineDeviceStatus.Ready })
        {
            lock (_gate)
            {
                _firstAnswerAt = null;
            }

            return;
        }

        var shouldClose = false;
        var signalAccepted = false;
        lock (_gate)
        {
            // Closing is already returning online and None or Ended has nothing to return, so
            // further ready answers change nothing.
            if (_phase is OfflineSittingPhase.None or OfflineSittingPhase.Closing or OfflineSittingPhase.Ended)
            {
                return;
            }

            if (_firstAnswerAt is not { } first)
            {
                // The first ready answer only starts the count; it takes a second one at least
                // ChecksApart later to begin the return.
                _firstAnswerAt = now;
                return;
            }

            // The second ready answer must come at least ChecksApart after the first.
            if (_clock.GetElapsedTime(first, now) < SittingRules.ChecksApart)
            {
                return;
            }

            if (_phase == OfflineSittingPhase.Unlocked)
            {
                _phase = OfflineSittingPhase.Closing;
                _returnOfferedAt = now;
                // The shown close time is wall-clock for display, while Tick measures the notice
                // on the monotonic timestamp stored just above.
                _closesAt = (_clock.GetUtcNow() + SittingRules.ReturnNotice).UtcDateTime;
                signalAccepted = true;
            }
            else
            {
                // A locked sitting has no one to warn, so it closes at once.
                shouldClose = true;
            }
        }

        if (signalAccepted)
        {
            RaiseChanged();
            _logger?.LogInformation("Raldalio is answering: the offline sitting closes in two minutes");
        }

        if (shouldClose)
        {
            await CloseAsync(SittingCloseReason.ReturnedOnline).ConfigureAwait(false);
        }
    }

    private void Tick()
    {
        // The grace end is wall-clock; the idle and return windows are measured on monotonic
        // timestamps.
        var utcNow = _clock.GetUtcNow().UtcDateTime;
        var now = _clock.GetTimestamp();
        SittingLockCause? lockCause = null;
        SittingCloseReason? closeReason = null;
        lock (_gate)
        {
            // Checked under the gate because the timer can fire once more after Dispose or a close
            // has begun.
            if (_disposed || _phase is OfflineSittingPhase.None or OfflineSittingPhase.Ended)
            {
                return;
            }

            // The grace end, from the copy's own dates, is checked before anything else.
            if (_meta is { } meta && !SittingRules.WithinGrace(meta, utcNow))
            {
                closeReason = SittingCloseReason.Expired;
            }
            else if (_phase == OfflineSittingPhase.Closing
                && _returnOfferedAt is { } offered
                && _clock.GetElapsedTime(offered, now) >= SittingRules.ReturnNotice)
            {
                closeReason = SittingCloseReason.ReturnedOnline;
            }
            else if ((_phase == OfflineSittingPhase.Unlocked || _phase == OfflineSittingPhase.Closing)
                && _clock.GetElapsedTime(_lastActivity, now) >= _idleLimit)
            {
                lockCause = SittingLockCause.Idle;
            }
        }

        if (closeReason is { } reason)
        {
            // Fire-and-forget, so the timer callback never blocks; CloseQuietlyAsync logs any
            // failure instead of leaving it unobserved.
            _ = CloseQuietlyAsync(reason);
        }
        else if (lockCause is { } cause)
        {
            // Lock runs outside the gate, because it takes the gate itself and writes snapshots.
            Lock(cause);
        }
    }

    private async Task CloseQuietlyAsync(SittingCloseReason reason)
    {
        try
        {
            await CloseAsync(reason).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning("The offline sitting could not close ({Exception})", ex.GetType().Name);
        }
    }

    private void StartListening()
    {
        StartLockSignals();

        _network.Changed += OnNetworkChanged;
        _session.SessionChanged += OnSessionChanged;
        lock (_gate)
        {
            // The ??= keeps a repeated start from creating a second timer.
            _tick ??= _clock.CreateTimer(_ => Tick(), null, TickEvery, TickEvery);

            // A one-shot timer: ArmCheck schedules each following check.
            _checkTimer ??= _clock.CreateTimer(
                _ => CheckNowAsync(), null, SittingRules.NextCheckIn(_random()), Timeout.InfiniteTimeSpan);
        }

        // A session that arrived before the subscription above is closed against now.
        OnSessionChanged();
    }

    private void StopListening()
    {
        StopLockSignals();

        // Unsubscribed before the timers are disposed; a network or session event arriving later
        // finds the phase at None and returns.
        _network.Changed -= OnNetworkChanged;
        _session.SessionChanged -= OnSessionChanged;

        lock (_gate)
        {
            _tick?.Dispose();
            _tick = null;
            _checkTimer?.Dispose();
            _checkTimer = null;
        }
    }

    /// <summary>
    /// Starts the operating system's lock signals once; true when it started them, false when
    /// they were already on or the sitting was disposed meanwhile.
    /// </summary>
    private bool StartLockSignals()
    {
        lock (_gate)
        {
            // The flag is set under the gate before the subscription, so two callers cannot both
            // subscribe and start.
            if (_lockSignalsOn || _disposed)
            {
                return false;
            }

            _lockSignalsOn = true;
        }

        _signals.LockNow += OnLockNow;
        _signals.Start();

        // Disposal may have interleaved around Start.
        lock (_gate)
        {
            if (!_disposed)
            {
                return true;
            }
        }

        _signals.LockNow -= OnLockNow;
        _signals.Stop();
        return false;
    }

    private void StopLockSignals()
    {
        lock (_gate)
        {
            // The flag makes Stop run at most once for each Start.
            if (!_lockSignalsOn)
            {
                return;
            }

            _lockSignalsOn = false;
        }

        _signals.LockNow -= OnLockNow;
        _signals.Stop();
    }

    /// <summary>Schedules the next check after a jittered wait.</summary>
    private void ArmCheck()
    {
        lock (_gate)
        {
            // No rearm after a close or a dispose; this is the only place that keeps the one-shot
            // check timer going.
            if (_phase != OfflineSittingPhase.None && !_disposed)
            {
                _checkTimer?.Change(SittingRules.NextCheckIn(_random()), Timeout.InfiniteTimeSpan);
            }
        }
    }

    private void OnLockNow(SittingLockReason reason) => Lock(reason switch
    {
        SittingLockReason.Suspending => SittingLockCause.Suspending,
        SittingLockReason.LidClosed => SittingLockCause.LidClosed,
        _ => SittingLockCause.SessionLocked,
    });

    private void OnNetworkChanged()
    {
        // The event only schedules one check, debounced against the previous one; whether
        // the answer ends the sitting is decided in HeardAsync.
        lock (_gate)
        {
            var now = _clock.GetTimestamp();
            // Network events are ignored when no sitting exists and are rate-limited to one check
            // per NetworkSettle, five seconds by default.
            if (_phase == OfflineSittingPhase.None
                || (_lastNetworkCheck is { } last && _clock.GetElapsedTime(last, now) < NetworkSettle))
            {
                return;
            }

            // The time is recorded under the gate before the check starts, so a burst of events
            // triggers a single check.
            _lastNetworkCheck = now;
        }

        CheckNowAsync();
    }

    private void OnSessionChanged()
    {
        // A full session and an offline sitting must not stand on the same computer.
        if (_session.SessionId is null)
        {
            return;
        }

        lock (_gate)
        {
            // A sitting that is already None or Ended is not closed a second time.
            if (_disposed || _phase is OfflineSittingPhase.None or OfflineSittingPhase.Ended)
            {
                return;
            }
        }

        _logger?.LogInformation("Signed in online beside the offline sitting, so it closes");
        // The close is not awaited, so the session event's raiser is not held up.
        _ = CloseQuietlyAsync(SittingCloseReason.ReturnedOnline);
    }

    /// <summary>
    /// Keeps every window under the recorded-screen protection and bumps the lift's epoch,
    /// so a pending lift lifts nothing.
    /// </summary>
    private async Task KeepOutOfCaptureAsync()
    {
        lock (_gate)
        {
            _captureEpoch++;
        }

        // The epoch was bumped before waiting, so a lift already holding the semaphore sees a
        // changed epoch as soon as this keep has begun.
        await _captureCalls.WaitAsync().ConfigureAwait(false);
        try
        {
            _capture.KeepOutOfCapture(true);
        }
        finally
        {
            _captureCalls.Release();
        }
    }

    /// <summary>
    /// Lifts the recorded-screen protection <see cref="CaptureLiftAfter"/> after the
    /// sitting closed, unless the protection was taken again since.
    /// </summary>
    private void LiftCaptureSoon()
    {
        int epoch;
        lock (_gate)
        {
            // Taking the epoch here and comparing it after the delay means any later keep or close
            // bumps it, so this lift then does nothing; a close followed within two seconds by a
            // new keep leaves the protection on.
            epoch = ++_captureEpoch;
        }

        CaptureLiftInFlight = LiftCaptureAsync(epoch);
    }

    private async Task LiftCaptureAsync(int epoch)
    {
        try
        {
            await Task.Delay(CaptureLiftAfter, _clock).ConfigureAwait(false);
            // The lift and a keep take the same semaphore, so a keep can never interleave between
            // the epoch check below and the call that lifts.
            await _captureCalls.WaitAsync().ConfigureAwait(false);
            try
            {
                bool lift;
                lock (_gate)
                {
                    // Both must hold: no keep or close since this lift was scheduled, and no
                    // sitting open again. A sitting that reopened during the delay stays
                    // protected.
                    lift = _captureEpoch == epoch && _phase == OfflineSittingPhase.None;
                }

                if (lift)
                {
                    _capture.KeepOutOfCapture(false);
                }
            }
            finally
            {
                _captureCalls.Release();
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning("The windows could not be returned to screen capture after the offline sitting ({Exception})", ex.GetType().Name);
        }
    }

    /// <summary>
    /// Sets the key ring aside after a failure no retry can change, under the account's Disk
    /// lock, then resets the copy for a new PIN key. Best-effort: a failure here keeps the
    /// ring. Cancellation is the one failure allowed to escape.
    /// </summary>
    private async Task SetRingAsideAsync(
        OfflineAccount account, SealFailure failure, CancellationToken cancellationToken)
    {
        try
        {
            // The copy lock keeps other writers away from the ring while it is moved; a lock that
            // cannot be taken in DiskWait leaves the ring where it is.
            using (var held = await _files.TryLockAsync(account, OfflineLock.Copy,
                OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false))
            {
                if (held is null)
                {
                    return;
                }

                // The copy is reset only after the ring was actually set aside; a failed move
                // returns with the ring and copy unchanged.
                if (!await _files.SetAsideAsync(account, "offline/keyring.bin",
                        $"The key ring did not open ({failure}).",
                        cancellationToken).ConfigureAwait(false))
                {
                    return;
                }
            }

            // The reset runs after the Disk lock is released.
            await _copies.ResetForNewPinKeyAsync(account, cancellationToken).ConfigureAwait(false);
            _logger?.LogWarning(
                "A key ring that will not open ({Failure}) was set aside, not deleted, and the copy reset",
                failure);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("A key ring that will not open could not be set aside ({Exception})",
                ex.GetType().Name);
        }
    }

    /// <summary>
    /// Writes each copy key's wrap that did not open and was not carried forward to its own
    /// file and sets that file aside. Best-effort per wrap.
    /// </summary>
    private async Task KeepSetAsideAsync(
        OfflineAccount account,
        IReadOnlyList<SetAsideKey> setAside,
        CancellationToken cancellationToken)
    {
        foreach (var wrap in setAside.Where(key => !key.CarriedForward))
        {
            try
            {
                var path = $"offline/aside-{Guid.NewGuid():N}.wrap";
                var kept = await _files.WriteAsync(account, path, wrap.Wrap,
                    cancellationToken).ConfigureAwait(false);
                if (!kept.Kept)
                {
                    continue;
                }

                await _files.SetAsideAsync(
                    account,
                    path,
                    $"A copy key's wrap did not open ({wrap.Failure}).",
                    cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger?.LogWarning("A copy key's wrap that did not open could not be kept ({Exception})",
                    ex.GetType().Name);
            }
        }
    }

    private void RaiseChanged()
    {
        // Reading the delegate once into a local means a subscriber that unsubscribes during the
        // loop does not change the list being run.
        var subscribers = Changed;
        if (subscribers is null)
        {
            return;
        }

        // Every subscriber runs, so one failure stops nothing, and no lock is held meanwhile.
        foreach (Action subscriber in subscribers.GetInvocationList().Cast<Action>())
        {
            try
            {
                subscriber();
            }
            catch (Exception ex)
            {
                _logger?.LogWarning("An offline sitting subscriber failed ({Exception})", ex.GetType().Name);
            }
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        IOpenedCopy? held;
        lock (_gate)
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set first, under the gate, so StartLockSignals, Tick and ArmCheck seen
            // later all stand down.
            _disposed = true;
            held = _copy;
            _copy = null;
            _listening = false;
            _phase = OfflineSittingPhase.None;
        }

        StopListening();
        // Dispose removes the capture protection at once, without the two-second delay a close
        // uses.
        _capture.KeepOutOfCapture(false);
        held?.Dispose();
    }
}
