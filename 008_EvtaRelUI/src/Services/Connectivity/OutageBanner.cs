/*
 * Watches the connection state, the optional try-now gate and the optional planned stop, and
 * recomputes the band whenever any of them signals or its one-shot timer wakes. Recompute reads
 * every input under the lock, chooses the planned-stop wording or the plain wording, and raises
 * Changed outside the lock only when the sentence text differs. The say-once announcement becomes
 * due when the sentence first appears in an outage. TakeAnnouncement, the sentence disappearing,
 * or a return to Online clears it. Dispose stops the timer and detaches the handlers.
 */
using Raldalio.Client;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>The new UX's note that Raldalio cannot be reached now — the view model owning the
/// decisions, so the page has none. The note is announced once per outage.</summary>
public sealed class OutageBanner : IDisposable
{
    private readonly IConnectionState _connection;
    private readonly TryNowGate? _tryNow;
    private readonly TimeProvider _clock;
    private readonly ILogger<OutageBanner>? _logger;
    private readonly PlannedOutage? _planned;
    private readonly ITimer? _timer;
    private readonly TimeSpan _showAfter;
    private string? _sentence;
    private bool _announcedThisOutage;
    private bool _announcementDue;
    private bool _disposed;
    private readonly Func<bool> _keepsTyping;
    private bool _keeps;
    /// <summary>
    /// Guards every mutable field, so each property read sees the values from a single recompute.
    /// </summary>
    private readonly Lock _gate = new();
    private string _lead = OutageBannerRules.Lead;
    private string _rest = OutageBannerRules.SaveAgainRest;

    public OutageBanner(IConnectionState connection, bool on, Func<bool> keepsTyping, TryNowGate? tryNow = null, TimeProvider? clock = null, ILogger<OutageBanner>? logger = null, PlannedOutage? planned = null, TimeSpan? showAfter = null)
    {
        _showAfter = showAfter ?? OutageBannerRules.ShowAfter;
        _connection = connection;
        _tryNow = tryNow;
        _planned = planned;
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
        On = on;
        _keepsTyping = keepsTyping ?? throw new ArgumentNullException(nameof(keepsTyping));
        // A band that is off never calls the keepsTyping delegate.
        _keeps = on && _keepsTyping();
        if (!on) return;
        // Created unarmed, with an infinite due time. Recompute arms it to fire once when the
        // showing delay runs out.
        _timer = _clock.CreateTimer(_ => Recompute(), null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        _connection.Changed += Recompute;
        if (_tryNow is not null) _tryNow.Changed += Recompute;
        if (_planned is not null) _planned.Changed += Recompute;
        // An initial pass after subscribing, so the band reflects the state at construction and
        // not only later changes.
        Recompute();
    }

    /// <summary>A band that never shows.</summary>
    public static OutageBanner Off(IConnectionState connection) => new(connection, on: false, keepsTyping: false);

    public OutageBanner(IConnectionState connection, bool on, bool keepsTyping, TryNowGate? tryNow = null, TimeProvider? clock = null, ILogger<OutageBanner>? logger = null, PlannedOutage? planned = null, TimeSpan? showAfter = null)
        : this(connection, on, () => keepsTyping, tryNow, clock, logger, planned, showAfter)
    {
    }

    /// <summary>Whether the band is switched on at all — fixed at construction.</summary>
    public bool On { get; }

    /// <summary>Whether a note can currently still be added and kept.</summary>
    public bool KeepsTyping { get { lock (_gate) return _keeps; } }

    /// <summary>The band's sentence, or nothing while it does not show.</summary>
    public string? Sentence { get { lock (_gate) return _sentence; } }

    /// <summary>The band's lead sentence on its own.</summary>
    public string Lead { get { lock (_gate) return _lead; } }

    /// <summary>The band's second sentence on its own.</summary>
    public string Rest { get { lock (_gate) return _rest; } }

    /// <summary>Whether the band's say-once sentence is waiting to be heard.</summary>
    public bool AnnouncementDue { get { lock (_gate) return _announcementDue && _sentence is not null; } }

    /// <summary>The band's shape changed.</summary>
    public event Action? Changed;

    /// <summary>Take the band's say-once sentence, if it is due — nothing otherwise.</summary>
    public string? TakeAnnouncement()
    {
        lock (_gate)
        {
            if (!_announcementDue || _sentence is null) return null;
            _announcementDue = false;
            // Marks the outage as announced, so a sentence that vanishes and reappears before the
            // connection returns to Online is not announced again.
            _announcedThisOutage = true;
            return _sentence;
        }
    }

    private void Recompute()
    {
        if (!On) return;
        bool changed;
        lock (_gate)
        {
            if (_disposed) return;
            var now = _clock.GetUtcNow();
            var status = _connection.Status;
            var since = _connection.Since;
            var checking = _tryNow?.IsChecking ?? false;
            var planned = _planned?.Current;
            // During a planned stop the band shows as soon as the connection is not connected,
            // with no showing delay.
            var shows = planned is not null
                ? status == ConnectionStatus.NotConnected && !checking
                : OutageBannerRules.Shows(status, since, now, checking, _showAfter);
            var keeps = _keepsTyping();
            var lead = planned is not null ? PlannedOutageRules.Lead(planned, now.UtcDateTime) : OutageBannerRules.Lead;
            var rest = planned is not null ? PlannedOutageRules.Rest(keeps) : OutageBannerRules.Rest(keeps);
            var sentence = shows ? lead + " " + rest : null;
            // For example, since 10:00:00, now 10:00:20 and a 60-second delay give 40 seconds, so
            // the timer wakes at 10:01:00, when Shows passes. After that the value is zero or less
            // and the timer is disarmed.
            var untilShown = since + _showAfter - now;
            var wake = status == ConnectionStatus.NotConnected && untilShown > TimeSpan.Zero ? untilShown : Timeout.InfiniteTimeSpan;
            // Only Online resets the once-per-outage memory.
            if (status == ConnectionStatus.Online)
            {
                _announcedThisOutage = false;
                _announcementDue = false;
            }
            // Only the sentence text is compared, so changes to KeepsTyping, Lead or Rest while
            // the band is hidden raise no event.
            changed = sentence != _sentence;
            if (sentence is not null && _sentence is null && !_announcedThisOutage) _announcementDue = true;
            if (sentence is null) _announcementDue = false;
            _sentence = sentence;
            _keeps = keeps;
            _lead = lead;
            _rest = rest;
            _timer?.Change(wake, Timeout.InfiniteTimeSpan);
        }
        // Raised after the lock is released, so subscriber work does not run while the lock is
        // held.
        if (changed) Raise();
    }

    private void Raise()
    {
        // A failing subscriber is logged and does not propagate back into the timer callback or
        // the source's event.
        try { Changed?.Invoke(); }
        catch (Exception ex) { _logger?.LogWarning(ex, "An outage band subscriber failed"); }
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            // Set under the lock, so a Recompute already waiting for the lock returns early and
            // does not re-arm the disposed timer.
            _disposed = true;
        }
        _timer?.Dispose();
        if (!On) return;
        _connection.Changed -= Recompute;
        if (_tryNow is not null) _tryNow.Changed -= Recompute;
        if (_planned is not null) _planned.Changed -= Recompute;
    }
}
