using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Offline;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Re-asks Raldalio about the devices whose work is kept off-line. It runs once when the app opens, roughly every 15 minutes
/// while online, when the network changes, and shortly after a power-source change. It also asks again soon when an answer
/// was not recorded. No pass runs while a sitting is open or opening.
/// </summary>
public sealed class DeviceCheckSchedule : IDisposable
{
    /// <summary>How often the watch runs.</summary>
    public static readonly TimeSpan Every = TimeSpan.FromMinutes(15);

    /// <summary>How long network-status changes are ignored after running - Windows reports a flurry around a network change, and one pass does for them all.</summary>
    public static readonly TimeSpan NetworkSettle = TimeSpan.FromSeconds(2);

    /// <summary>The fraction of the period each turn is moved by, in each direction.</summary>
    public const double Jitter = 0.2;

    /// <summary>How soon the watch is run again when an answer did not record - rather than leaving that until the next
    /// 15-minute turn.</summary>
    public static readonly TimeSpan AskAgainWithin = TimeSpan.FromMinutes(1);

    /// <summary>How far a pass after a power-source change is spread.</summary>
    public static readonly TimeSpan BatterySpread = TimeSpan.FromSeconds(30);

    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly DeviceCheckClient _checks;
    private readonly OfflineCopyHousekeeping _housekeeping;
    private readonly IConnectionState _connection;
    private readonly IWindowsNetwork _network;
    private readonly IOfflineSitting _sitting;
    private readonly Func<bool> _sittingOpening;
    private readonly TimeProvider _clock;
    private readonly Func<double> _random;
    private readonly ILogger<DeviceCheckSchedule>? _logger;
    private readonly Outbox? _outbox;
    private readonly IPowerAndNetwork? _power;
    private System.Threading.ITimer? _timer;
    private System.Threading.ITimer? _again;
    private System.Threading.ITimer? _battery;
    private long? _lastNetworkPass;
    private bool _started;
    private bool _disposed;
    private int _running;
    private readonly object _gate = new();

    public DeviceCheckSchedule(IOfflineEnrolmentStore enrolments, DeviceCheckClient checks, OfflineCopyHousekeeping housekeeping,
        IConnectionState connection, IWindowsNetwork network, IOfflineSitting sitting, TimeProvider? clock = null, Func<double>? random = null, ILogger<DeviceCheckSchedule>? logger = null,
        Func<bool>? sittingOpening = null, Outbox? outbox = null, IPowerAndNetwork? power = null)
    {
        _outbox = outbox;
        _power = power;
        _enrolments = enrolments ?? throw new ArgumentNullException(nameof(enrolments));
        _checks = checks ?? throw new ArgumentNullException(nameof(checks));
        _housekeeping = housekeeping ?? throw new ArgumentNullException(nameof(housekeeping));
        _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        _network = network ?? throw new ArgumentNullException(nameof(network));
        _sitting = sitting ?? throw new ArgumentNullException(nameof(sitting));
        // With no probe given, a sitting is never treated as opening, and only the sitting phase
        // holds passes back.
        _sittingOpening = sittingOpening ?? (static () => false);
        _clock = clock ?? TimeProvider.System;
        _random = random ?? Random.Shared.NextDouble;
        _logger = logger;
    }

    /// <summary>The pass being carried out now, for a test to wait on rather than sleep on.</summary>
    public Task? CurrentPass { get; private set; }

    /// <summary>Starts watching - at once, then every 15 minutes, and again whenever the network comes or goes. Idempotent and disposable.</summary>
    public void Start()
    {
        lock (_gate)
        {
            if (_started || _disposed) return;
            _started = true;
            // The timer fires once. OnTurn re-arms it with a fresh jittered interval, so turns do
            // not drift into lockstep across copies.
            _timer = _clock.CreateTimer(_ => OnTurn(), null, NextInterval(), Timeout.InfiniteTimeSpan);
        }
        // Handlers are attached outside the lock. They take the lock themselves and check
        // _disposed, so a late event after Dispose does nothing.
        _network.Changed += OnNetworkChanged;
        _checks.AnswerNotRecorded += OnAnswerNotRecorded;
        if (_power is not null) _power.PowerChanged += OnPowerChanged;
        // The launch pass does not look at the connection state; only the 15-minute turn does.
        Pass("launch");
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            _timer?.Dispose();
            _timer = null;
            _again?.Dispose();
            _again = null;
            _battery?.Dispose();
            _battery = null;
        }
        _network.Changed -= OnNetworkChanged;
        _checks.AnswerNotRecorded -= OnAnswerNotRecorded;
        if (_power is not null) _power.PowerChanged -= OnPowerChanged;
    }

    /// <summary>
    /// A change to this power source starts a pass after a short random wait. Only one such wait runs at a time, and none
    /// starts within the settle interval of the last network pass.
    /// </summary>
    private void OnPowerChanged(PowerSource source)
    {
        // Only a change to battery power starts a pass; a change to mains is ignored.
        if (source != PowerSource.Battery) return;
        lock (_gate)
        {
            var now = _clock.GetTimestamp();
            //The power state can flip more than once over a reconnection and a network-change pass may already be on its way -
            //skipping below the settle interval means one battery pass, not one per flip.
            if (_disposed || _battery is not null
                || (_lastNetworkPass is { } last && _clock.GetElapsedTime(last, now) < NetworkSettle)) return;
            // Battery and network share one timestamp. A network change within 2 s of this one is
            // skipped too, and the reverse holds as well.
            _lastNetworkPass = now;
            // Waits 0 to 30 s, for example 15 s for a draw of 0.5.
            _battery = _clock.CreateTimer(_ => OnBatteryWaitOver(), null,
                BatterySpread * Math.Clamp(_random(), 0, 1), Timeout.InfiniteTimeSpan);
        }
    }

    private void OnBatteryWaitOver()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _battery?.Dispose();
            _battery = null;
        }
        Pass("battery");
    }

    private void OnTurn()
    {
        // Offline turns ask nothing, but the timer is re-armed either way so the watch keeps
        // running.
        if (_connection.Status is ConnectionStatus.Online or ConnectionStatus.Slow) Pass("every-15-minutes");
        lock (_gate)
        {
            // Re-armed under the lock so a timer that Dispose has just released is not changed.
            if (!_disposed) _timer?.Change(NextInterval(), Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>An answer did not record - ask again within a minute rather than leaving the question to the next 15-minute turn.</summary>
    private void OnAnswerNotRecorded(OfflineAccount account) => AskAgainSoon();

    private void AskAgainSoon()
    {
        lock (_gate)
        {
            // At most one ask-again wait is pending. A request before Start or after Dispose is
            // dropped.
            if (_disposed || !_started || _again is not null) return;
            // The wait is half to all of AskAgainWithin: a draw of 0 gives 30 s and a draw of 1
            // gives 60 s.
            _again = _clock.CreateTimer(_ => OnAskAgain(), null,
                AskAgainWithin * (0.5 + 0.5 * Math.Clamp(_random(), 0, 1)), Timeout.InfiniteTimeSpan);
        }
    }

    private void OnAskAgain()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _again?.Dispose();
            _again = null;
        }
        // While a sitting is open the question is dropped here and left to a later turn, network
        // change or answer event.
        if (_sitting.Phase != OfflineSittingPhase.Idle) return;
        //A pass already running is not a reason to let the question go - AskAgainSoon asks again in half a minute to a minute.
        if (!Pass("not-recorded")) AskAgainSoon();
    }

    private void OnNetworkChanged()
    {
        lock (_gate)
        {
            //Windows reports a flurry of changes around one network change - skipping below the settle interval means one pass.
            var now = _clock.GetTimestamp();
            // Only the first change in each 2-second window starts a pass. Later ones are dropped,
            // not queued.
            if (_disposed || (_lastNetworkPass is { } last && _clock.GetElapsedTime(last, now) < NetworkSettle)) return;
            _lastNetworkPass = now;
        }
        Pass("network-change");
    }

    /// <summary>Asks about every enrolled device. Returns false (nothing asked) when a sitting is busy or a pass is already
    /// going - the caller decides how soon to be asked again.</summary>
    private bool Pass(string why)
    {
        if (SittingBusy()) return false; //no pass while a sitting is open or opening
        // Only one pass runs at a time; the flag is cleared in the finally of PassAsync. A trigger
        // that loses the race gets false and asks nothing.
        if (Interlocked.CompareExchange(ref _running, 1, 0) != 0) return false;
        // Runs on the pool so timer callbacks and event handlers return at once.
        CurrentPass = Task.Run(() => PassAsync(why));
        return true;
    }

    private async Task PassAsync(string why)
    {
        try
        {
            // An empty list ends the pass with nothing asked.
            var enrolled = await _enrolments.ListAsync().ConfigureAwait(false);
            foreach (var enrolment in enrolled)
            {
                // Checked before each device, so a sitting that opens part-way stops the rest of
                // the list.
                if (SittingBusy()) return;
                var outcome = await _checks.AskAsync(enrolment, withSession: false).ConfigureAwait(false);
                //Tell the sends when the answer moved the device into or out of re-association.
                if (outcome is { Ending: DeviceCheckEnding.Answered } and { Status: { } s }
                    && (s is OfflineDeviceStatus.ReAssociated) != (enrolment.Status is OfflineDeviceStatus.ReAssociated))
                    _outbox?.SendsMayHaveChanged();
                //A sitting may have started since the question was asked - leave acting on the answer and ask again soon
                //where there is something to act on.
                if (SittingBusy())
                {
                    // An erase, any answer from Raldalio, or a lost answer needs acting on, so
                    // another pass is requested. A plain no-change answer is left to the next
                    // turn.
                    if (outcome is { Ending: DeviceCheckEnding.Answered, EraseCopy: true }
                        || outcome.RaldalioAnswered || outcome.Ending == DeviceCheckEnding.NotComplete) AskAgainSoon();
                    return;
                }
                outcome = await _checks.ActAsync(enrolment, outcome).ConfigureAwait(false);
                // Housekeeping follows a Raldalio answer or a lost one; other endings skip it.
                if (outcome.RaldalioAnswered || outcome.Ending == DeviceCheckEnding.NotComplete)
                    await _housekeeping.RunAsync(enrolment.Account).ConfigureAwait(false);
                _logger?.LogDebug("Device check ({Why}): {Ending} {Status}", why, outcome.Ending, outcome.Status);
            }
        }
        catch (Exception ex)
        {
            // Any failure ends the pass without stopping the schedule. Only the exception type is
            // logged, and the devices after the failing one wait for the next pass.
            _logger?.LogWarning("A device check pass failed ({Exception})", ex.GetType().Name);
        }
        finally
        {
            Interlocked.Exchange(ref _running, 0);
        }
    }

    private bool SittingBusy() => _sitting.Phase != OfflineSittingPhase.Idle || _sittingOpening();

    /// <summary>
    /// The turn is 15 minutes moved by up to 20% either way. A draw of 0 gives 12 min, 0.5 gives 15
    /// min, and 1 gives 18 min.
    /// </summary>
    private TimeSpan NextInterval() => Every * (1 + ((Math.Clamp(_random(), 0, 1) * 2) - 1) * Jitter);
}
