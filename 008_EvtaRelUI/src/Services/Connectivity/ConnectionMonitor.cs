namespace EvtaRel.UI.Services.Connectivity
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Raldalio.Client;
    using Microsoft.Extensions.Logging;

    /// <summary>This is the one judge of whether Raldalio can be reached. Request
    /// outcomes, probes and system signals all come here, and the state shown is
    /// decided in one place.</summary>
    public sealed class ConnectionMonitor : IConnectionState, IConnectivityObserver, IDisposable
    {
        /// <summary>A request that has waited this long makes the connection slow.</summary>
        public static readonly TimeSpan SlowAfter = TimeSpan.FromSeconds(8);

        /// <summary>How long a state must have lasted before a failure or a long wait
        /// may end it. Evidence that comes sooner is held as pending.</summary>
        public static readonly TimeSpan Dwell = TimeSpan.FromSeconds(10);

        /// <summary>Slow turns back to online once no long wait has been seen for
        /// this long.</summary>
        public static readonly TimeSpan SlowClearsAfter = TimeSpan.FromSeconds(10);

        /// <summary>Watched timeouts inside this window count together.</summary>
        public static readonly TimeSpan StallWindow = TimeSpan.FromSeconds(60);

        /// <summary>How far apart two passing probes must be before the connection
        /// counts as back.</summary>
        public static readonly TimeSpan PassesApart = TimeSpan.FromSeconds(10);

        /// <summary>While not connected, an answered request asks for a confirming
        /// probe at most this often.</summary>
        public static readonly TimeSpan AnswerConfirmsEvery = TimeSpan.FromSeconds(10);

        /// <summary>A pass from <see cref="TryNowAsync"/> counts together with an
        /// automatic pass this recent.</summary>
        public static readonly TimeSpan TryNowCountsWithin = TimeSpan.FromSeconds(60);

        /// <summary>The gap between probes while not connected, at first.</summary>
        public static readonly TimeSpan FastProbeEvery = TimeSpan.FromSeconds(10);

        /// <summary>How long probes run often before they fall back to a slower rate.</summary>
        public static readonly TimeSpan FastProbesFor = TimeSpan.FromMinutes(2);

        /// <summary>The gap once the fast probes are spent.</summary>
        public static readonly TimeSpan SlowProbeEvery = TimeSpan.FromSeconds(60);

        /// <summary>How often the monitor looks around to see whether a request has been waiting long.</summary>
        public static readonly TimeSpan TickEvery = TimeSpan.FromSeconds(1);

        /// <summary>After the server has said the session is still ours there is a
        /// pause this long before it is asked again.</summary>
        public static readonly TimeSpan SessionCheckRest = TimeSpan.FromSeconds(30);

        /// <summary>Network changes closer together than this start only one probe.</summary>
        public static readonly TimeSpan NetworkSettle = TimeSpan.FromSeconds(2);

        /// <summary>A gap between ticks longer than this is read as the machine
        /// having been asleep.</summary>
        public static readonly TimeSpan AsleepAfter = SlowProbeEvery * 2;

        /// <summary>A not-connected run that starts this soon after waking is only
        /// worth sending once it has lasted this long.</summary>
        public static readonly TimeSpan WakingAllowance = SlowProbeEvery * 2;

        /// <summary>A not-connected run shorter than this is not worth sending.</summary>
        public static readonly TimeSpan TooBriefToSend = TimeSpan.FromSeconds(10);

        private readonly IProbeClient _probe;
        private readonly ConnectivityOptions _options;
        private readonly IWindowsNetwork _network;
        private readonly IEpisodeLog _episodes;
        private readonly EvtaRel.UI.Services.Diagnostics.ICrashReporter? _reporter;
        private readonly ISessionStorage? _session;
        private readonly TimeProvider _clock;
        private readonly Random _random;
        private readonly Microsoft.Extensions.Logging.ILogger<ConnectionMonitor>? _logger;
        private readonly System.Threading.ITimer _tick;
        private readonly string _app;
        private readonly Lock _gate = new();

        // The last moment the app was seen running. A clock that jumps past it
        // means the machine was asleep, and the time in between is charged to
        // nothing.
        private DateTimeOffset _wokeAt = DateTimeOffset.MinValue;
        private DateTimeOffset _beatAt;
        private DateTimeOffset _countedFrom;
        private bool _asleep;

        // The state. It is written only under _gate. The Changed event is raised
        // outside the lock, never inside it.
        private volatile ConnectionStatus _status;
        private ConnectionSide _side;
        private DateTimeOffset _since;
        private DateTimeOffset _lastAnswerAt = DateTimeOffset.MinValue;
        private DateTimeOffset _lastPassAt = DateTimeOffset.MinValue;
        private DateTimeOffset _cameBackAt    = DateTimeOffset.MinValue;
        private DateTimeOffset _answerConfirmedAt = DateTimeOffset.MinValue;
        private DateTimeOffset _inSightSince = DateTimeOffset.MinValue;
        private DateTimeOffset? _lastLongWaitAt;
        private DateTimeOffset? _breakOpenedAt;
        private RequestEnding? _breakOpenedBy;
        private Pending? _pending;

        // Every request in flight, and the moment it started. The longest of them
        // decides whether the connection is slow.
        private readonly Dictionary<RequestFlight, DateTimeOffset> _flights =
            new Dictionary<RequestFlight, DateTimeOffset>(ReferenceEqualityComparer.Instance);
        private readonly Queue<DateTimeOffset> _timeouts = new Queue<DateTimeOffset>();

        // The automatic probes run one at a time.
        private bool _ladderRunning;
        private volatile bool _wayBackAnswered;
        private bool _confirming;
        private DateTimeOffset _notConnectedSince = DateTimeOffset.MinValue;

        // Set once the server said the maintenance window is over.
        private bool _windowSaidOver;

        // The probe asked for after the window was said to be over, once the
        // server's own window has lapsed.
        private DateTimeOffset _probeAfterWindowAt = DateTimeOffset.MaxValue;

        private DateTimeOffset _nextProbeAt = DateTimeOffset.MaxValue;
        private DateTimeOffset _lastNetworkProbeAt = DateTimeOffset.MinValue;
        private readonly List<Pass> _passes = new List<Pass>();

        // The check that asks whether this sign-in is over. One at a time, and
        // nothing else.
        private bool _sessionCheckRunning;
        private DateTimeOffset _sessionCheckRestUntil = DateTimeOffset.MinValue;

        /// <summary>While this returns true, automatic probes are held back and
        /// only scheduled.</summary>
        public Func<bool>? ProbesHeld { get; set; }

        // The last few runs that lost contact, kept until the connection comes back and
        // they go to the server with it.
        private readonly Queue<ConnectionEpisode> _unsent = new Queue<ConnectionEpisode>();
        public const int SummariesKept = 5;

        // Episodes are written in the order they were produced, one after the other.
        private Task _logTail = Task.CompletedTask;
        private EpisodeBuilder? _episode;
        private Raldalio.Client.SessionOverReason _signedOutReason;

        // When the server said the maintenance window is due to end.
        private DateTime? _maintenanceEndsUtc;

        // The sign-in that Raldalio ended, while it is signed out.
        private Guid? _endedSession;

        // A sign-in ended on this computer on purpose, whose answers are not
        // reported to the server.
        private Guid? _endedAndHeld;

        private static readonly string AppVersion = typeof(ConnectionMonitor).Assembly.GetName().Version?.ToString(3);

        // The record that goes to storage and, when the connection is back, to the
        // server. It is turned into a fixed record under the lock before either is
        // asked for.
        private sealed class EpisodeBuilder
        {
            public bool OpenWritten;
            public int TryNow;
            public int NetworkChanges;
            public bool NoNetworkSeen;

            private DateTimeOffset _startedAt;
            private string _app;
            private bool _afterWaking;
            private ConnectionStatus _worst = ConnectionStatus.Slow;
            private string? _cause;
            private ConnectionSide _firstSide;
            private ConnectionSide _lastSide;
            private TimeSpan _slow, _notConnected, _signedOut;
            private int _answered;
            private int _transport, _circuit, _gateway, _timedOut, _failedFast;
            private int _passes, _failures, _probeTimeouts;
            private bool _fellBack;
            private readonly Dictionary<string, int> _routes;
            private int _otherRoutes;

            public EpisodeBuilder(DateTimeOffset startedAt, string app, bool afterWaking)
            {
                _startedAt = startedAt;
                _app = app;
                _afterWaking = afterWaking;
                _routes = new Dictionary<string, int>(StringComparer.Ordinal);
            }

            public bool WorthSending => _worst switch
            {
                ConnectionStatus.NotConnected => _notConnected >= (_afterWaking ? WakingAllowance : TooBriefToSend),
                ConnectionStatus.SignedOutByRaldalio => true,
                _ => false,
            };

            // The worst state is kept, and the first cause with the side it named.
            // A slow state names no cause.
            public void Reached(ConnectionStatus status, string? cause, ConnectionSide side)
            {
                if (Rank(status) > Rank(_worst)) _worst = status;
                if (status == ConnectionStatus.Slow) return;

                if (_cause == null) { _cause = cause; _firstSide = side; }
                _lastSide = side;
            }

            public void SideSeen(ConnectionSide side) => _lastSide = side;

            public void Spent(ConnectionStatus status, TimeSpan spent)
            {
                switch (status)
                {
                    case ConnectionStatus.Slow: _slow += spent; break;
                    case ConnectionStatus.NotConnected: _notConnected += spent; break;
                    case ConnectionStatus.SignedOutByRaldalio: _signedOut += spent; break;
                }
            }

            public void Count(RequestOutcome outcome)
            {
                switch (outcome.Ending)
                {
                    case RequestEnding.Answered: _answered++; return;
                    case RequestEnding.TransportFailure: _transport++; break;
                    case RequestEnding.CircuitOpen: _circuit++; break;
                    case RequestEnding.GatewayResponse: _gateway++; break;
                    case RequestEnding.Watchdog: _timedOut++; break;
                    case RequestEnding.FailedFast: _failedFast++; break;
                }

                var route = outcome.Route;
                if (_routes.TryGetValue(route, out var seen)) _routes[route] = seen + 1;
                else if (_routes.Count < 10) _routes[route] = 1;
                else _otherRoutes++;
            }

            public void Probed(ProbeLadderResult result)
            {
                if (result.Passed) _passes++; else _failures++;
                if (result.StepTimedOut) _probeTimeouts++;
                if (result.FellBack) _fellBack = true;
            }

            public ConnectionEpisode Snapshot() => Build(null, null);
            public ConnectionEpisode Close(DateTimeOffset now, string endedBy) => Build(now, endedBy);

            private ConnectionEpisode Build(DateTimeOffset? endedAt, string? endedBy)
                => new ConnectionEpisode
                {
                    StartedUtc = _startedAt,
                    EndedUtc = endedAt,
                    EndedBy = endedBy,
                    Worst = Word(_worst),
                    Cause = _cause,
                    Side = _cause == null ? null : Word(_firstSide),
                    LastSide = _cause == null ? null : Word(_lastSide),
                    SlowSeconds = (int)_slow.TotalSeconds,
                    NotConnectedSeconds = (int)_notConnected.TotalSeconds,
                    SignedOutSeconds = (int)_signedOut.TotalSeconds,
                    Answered = _answered,
                    TransportFailures = _transport,
                    CircuitOpen = _circuit,
                    GatewayPages = _gateway,
                    TimedOut = _timedOut,
                    FailedFast = _failedFast,
                    ProbePasses = _passes,
                    ProbeFailures = _failures,
                    ProbeTimeouts = _probeTimeouts,
                    TryNow = TryNow,
                    NetworkChanges = NetworkChanges,
                    FellBack = _fellBack,
                    NoNetworkSeen = NoNetworkSeen,
                    Routes = _routes.Count == 0 ? null : new Dictionary<string, int>(_routes, StringComparer.Ordinal),
                    OtherRoutes = _otherRoutes,
                    AppVersion = AppVersion,
                    App = _app,
                    AfterWaking = _afterWaking,
                };

            private static int Rank(ConnectionStatus status) => status switch
            {
                ConnectionStatus.Slow => 1,
                ConnectionStatus.NotConnected => 2,
                ConnectionStatus.SignedOutByRaldalio => 3,
                _ => 0,
            };

            private static string Word(ConnectionStatus status) => status switch
            {
                ConnectionStatus.Slow => "slow",
                ConnectionStatus.NotConnected => "not-connected",
                ConnectionStatus.SignedOutByRaldalio => "signed-out-by-raldalio",
                _ => "online",
            };

            private static string? Word(ConnectionSide side) => side switch
            {
                ConnectionSide.NoNetwork => "no-network",
                ConnectionSide.CannotBeReached => "cannot-be-reached",
                ConnectionSide.NotAnsweringInTime => "not-answering-in-time",
                ConnectionSide.NotAnswering => "not-answering",
                ConnectionSide.Maintenance => "maintenance",
                _ => null,
            };
        }

        // Everything the transitions produce, decided under the lock and then run.
        private sealed class After
        {
            public string? Changed;
            public bool Probe;
            public bool Confirm;
            public bool CheckSession;
            public readonly List<ConnectionEpisode> Log = new List<ConnectionEpisode>();
            public readonly List<ConnectionEpisode> Summaries = new List<ConnectionEpisode>();
        }

        public ConnectionMonitor(
            IProbeClient probe,
            ConnectivityOptions? options = null,
            IWindowsNetwork? network = null,
            IEpisodeLog? episodes = null,
            EvtaRel.UI.Services.Diagnostics.ICrashReporter? reporter = null,
            ISessionStorage? session = null,
            TimeProvider? clock = null,
            Random? random = null,
            Microsoft.Extensions.Logging.ILogger<ConnectionMonitor>? logger = null,
            string? app = null)
        {
            _probe = probe;
            _options = options ?? new ConnectivityOptions();
            _network = network ?? new NoWindowsNetwork();
            _episodes = episodes ?? new MemoryEpisodeLog();
            _reporter = reporter;
            _session = session;
            _clock = clock ?? TimeProvider.System;
            _random = random ?? Random.Shared;
            _logger = logger;
            _app = string.IsNullOrWhiteSpace(app) ? "desktop" : app.Trim();
            _since = _beatAt = _countedFrom = _clock.GetUtcNow();

            _network.Changed += OnNetworkChanged;

            _tick = _clock.CreateTimer(_ =>
            {
                Tick();
                return;
            }, null, TickEvery, TickEvery);
        }

        /// <summary>The state now, read without waiting for a transition.</summary>
        public ConnectionStatus Status => _status;

        /// <summary>
        /// Side and Since are read under the lock, so they match each other and the last
        /// transition; Status is read without it.
        /// </summary>
        public ConnectionSide Side { get { lock (_gate) return _side; } }
        public DateTimeOffset Since { get { lock (_gate) return _since; } }

        /// <summary>Background polling pauses while Raldalio cannot be reached or
        /// has signed this computer out.</summary>
        public bool PausesPolls
            => _status is ConnectionStatus.NotConnected or ConnectionStatus.SignedOutByRaldalio;

        /// <summary>True while the sign-in held now is one that was ended, either by
        /// Raldalio or on this computer on purpose.</summary>
        public bool HoldsEndedSession
        {
            get
            {
                lock (_gate)
                {
                    var now = _session?.SessionId;
                    return now is { } current
                        && (current == _endedSession || current == _endedAndHeld);
                }
            }
        }

        /// <summary>Why Raldalio ended the sign-in, while that is the state.</summary>
        public Raldalio.Client.SessionOverReason SignedOutReason
        {
            get { lock (_gate) { return _status == ConnectionStatus.SignedOutByRaldalio ? _signedOutReason : Raldalio.Client.SessionOverReason.Unknown; } }
        }

        /// <summary>When the server said maintenance is due to end, in UTC, while
        /// the connection is not connected because of maintenance.</summary>
        public DateTime? MaintenanceEndsUtc
        {
            get
            {
                lock (_gate)
                    return _status == ConnectionStatus.NotConnected && _side == ConnectionSide.Maintenance
                        ? _maintenanceEndsUtc : null;
            }
        }

        /// <summary>Something that changed what is shown raises this. It is raised
        /// outside the lock and may be raised from a background thread.</summary>
        public event Action? Changed;

        /// <summary>The server said the maintenance window is over. A probe
        /// confirms it, and another is asked once the server's window has
        /// lapsed.</summary>
        public void HardWindowOver()
        {
            var after = new After();
            lock (_gate)
            {
                if (_disposed || _status != ConnectionStatus.NotConnected || _side != ConnectionSide.Maintenance) return;

                var now = _clock.GetUtcNow();
                _windowSaidOver = true;

                // A second probe is asked ServerKeepsWindowFor after the window was said to be
                // over, and it is never scheduled later than a probe already due.
                _probeAfterWindowAt = now + ServerKeepsWindowFor;
                if (_probeAfterWindowAt < _nextProbeAt) _nextProbeAt = _probeAfterWindowAt;

                // The confirming probe starts only when none is running and probes are not held;
                // the later one stays scheduled either way.
                if (!_confirming && ProbesHeld?.Invoke() != true)
                    after.Confirm = _confirming = true;
            }
            Run(after);
        }

        /// <summary>Something suggests Raldalio can be seen again. While not
        /// connected, a probe is started at once unless one is already running.</summary>
        public void CameIntoSight()
        {
            var after = new After();
            lock (_gate)
            {
                if (_disposed) return;
                if (_status != ConnectionStatus.NotConnected) return;

                var now = _clock.GetUtcNow();
                _inSightSince = now;

                // While a probe is running only the time of sight is kept; the probe that ends
                // decides what comes next.
                if (_ladderRunning)
                    return;

                _nextProbeAt = DateTimeOffset.MaxValue;
                after.Probe = true;
            }
            Run(after);
        }

        /// <summary>The computer is going to sleep. The open run is closed at this
        /// moment, so the time asleep is not charged to any state.</summary>
        public void Asleep()
        {
            var after = new After();
            lock (_gate)
            {
                if (_disposed) return;
                FellAsleep(_clock.GetUtcNow(), after);
            }
            Run(after);
        }

        public void Awake()
        {
            var after = new After();
            lock (_gate)
            {
                if (_disposed) return;
                WokeUp(_clock.GetUtcNow(), after);
            }
            Run(after);
        }

        // A clock that jumped past the last tick is the machine having been asleep
        // without telling the app.
        private void NoticeSleep(DateTimeOffset now, After after)
        {
            // A gap over AsleepAfter, 120 s with the 60 s slow rate, is more than any tick gap
            // should be, so the machine is taken as having slept from the last beat to now.
            if (_asleep || now - _beatAt <= AsleepAfter) return;
            FellAsleep(_beatAt, after);
            WokeUp(now, after);
        }

        private void FellAsleep(DateTimeOffset at, After after)
        {
            if (_asleep) return;
            _asleep = true;

            var closing = _episode;
            if (closing == null) return;

            _episode = null;

            // The close time is held at or after the counted point, so a sleep dated before the
            // last transition charges zero, never a negative span.
            if (at < _countedFrom) at = _countedFrom;
            closing.Spent(_status, at - _countedFrom);

            var summary = closing.Close(at, "asleep");
            after.Log.Add(summary);
            // Closing at sleep means a run that started before sleep and one after waking are kept
            // apart.
            if (closing.WorthSending) Hold(summary);
        }

        private void WokeUp(DateTimeOffset now, After after)
        {
            if (!_asleep) return;
            _asleep = false;

            // Counting starts again here.
            _wokeAt = _countedFrom = _beatAt = now;

            if (_status == ConnectionStatus.Online) return;

            // A state that is not online opens a new run at once, with the side
            // the state names now.
            Open(now)?.Reached(_status, "woke", _side);
            // A slow state writes no opening line; only a state that is not online or slow does.
            if (_status != ConnectionStatus.Slow) OpenLine(now, after);
        }

        // The open run, started when there is none. Nothing is recorded while asleep.
        private EpisodeBuilder? Open(DateTimeOffset now)
        {
            if (_asleep) return null;
            var open = _episode;
            if (open == null)
                _episode = open = new EpisodeBuilder(now, _app, afterWaking: now - _wokeAt < WakingAllowance);
            return open;
        }

        /// <summary>A probe asked for by a person. Nothing happens unless the
        /// connection is not connected.</summary>
        public async Task TryNowAsync()
        {
            lock (_gate)
            {
                if (_status != ConnectionStatus.NotConnected) return;
                // A person's probe is counted only when a run is open; outside the not-connected
                // state the call does nothing.
                if (_episode is not null) _episode.TryNow++;
            }

            // The probe runs outside the lock, and is not automatic, so it neither sets nor clears
            // the one-at-a-time flag.
            Apply(await LadderAsync().ConfigureAwait(false), automatic: false);
        }

        /// <summary>True while requests should fail at once: not connected, and no
        /// request has found a way back since.</summary>
        public bool FailsFast =>
            _options.FailFastWhenNotConnected && _status == ConnectionStatus.NotConnected && !_wayBackAnswered;

        /// <summary>How long after the window is said to be over a probe is asked
        /// again.</summary>
        public static readonly TimeSpan ServerKeepsWindowFor = TimeSpan.FromSeconds(16);

        /// <summary>True while not connected because of maintenance.</summary>
        public bool HardWindowSaid
        {
            get
            {
                lock (_gate)
                    return _status == ConnectionStatus.NotConnected && _side == ConnectionSide.Maintenance;
            }
        }

        /// <summary>How many requests are in flight right now.</summary>
        public int InFlight { get { lock (_gate) return _flights.Count; } }

        public void Started(RequestFlight flight)
        {
            lock (_gate) _flights[flight] = _clock.GetUtcNow();
        }

        public void Ended(RequestFlight flight)
        {
            lock (_gate) _flights.Remove(flight);
        }

        public void Observe(RequestOutcome outcome)
        {
            var after = new After();
            lock (_gate)
            {
                var now = _clock.GetUtcNow();

                NoticeSleep(now, after);

                switch (outcome.Ending)
                {
                    case RequestEnding.Answered:
                        _lastAnswerAt = now;

                        // A 401 on a request that carried the sign-in asks the server once whether
                        // the session is over, instead of signing out on one refusal.
                        if (outcome is not null && outcome.StatusCode == 401 && outcome.CarriedSession)
                        {
                            // The server refused the sign-in the request carried; ask once
                            // whether the session is over.
                            after.CheckSession = TakeSessionCheck(now);
                        }
                        else if (_status == ConnectionStatus.SignedOutByRaldalio
                            && outcome is not null && outcome.CarriedSession
                            && outcome.StatusCode is >= 200 and < 300
                            && _session?.SessionId is { } current && current != _endedSession)
                        {
                            // A fresh sign-in answered after Raldalio ended the old one.
                            Enter(ConnectionStatus.Online, ConnectionSide.None, null, now, after, "signed-in-again");
                        }
                        else if (_status == ConnectionStatus.NotConnected && outcome is not null
                            && outcome.StatusCode is >= 200 and < 300 && outcome.WayBack)
                        {
                            // A request found a way back; a probe confirms it.
                            _wayBackAnswered = true;
                            // The flag makes requests stop failing fast at once, while the probe
                            // decides whether the connection is really back.
                            if (!_confirming) after.Confirm = _confirming = true;
                        }
                        else if (_status == ConnectionStatus.NotConnected && outcome is not null
                            && outcome.StatusCode is >= 200 and < 300
                            && !_confirming
                            && now - _answerConfirmedAt >= AnswerConfirmsEvery
                            && ProbesHeld?.Invoke() != true)
                        {
                            _answerConfirmedAt = now;
                            after.Confirm = _confirming = true;
                        }

                        // Runs kept during an outage go to the server once an answer
                        // proves the connection.
                        if (_unsent.Count > 0 && SummariesCanGo(outcome))
                        { after.Summaries.AddRange(_unsent); _unsent.Clear(); }
                        break;

                    case RequestEnding.TransportFailure:
                        // Nothing answered, so the first question is whether any network
                        // is connected at all, before there is any blame for Raldalio.
                        NotConnected(Unreachable(), "transport", now, after);
                        break;

                    case RequestEnding.CircuitOpen:
                        // A break that opened before the connection came back does not
                        // take it away again.
                        if (_status != ConnectionStatus.NotConnected && !BreakBeganBeforeComingBack())
                            NotConnected(BreakSide(), "circuit", now, after);
                        break;

                    case RequestEnding.GatewayResponse:
                        // Only 502, 503 and 504 count against the connection; other gateway
                        // answers are only counted in the run.
                        if (outcome.StatusCode is 502 or 503 or 504)
                            NotConnected(ConnectionSide.NotAnswering, "gateway", now, after);
                        break;

                    case RequestEnding.MaintenanceResponse:
                        // The server answered with its maintenance response, and may say
                        // when it is due to end.
                        Maintenance(outcome.MaintenanceEndsUtc, "maintenance", now, after);
                        break;

                    case RequestEnding.Watchdog:
                        // Two watched timeouts inside the stall window make the
                        // connection not connected.
                        if (outcome.Watched)
                        {
                            _timeouts.Enqueue(now);
                            while (_timeouts.Count > 0 && now - _timeouts.Peek() > StallWindow)
                                _timeouts.Dequeue();
                            if (_timeouts.Count >= 2)
                                NotConnected(ConnectionSide.NotAnsweringInTime, "timeouts", now, after);
                        }
                        break;
                }

                // Outcomes are counted in the run only while one is open, that is, while the state
                // is not online.
                _episode?.Count(outcome);
            }
            Run(after);
        }

        /// <summary>Whether runs kept during an outage can go to the server now:
        /// online or slow, and a successful answer that carried the sign-in and did
        /// not merely find a way back.</summary>
        private bool SummariesCanGo(RequestOutcome? outcome)
        {
            // Runs leave only on a 2xx that carried the sign-in while online or slow; a way-back
            // answer is not enough, because it is still being confirmed.
            if (_status is not (ConnectionStatus.Online or ConnectionStatus.Slow)
                || outcome is not { StatusCode: >= 200 and < 300, WayBack: false } || !outcome.CarriedSession)
                return false;

            // Answers that carry a sign-in ended here on purpose are not reported
            // to it.
            return _session is null || (_session.SessionId is { } current && current != _endedAndHeld);
        }

        private void Hold(ConnectionEpisode summary)
        {
            _unsent.Enqueue(summary);
            while (_unsent.Count > SummariesKept) _unsent.Dequeue();
        }

        /// <summary>The circuit breaker has opened. When and why are kept, to name
        /// the side if it later takes the connection away.</summary>
        public void CircuitOpened(RequestEnding openedBy)
        {
            lock (_gate)
            {
                _breakOpenedAt = _clock.GetUtcNow();
                _breakOpenedBy = openedBy;
            }
        }

        /// <summary>This computer signed out on purpose. A signed-out state goes
        /// back to online, and the next session check is not held back.</summary>
        public void SignedOutHere()
        {
            var after = new After();
            lock (_gate)
            {
                _sessionCheckRestUntil = DateTimeOffset.MinValue;

                NoticeSleep(_clock.GetUtcNow(), after);

                if (_status == ConnectionStatus.SignedOutByRaldalio)
                    Enter(ConnectionStatus.Online, ConnectionSide.None, null, _clock.GetUtcNow(), after, "signed-out-here");
            }
            Run(after);
        }

        /// <summary>When everything recorded so far has been handed over in order.
        /// Used by a caller that is about to step away.</summary>
        public Task WhenLogged() { lock (_gate) return _logTail; }

        private void Tick()
        {
            var after = new After();
            lock (_gate)
            {
                // Once the monitor is disposed nothing more is recorded.
                if (_disposed) return;

                var now = _clock.GetUtcNow();

                // Before anything else: a clock that jumped is the machine having
                // been asleep.
                NoticeSleep(now, after);
                // The beat moves only after the check, so the gap that showed the sleep is
                // measured from the last real tick.
                _beatAt = now;

                var longest = LongestWait(now);
                // Each tick that sees a long wait moves this mark, and slow ends only
                // SlowClearsAfter after the last such tick.
                if (longest >= SlowAfter) _lastLongWaitAt = now;

                // A pending failure whose dwell has passed becomes not-connected only when
                // no answer and no pass have come in since its evidence.
                if (_pending is { } pending
                    && _status == ConnectionStatus.Online
                    && now - _since >= Dwell)
                {
                    _pending = null;
                    // An answer or pass newer than the evidence cancels the failure; the pending
                    // record is dropped either way.
                    if (_lastAnswerAt <= pending.EvidenceAt && _lastPassAt <= pending.EvidenceAt)
                        Enter(ConnectionStatus.NotConnected, pending.Side, pending.Cause, now, after);
                }

                switch (_status)
                {
                    case ConnectionStatus.Online:
                        // Slow also waits out the dwell, so a fresh online state is not taken away
                        // by a request that started before it.
                        if (longest >= SlowAfter && now - _since >= Dwell)
                        {
                            Enter(ConnectionStatus.Slow, ConnectionSide.None, null, now, after);

                            // A long wait is checked with a probe.
                            after.Probe = true;
                        }
                        break;

                    case ConnectionStatus.Slow:
                        // Judged by how long ago the last long wait was seen.
                        if (_lastLongWaitAt is { } lastWait && now - lastWait >= SlowClearsAfter)
                            Enter(ConnectionStatus.Online, ConnectionSide.None, null, now, after, "no-longer-slow");
                        break;

                    case ConnectionStatus.NotConnected:
                        // A due probe is skipped while one runs; the schedule is cleared so the
                        // probe that ends sets the next one.
                        if (now >= _nextProbeAt && !_ladderRunning)
                        {
                            _nextProbeAt = DateTimeOffset.MaxValue;
                            after.Probe = true;
                        }
                        break;
                }
            }
            Run(after);
        }

        private TimeSpan LongestWait(DateTimeOffset now)
        {
            var longest = TimeSpan.Zero;
            foreach (var start in _flights.Values)
            {
                var waited = now - start;
                if (waited > longest) longest = waited;
            }
            return longest;
        }

        /// <summary>Starts an automatic probe, unless one is running or probes are
        /// held; a held probe is only scheduled.</summary>
        private void StartLadder()
        {
            lock (_gate)
            {
                if (_ladderRunning) return;
                if (_disposed) return;

                if (ProbesHeld?.Invoke() == true)
                {
                    // A held probe is only put on the schedule, and only when nothing is
                    // scheduled, so holding never pushes an earlier probe later.
                    if (_status == ConnectionStatus.NotConnected && _nextProbeAt == DateTimeOffset.MaxValue)
                        _nextProbeAt = _clock.GetUtcNow() + NextInterval(_clock.GetUtcNow());
                    return;
                }

                // The flag is set under the lock before the probe starts, so a second call sees it
                // and does not start another.
                _ladderRunning = true;
            }

            _ = RunAutomaticAsync();
        }

        private async Task RunAutomaticAsync()
            => Apply(await LadderAsync().ConfigureAwait(false), automatic: true);

        /// <summary>A probe that confirms what an answer or the server suggested.</summary>
        private async Task ConfirmAsync()
            => Apply(await LadderAsync().ConfigureAwait(false), automatic: false, confirming: true);

        private async Task<ProbeLadderResult> LadderAsync()
        {
            try { return await _probe.RunLadderAsync().ConfigureAwait(false); }
            catch (Exception ex)
            {
                _logger?.LogDebug(ex, "A probe failed outright");
                // A probe that throws is taken as a plain failure with no steps, so the flags it
                // holds are still cleared in Apply.
                return new ProbeLadderResult(ProbeVerdict.NotConnected, Array.Empty<ProbeStep>(), false);
            }
        }

        private void Apply(ProbeLadderResult result, bool automatic, bool confirming = false)
        {
            var after = new After();
            lock (_gate)
            {
                var now = _clock.GetUtcNow();

                NoticeSleep(now, after);

                var was = _status;

                // Only the flag of the kind of probe that ended is cleared, so an automatic probe
                // and a confirmation can run side by side.
                if (automatic) _ladderRunning = false;
                if (confirming) _confirming = false;

                _episode?.Probed(result);

                switch (result.Verdict)
                {
                    case ProbeVerdict.SignedOut:
                        // The server refused the sign-in itself.
                        if (_status != ConnectionStatus.SignedOutByRaldalio)
                        {
                            _signedOutReason = result.Over;
                            Enter(ConnectionStatus.SignedOutByRaldalio, ConnectionSide.None, "signed-out", now, after);
                        }
                        break;

                    case ProbeVerdict.Passed:
                        _lastPassAt = now;
                        if (_status == ConnectionStatus.NotConnected) Passed(now, automatic, after);
                        break;

                    // A maintenance result drops earlier passes, so the return must be proven
                    // again after the window.
                    case ProbeVerdict.NotConnected when result.Maintenance:
                        _passes.Clear();
                        _wayBackAnswered = false;
                        Maintenance(result.MaintenanceEndsUtc, "probe-maintenance", now, after);
                        break;

                    // A held-back result neither counts nor clears the passes, so it never breaks
                    // a pair that is forming.
                    case ProbeVerdict.NotConnected when result.HeldForReturn:
                        // Held back, not failed: earlier passes are kept.
                        break;

                    default:
                        _passes.Clear();
                        _wayBackAnswered = false;
                        // A database that does not answer is blamed on slowness only while a
                        // network is there or its state is unknown.
                        var databaseSide = result.DatabaseNotAnswering && _network.IsAvailable is not false;
                        var side = databaseSide
                            ? ConnectionSide.NotAnsweringInTime
                            : SideOf(result.FailedStep);
                        if (_status == ConnectionStatus.NotConnected)
                        {
                            // While maintenance holds, the side stays maintenance.
                            if (!HoldsMaintenance(result)) SetSide(side, after);
                        }
                        else
                        {
                            // A failed probe alone takes the connection away only with a
                            // long wait in flight, or with no network at all.
                            if ((result.StepTimedOut || databaseSide) && LongestWait(now) > SlowAfter)
                                NotConnected(ConnectionSide.NotAnsweringInTime,
                                    result.StepTimedOut ? "probe-timeout" : "probe-database",
                                    now, after);
                            else if (_network.IsAvailable == false)
                                NotConnected(ConnectionSide.NoNetwork, "no-network", now, after);
                        }
                        break;
                }

                if (was == ConnectionStatus.NotConnected && _status == ConnectionStatus.NotConnected)
                {
                    if (result.Passed)
                    {
                        // One pass is not enough; the next probe comes a jittered
                        // distance after the earliest pass on record.
                        _nextProbeAt = _passes.Min(p => p.At) + ConfirmAfter();
                    }
                    else if (result.HeldForReturn)
                    {
                        var whenItEnds = now + PassesApart;
                        // An automatic probe always takes the new time; one asked for otherwise
                        // may only bring it forward.
                        if (automatic || whenItEnds < _nextProbeAt) _nextProbeAt = whenItEnds;
                    }
                    else
                    {
                        if (automatic) _nextProbeAt = now + NextInterval(now);

                        // The probe after the window was said to be over is not put off.
                        if (_probeAfterWindowAt > now && _probeAfterWindowAt < _nextProbeAt)
                            _nextProbeAt = _probeAfterWindowAt;
                    }
                }
            }
            Run(after);
        }

        // Maintenance still holds when the window has not been said to be over,
        // a network is there, and the probe failed on an answer that was not a
        // gateway page.
        private bool HoldsMaintenance(ProbeLadderResult result)
            => _side == ConnectionSide.Maintenance && !_windowSaidOver
               && _network.IsAvailable is not false
               && result.FailedStep is { Ending: ProbeStepEnding.AnsweredResult, GatewayPage: false };

        // The connection is back after two passes far enough apart, or after a
        // pass asked for by a person close to a recent automatic one.
        private void Passed(DateTimeOffset now, bool automatic, After after)
        {
            // A pass counts as a return when some earlier pass is at least PassesApart old, for
            // example passes at 0 s and 11 s; a person's pass also counts with an automatic one
            // under TryNowCountsWithin old.
            if (_passes.Any(prior => now - prior.At >= PassesApart)
                || (!automatic && _passes.Any(prior => prior.Automatic && now - prior.At < TryNowCountsWithin)))
            {
                _cameBackAt = now;
                Enter(ConnectionStatus.Online, ConnectionSide.None, null, now, after, "answering");
            }
            else
            {
                // A pass that does not complete a pair is stored, and is cleared again by any
                // failure or state change.
                _passes.Add(new Pass(now, automatic));
            }
        }

        private TimeSpan NextInterval(DateTimeOffset now)
        {
            // Probes run at the fast rate for a while and then fall back to the
            // slower one.
            var notConnectedSince = _inSightSince > _notConnectedSince ? _inSightSince : _notConnectedSince;
            var basic = now - notConnectedSince < FastProbesFor ? FastProbeEvery : SlowProbeEvery;
            // Jitter spreads the gap by up to 30% either way, for example 60 s becomes 42 to 78 s,
            // so many clients do not probe in step.
            return basic * (1 + (_random.NextDouble() * 2 - 1) * Jitter);
        }

        /// <summary>The wait before a confirming probe: the distance passes must
        /// be apart, with jitter, and never less than that.</summary>
        private TimeSpan ConfirmAfter()
        {
            var offset = _random.NextDouble() * 2 - 1;
            var after = PassesApart * (1 + offset * Jitter);
            // Only upward jitter is kept, so the gap is from PassesApart up to 1.3 times it, for
            // example 10 to 13 s.
            return after < PassesApart ? PassesApart : after;
        }

        /// <summary>The spread applied to probe intervals, as a fraction.</summary>
        public const double Jitter = 0.3;

        // Which side a failed probe step names, unless the network itself is gone.
        private ConnectionSide SideOf(ProbeStep? failed)
        {
            if (_network.IsAvailable == false) return ConnectionSide.NoNetwork;

            return failed?.Ending switch
            {
                ProbeStepEnding.NotAnsweredInTime => ConnectionSide.NotAnsweringInTime,
                ProbeStepEnding.AnsweredResult => ConnectionSide.NotAnswering,
                _ => ConnectionSide.CannotBeReached,
            };
        }

        private ConnectionSide Unreachable() =>
            _network.IsAvailable == false ? ConnectionSide.NoNetwork : ConnectionSide.CannotBeReached;

        private ConnectionSide BreakSide() => _breakOpenedBy switch
        {
            RequestEnding.GatewayResponse => ConnectionSide.NotAnswering,
            RequestEnding.Watchdog => ConnectionSide.NotAnsweringInTime,
            _ => Unreachable(),
        };

        // Whether the circuit opened before the connection last came back.
        private bool BreakBeganBeforeComingBack()
            => _breakOpenedAt is { } at && at < _cameBackAt;

        // One session check at a time, none while signed out, and none during the
        // rest after the server said the session is still ours.
        private bool TakeSessionCheck(DateTimeOffset now)
        {
            // A check that cannot be taken returns false and leaves nothing set, so the caller
            // starts nothing.
            if (_sessionCheckRunning || _status == ConnectionStatus.SignedOutByRaldalio || now < _sessionCheckRestUntil) return false;
            _sessionCheckRunning = true;
            return true;
        }

        private async Task CheckSessionAsync()
        {
            SessionAnswer result;
            try { result = await _probe.CheckSessionWhyAsync().ConfigureAwait(false); }
            catch (Exception ex)
            {
                _logger?.LogDebug(ex, "The session check failed outright");
                result = new SessionAnswer(SessionCheck.Unknown, Raldalio.Client.SessionOverReason.Unknown);
            }

            var after = new After();
            lock (_gate)
            {
                // The running flag is cleared first, whatever the answer, so a failed or unclear
                // check never blocks the next one.
                _sessionCheckRunning = false;
                var now = _clock.GetUtcNow();

                NoticeSleep(now, after);

                if (result.Check == SessionCheck.NotOurs && _status != ConnectionStatus.SignedOutByRaldalio)
                {
                    _signedOutReason = result.Over;
                    Enter(ConnectionStatus.SignedOutByRaldalio, ConnectionSide.None, "signed-out", now, after);
                }
                else if (result.Check == SessionCheck.StillOurs)
                {
                    // An unknown answer sets no rest, so the next 401 may ask again at once.
                    _sessionCheckRestUntil = now + SessionCheckRest;
                }
            }
            Run(after);
        }

        // The network changing is counted in the open run and checked with a probe
        // at once, debounced so a cable in and out does not ask twice running.
        private void OnNetworkChanged()
        {
            lock (_gate)
            {
                if (_disposed) return;

                if (_episode is not null)
                {
                    _episode.NetworkChanges++;
                    // NoNetworkSeen stays set for the run once any change found no network.
                    if (_network.IsAvailable == false) _episode.NoNetworkSeen = true;
                }

                // While signed out a network change starts no probe.
                if (_status == ConnectionStatus.SignedOutByRaldalio) return;

                var requestedAt = _clock.GetUtcNow();
                // Changes within NetworkSettle of the last probe that one started only count in
                // the run; they start no new probe.
                if (requestedAt - _lastNetworkProbeAt < NetworkSettle) return;

                _lastNetworkProbeAt = requestedAt;
            }

            StartLadder();
        }

        private void NotConnected(ConnectionSide side, string cause, DateTimeOffset now, After after)
        {
            switch (_status)
            {
                case ConnectionStatus.NotConnected:
                    SetSide(side, after);
                    break;
                case ConnectionStatus.Slow:
                    Enter(ConnectionStatus.NotConnected, side, cause, now, after);
                    break;
                case ConnectionStatus.Online:
                    // A failure within the dwell of an online state is only held as pending; the
                    // tick promotes it after the dwell unless an answer or a pass came in after
                    // it.
                    if (now - _since >= Dwell) Enter(ConnectionStatus.NotConnected, side, cause, now, after);
                    else _pending = new Pending(side, _pending?.Cause ?? cause, now);
                    break;
            }
        }

        // The server is in maintenance. An online or slow connection becomes not
        // connected at once; a not-connected one takes the maintenance side, and a
        // moved end time is reported as a change.
        private void Maintenance(DateTime? endsUtc, string cause, DateTimeOffset now, After after)
        {
            // Any fresh maintenance answer cancels an earlier "window is over", since the server
            // is still in maintenance.
            if (_status is ConnectionStatus.NotConnected or ConnectionStatus.Online or ConnectionStatus.Slow)
                _windowSaidOver = false;

            switch (_status)
            {
                case ConnectionStatus.NotConnected:
                    // A moved end time is reported only when the side was already maintenance;
                    // coming into maintenance from another side is already reported by the side
                    // change.
                    bool endsChanged = _side == ConnectionSide.Maintenance && _maintenanceEndsUtc != endsUtc;
                    _maintenanceEndsUtc = endsUtc;
                    SetSide(ConnectionSide.Maintenance, after);
                    // ??= keeps a message that SetSide already wrote in the same step.
                    if (endsChanged) after.Changed ??= $"{_status} ({_side}), its end moved";
                    break;
                case ConnectionStatus.Online:
                case ConnectionStatus.Slow:
                    _maintenanceEndsUtc = endsUtc;
                    Enter(ConnectionStatus.NotConnected, ConnectionSide.Maintenance, cause, now, after);
                    break;
            }
        }

        private void SetSide(ConnectionSide side, After after)
        {
            // An unchanged side raises no event and adds nothing to the run.
            if (side == _side) return;
            _side = side;
            _episode?.SideSeen(side);
            after.Changed = $"{_status} ({side})";
        }

        private void Enter(ConnectionStatus status, ConnectionSide side, string? cause,
            DateTimeOffset now, After after, string? endedBy = null)
        {
            var was = _status;

            // The time so far belongs to the state being left, so it is counted
            // before the change.
            if (now > _countedFrom) _episode?.Spent(was, now - _countedFrom);

            _status = status;
            _side = side;
            // Both the dwell and the time charged to the run start again from this moment.
            _since = _countedFrom = now;
            _pending = null;
            // Every way into a new state drops the evidence that belonged to the old one: a
            // pending failure, a way back found, and a window said to be over.
            _wayBackAnswered = false;
            _windowSaidOver = false;
            _probeAfterWindowAt = DateTimeOffset.MaxValue;
            after.Changed = $"{was} to {status}" + (side != ConnectionSide.None ? $" ({side})" : "")
                            + (cause != null ? $", {cause}" : "");

            switch (status)
            {
                case ConnectionStatus.Online:
                    _passes.Clear();
                    _timeouts.Clear();
                    _maintenanceEndsUtc = null;

                    // A sign-in ended here on purpose is kept, so answers carrying it
                    // are not reported to the server.
                    if (endedBy == "signed-out-here") _endedAndHeld = _endedSession;
                    _endedSession = null;

                    _nextProbeAt = DateTimeOffset.MaxValue;
                    if (_episode is { } closing)
                    {
                        _episode = null;
                        // An endedBy given by the caller names why the run closed; a return after
                        // probes closes as answering.
                        var summary = closing.Close(now, endedBy ?? "answering");
                        after.Log.Add(summary);
                        // Every closed run is written locally, but only one worth sending is held
                        // for the server.
                        if (closing.WorthSending) Hold(summary);
                    }
                    break;

                case ConnectionStatus.Slow:
                    Open(now)?.Reached(status, cause, side);
                    break;

                case ConnectionStatus.NotConnected:
                    Open(now)?.Reached(status, cause, side);
                    _notConnectedSince = now;
                    _passes.Clear();
                    // The first probe after losing the connection comes one jittered fast interval
                    // from now, for example 10 s with 0.3 jitter gives 7 to 13 s.
                    _nextProbeAt = now + NextInterval(now);
                    OpenLine(now, after);
                    break;

                case ConnectionStatus.SignedOutByRaldalio:
                    Open(now)?.Reached(status, cause, side);

                    // The sign-in that was ended.
                    _endedSession = _session?.SessionId;

                    // No probes are scheduled while signed out.
                    _nextProbeAt = DateTimeOffset.MaxValue;
                    _passes.Clear();
                    OpenLine(now, after);
                    break;
            }
        }

        /// <summary>The line a run's start produces, written once per run. It is
        /// taken under the lock, so it carries this run's values.</summary>
        private void OpenLine(DateTimeOffset now, After after)
        {
            var run = _episode;
            if (run is null || run.OpenWritten) return;
            run.OpenWritten = true;
            after.Log.Add(run.Snapshot());
        }

        /// <summary>Carries out what a transition decided, outside the lock: the
        /// event, the probes, and the writing of episodes.</summary>
        private void Run(After after)
        {
            if (after.Changed is { } changed)
            {
                _logger?.LogInformation("Connection: {Change}", changed);
                // A subscriber that throws is logged and swallowed, so one bad handler cannot stop
                // the probes, session checks and writes that follow.
                try { Changed?.Invoke(); }
                catch (Exception ex) { _logger?.LogWarning(ex, "A connection state subscriber failed"); }
            }

            // The probe and the checks are started after the event, outside the lock, because each
            // of them takes the lock again on its own.
            if (after.Probe) StartLadder();
            if (after.Confirm) _ = ConfirmAsync();
            if (after.CheckSession) _ = CheckSessionAsync();

            // Most transitions produce nothing to write, and this return spares them a second trip
            // through the lock.
            if (after.Log.Count == 0 && after.Summaries.Count == 0) return;

            // Each write starts only when the one before it is done. The tail is
            // moved only under the lock, so the order given is the order run.
            lock (_gate)
            {
                foreach (var episode in after.Log)
                    _logTail = _logTail.ContinueWith(_ => Safely(() => _episodes.Append(episode)), TaskScheduler.Default);
                foreach (var summary in after.Summaries)
                    _logTail = _logTail.ContinueWith(_ =>
                            Safely(() => _reporter?.ReportUnlisted(
                                SummaryContext, EpisodeLines.ToLine(summary), SummaryArea)),
                        TaskScheduler.Default);
            }
        }

        private void Safely(Action write)
        {
            try { write(); }
            catch (Exception ex) { _logger?.LogWarning(ex, "A connection episode could not be kept"); }
        }

        /// <summary>The title and area of a report that carries a kept episode.</summary>
        public const string SummaryContext = "Connection to Raldalio";
        public const string SummaryArea = "connectivity";

        private sealed record Pending(ConnectionSide Side, string? Cause, DateTimeOffset EvidenceAt);
        private sealed record Pass(DateTimeOffset At, bool Automatic);

        private bool _disposed;

        public void Dispose()
        {
            // Only the first call tears down; the flag is set under the lock so that a tick,
            // network change or probe already waiting on the gate sees it and returns without
            // recording or scheduling anything.
            lock (_gate) { if (_disposed) return; _disposed = true; }

            _network.Changed -= OnNetworkChanged;
            _tick.Dispose();
            Changed = null;
        }
    }
}
