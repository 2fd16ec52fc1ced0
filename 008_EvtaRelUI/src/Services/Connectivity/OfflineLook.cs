using Raldalio.Client;
using Raldalio.Client.Offline;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>The app's offline look, composed of the parts that decide it: whether it is on for the
/// screens, whether a planned stop is set, the state of the connection, and whether the reader is in
/// an offline sitting.</summary>
public sealed partial class OfflineLook : IDisposable
{
    private readonly IConnectionState _connection;
    private readonly OutageBanner _banner;
    private readonly PlannedOutage _planned;
    private readonly IOfflineSitting _sitting;
    private readonly ISessionStorage? _session;
    private readonly AuthFlow? _auth;
    private readonly TimeProvider _clock;
    private readonly ILogger<OfflineLook>? _logger;
    private readonly Lock _gate = new();
    private bool _wears;
    private bool _shownThisOutage;
    private OfflineReason _reason;
    private bool _disposed;

    public OfflineLook(IConnectionState connection, OutageBanner banner, PlannedOutage planned, IOfflineSitting sitting, ISessionStorage? session, AuthFlow? auth, bool on, TimeProvider? clock = null, ILogger<OfflineLook>? logger = null)
    {
        _connection = connection;
        _banner = banner;
        _planned = planned;
        _sitting = sitting;
        _session = session;
        _auth = auth;
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
        On = on;
        // The sitting is watched even when the look is off, so an offline sitting can still be
        // reflected; the connection, band, planned stop and session are watched only while on.
        _sitting.Changed += Recompute;
        if (on)
        {
            _connection.Changed += Recompute;
            _banner.Changed += Recompute;
            _planned.Changed += Recompute;
            if (_session is not null) _session.SessionChanged += Recompute;
        }
        // Sign-out is always watched, whether on or off, so the once-per-outage notice can be
        // reset.
        if (_auth is not null) _auth.Cleared += SignedOut;
        // Computes the first state at construction, so Wears and Reason are set before any event
        // arrives.
        Recompute();
    }

    /// <summary>Whether the look belongs to this session at all — fixed at construction.</summary>
    public bool On { get; }

    /// <summary>Whether the look is worn now.</summary>
    public bool Wears { get { lock (_gate) return _wears; } }

    /// <summary>Why it is worn — the honest difference between no network and Raldalio resting.</summary>
    public OfflineReason Reason { get { lock (_gate) return _reason; } }

    /// <summary>Whether the layout should say the offline notice — worn, and not yet given this outage.</summary>
    public bool NoticeDue { get { lock (_gate) return OfflineLookRules.NoticeDue(_wears, _shownThisOutage); } }

    /// <summary>The look's shape changed — which is all the layout reads the look for.</summary>
    public event Action? Changed;

    /// <summary>Take this outage's offline notice, which is due exactly once.</summary>
    public bool TakeNotice()
    {
        lock (_gate)
        {
            // Checked and set under one lock, so two callers racing for the notice cannot both
            // take it.
            if (!OfflineLookRules.NoticeDue(_wears, _shownThisOutage)) return false;
            _shownThisOutage = true;
        }
        // Raised outside the lock, so a subscriber that reads the look back cannot deadlock on the
        // gate.
        Raise();
        return true;
    }

    /// <summary>The moment the language calls for now — wording the layout never does for itself. When
    /// Raldalio stopped answering is only given while the connection is down.</summary>
    public OfflineMoment Moment()
    {
        var now = _clock.GetUtcNow();
        var status = _connection.Status;
        var side = _connection.Side;
        // A booked planned stop wins; otherwise a maintenance answer from the connection is turned
        // into a window at its stated end.
        var planned = _planned.Current
            ?? (side == ConnectionSide.Maintenance ? PlannedOutageRules.FromRaldalio(_connection.MaintenanceEndsUtc, now.UtcDateTime) : null);
        // DateTimeOffset.MinValue counts as no known time, so the notice never claims Raldalio
        // stopped answering at the minimum date.
        var notAnsweringSince = status == ConnectionStatus.NotConnected && _connection.Since > DateTimeOffset.MinValue ? _connection.Since : (DateTimeOffset?)null;
        var sitting = _sitting.Phase != OfflineSittingPhase.None;
        return new OfflineMoment(Reason: Reason, InSitting: sitting, Side: side, Planned: planned, NotAnsweringSince: notAnsweringSince, CopyMadeUtc: sitting ? _sitting.AsOf?.BuiltAtUtc : null, KeepsTyping: _banner.KeepsTyping, NowUtc: now);
    }

    private void SignedOut()
    {
        lock (_gate)
        {
            if (_disposed) return;
            // Signing out makes the notice due again for the same outage.
            _shownThisOutage = false;
        }
        Recompute(signedOut: true);
    }
    private void Recompute() => Recompute(signedOut: false);

    /// <summary>Works the look out again from its parts, and says so when its shape changed. A good
    /// ending makes the next outage's notice due again.</summary>
    private void Recompute(bool signedOut)
    {
        var status = _connection.Status;
        var inSitting = _sitting.Phase != OfflineSittingPhase.None;
        var planned = _planned.Current is not null || _connection.Side == ConnectionSide.Maintenance;
        var signedIn = !signedOut && (_session?.SessionId is not null || _auth?.UserAccountId is not null);
        bool changed;
        lock (_gate)
        {
            if (_disposed) return;
            var wears = OfflineLookRules.Wears(inSitting, On, signedIn, status,
                minutePassed: _banner.Sentence is not null, planned, woreIt: _wears);
            var reason = OfflineLookRules.Reason(_connection.Side, planned);
            if (OfflineLookRules.OutageOver(inSitting, status)) _shownThisOutage = false;
            changed = wears != _wears || reason != _reason;
            _wears = wears;
            _reason = reason;
        }
        if (changed) Raise();
    }

    private void Raise()
    {
        // A failing subscriber is logged rather than thrown, so the rest of the recompute or
        // dispose path still completes.
        try { Changed?.Invoke(); }
        catch (Exception ex) { _logger?.LogWarning(ex, "An offline look subscriber failed"); }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            // Dispose runs its unsubscribing once; later calls return here.
            if (_disposed) return;
            _disposed = true;
        }
        _sitting.Changed -= Recompute;
        if (On)
        {
            _connection.Changed -= Recompute;
            _banner.Changed -= Recompute;
            _planned.Changed -= Recompute;
            if (_session is not null) _session.SessionChanged -= Recompute;
        }
        if (_auth is not null) _auth.Cleared -= SignedOut;
    }
}
