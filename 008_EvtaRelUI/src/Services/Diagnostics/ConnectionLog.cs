using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>What the connection cost, per day. The counting, storing and sending
/// are <see cref="ScreenCountLog{TEntry, TBatch}"/>'s; this adds the connection's
/// own entry and batch shapes.</summary>
public sealed class ConnectionLog : ScreenCountLog<ConnectionEntry, ConnectionBatch>
{
    /// <summary>The kind every connection entry is counted under.</summary>
    public const string Calls   = "calls";

    readonly Guid _installId;
    readonly ISessionStorage _session;

    public ConnectionLog(
        Func<IRaldalioApiClient?> api,
        ISessionStorage session,
        Guid installId,
        IScreenCountStore<ConnectionEntry, ConnectionBatch>? store = null,
        TimeProvider? clock = null,
        Func<IConnectionState?>? connection = null,
        string? appVersion = null)
        : base(api, session, store, clock, connection, appVersion, null)
    {
        _installId = installId;
        _session = session;
    }

    /// <summary>Whether figures can be counted now: only with a session and a tenant.</summary>
    public bool Counting => _session.SessionId is not null && _session.TenantId is not null;

    /// <summary>Counts one set of finished calls into its day.</summary>
    public void Record(ConnectionEntry entry) => Count(entry);

    /// <summary>
    /// Every entry carries the Calls kind, so each day holds a single merged entry.
    /// </summary>
    protected override string ScreenOf(ConnectionEntry entry) => entry.Kind;
    protected override ConnectionEntry Merge(ConnectionEntry was, ConnectionEntry add) => Add(was, add);

    protected override ConnectionBatch Close(Guid batchId, DateTime fromUtc, DateTime toUtc,
        IReadOnlyList<ConnectionEntry> screens) =>
        new(batchId, fromUtc, toUtc, App, AppVersion, _installId, screens);

    protected override DateTime ToUtcOf(ConnectionBatch batch) => batch.ToUtc;
    protected override Task<bool> SendBatchAsync(IRaldalioApiClient api, ConnectionBatch batch) => api.SendConnectionsAsync(batch);

    public static ConnectionEntry Empty() => new(
        Calls, 0, 0, 0, 0, 0, 0, new int[ScreenLoadBands.Count], 0, 0, 0, 0);

    public static ConnectionEntry Add(ConnectionEntry a, ConnectionEntry b)
    {
        // The result always has ScreenLoadBands.Count bands. A shorter input counts as zeros and
        // bands past that count are dropped. With a count of 3, [1,2] plus [3] gives [4,2,0].
        var bands = new int[ScreenLoadBands.Count];
        for (var i = 0; i < bands.Length; i++)
            bands[i] = (i < a.Bands.Length ? a.Bands[i] : 0) + (i < b.Bands.Length ? b.Bands[i] : 0);
        // Every field is summed except SlowestMs, which keeps the larger of the two.
        return new ConnectionEntry(a.Kind,
            a.Calls + b.Calls, a.Failed + b.Failed, a.NetworkErrors + b.NetworkErrors,
            a.Timeouts + b.Timeouts, a.ServerErrors + b.ServerErrors, a.Retries + b.Retries,
            bands, a.RoundTripMs + b.RoundTripMs, Math.Max(a.SlowestMs, b.SlowestMs),
            a.CutOffs + b.CutOffs, a.CutOffMs + b.CutOffMs);
    }
}

/// <summary>Counts every round trip and how long the connection was cut, and hands
/// the figures to the <see cref="ConnectionLog"/>.</summary>
public sealed class ConnectionMeter(ConnectionLog log, TimeProvider? clock = null) : ICallHealth
{
    readonly object _gate = new();
    readonly TimeProvider _clock = clock ?? TimeProvider.System;
    ConnectionEntry _counts = ConnectionLog.Empty();
    readonly int[] _bands = new int[ScreenLoadBands.Count];
    DateTimeOffset? _cutSince;
    IConnectionState? _watched;

    /// <summary>Counts one round trip that finished.</summary>
    public void Ended(CallEnd end, int roundTripMs, int tries)
    {
        // A negative round trip counts as 0 ms.
        var ms = Math.Max(0, roundTripMs);
        lock (_gate)
        {
            // Only calls that crossed the wire feed the bands, the total and the slowest figures.
            // Network errors and timeouts count only as calls and failures.
            var measured = end is CallEnd.Answered or CallEnd.ServerError;   // they crossed the wire, and that is all they are given to say
            if (measured)
                _bands[ScreenLoadBands.Of(ms)]++;
            _counts = _counts with
            {
                Calls = _counts.Calls + 1,
                Failed = _counts.Failed + (end != CallEnd.Answered ? 1 : 0),
                NetworkErrors = _counts.NetworkErrors + (end == CallEnd.NetworkError ? 1 : 0),
                Timeouts = _counts.Timeouts + (end == CallEnd.TimedOut ? 1 : 0),
                ServerErrors = _counts.ServerErrors + (end == CallEnd.ServerError ? 1 : 0),
                Retries = _counts.Retries + Math.Max(0, tries - 1),
                RoundTripMs = _counts.RoundTripMs + (measured ? ms : 0),
                SlowestMs = measured ? Math.Max(_counts.SlowestMs, ms) : _counts.SlowestMs,
            };
        }
    }

    /// <summary>Watches the connectivity state once: a cut is counted when the
    /// connection is first seen lost, its length when it is first seen back.</summary>
    public void Watch(IConnectionState state)
    {
        lock (_gate)
        {
            // Only the first state is watched; later calls do nothing.
            if (_watched is not null) return;
            _watched = state;
        }
        // Subscribing happens outside the lock. Saw is called at once so a connection that is
        // already lost counts straight away.
        state.Changed += () => Saw(state.Status);
        Saw(state.Status);
    }

    public void Saw(ConnectionStatus status)
    {
        var now = _clock.GetUtcNow();
        lock (_gate)
        {
            if (status == ConnectionStatus.NotConnected)
            {
                // Only the first NotConnected opens a cut; repeats while cut add nothing.
                if (_cutSince is null) { _cutSince = now; _counts = _counts with { CutOffs = _counts.CutOffs + 1 }; }
                return;
            }
            if (_cutSince is { } cutSince)
            {
                // For a cut seen at 10:00:00.000 and back at 10:00:02.500, this adds 2500 ms. A
                // clock that went backwards adds 0.
                _counts = _counts with { CutOffMs = _counts.CutOffMs + Math.Max(0L, (long)(now - cutSince).TotalMilliseconds) };
                _cutSince = null;
            }
        }
    }

    /// <summary>Hands the open figures to the log. A still-open cut is counted up
    /// to now, not dropped; records nothing while the log is not counting.</summary>
    public void Flush()
    {
        // While the log is not counting, the figures stay here and keep growing until a later
        // flush.
        if (!log.Counting) return;
        ConnectionEntry counted;
        var now = _clock.GetUtcNow();
        lock (_gate)
        {
            if (_cutSince is { } cutSince)
            {
                _counts = _counts with { CutOffMs = _counts.CutOffMs + Math.Max(0L, (long)(now - cutSince).TotalMilliseconds) };
                // The open cut restarts at now, so the next flush or reconnect counts only the
                // time after this. CutOffs is not raised again, so one cut split across flushes
                // still counts once.
                _cutSince = now;
            }
            // With no calls and no cut there is nothing to record.
            if (_counts.Calls == 0 && _counts.CutOffs == 0 && _counts.CutOffMs == 0) return;
            // The bands are copied because the live array is cleared just below.
            counted = _counts with { Bands = _bands.ToArray() };
            _counts = ConnectionLog.Empty();
            Array.Clear(_bands);
        }
        // This is recorded outside the lock. If Record throws, these figures are gone, since the
        // counts were already reset.
        try { log.Record(counted); }
        catch { /* keep living */ }
    }
}
