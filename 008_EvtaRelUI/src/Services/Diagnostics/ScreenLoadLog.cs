using System.Runtime.CompilerServices;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>How long a user waited for each screen — and how much of that wait the server was</summary>
/// <remarks>
/// <para>
/// A roll-up, not a log. The waits that share a screen and a tenant are folded into one set of
/// counters before anything leaves this machine.
/// </para>
/// <para>
/// Held here, and in the store where there is one, until the server has taken it. Whatever has
/// waited longer than <see cref="KeepFor"/> is given up.
/// </para>
/// </remarks>
public sealed class ScreenLoadLog
{
    private readonly object _gate = new();
    /// <summary>
    /// Only one send runs at a time; a second caller that finds it taken returns at once instead of
    /// queueing behind it.
    /// </summary>
    private readonly SemaphoreSlim _sending = new(1, 1);

    private readonly Func<IRaldalioApiClient> _api;
    private readonly ISessionStorage _session;
    private readonly IScreenLoadStore? _store;
    private readonly TimeProvider _clock;
    private readonly Func<IConnectionState>? _connection;
    private readonly string _appVersion;

    private readonly Dictionary<Guid, OpenScreenLoads> _open = [];
    private readonly List<HeldScreenLoads> _held = [];

    /// <summary>The client the picture is gathered on</summary>
    public string App { get; }

    /// <summary>How long a session's records collect before being delivered</summary>
    public static readonly TimeSpan SendAfter = TimeSpan.FromHours(4);

    /// <summary>How long nothing may wait before it is given up</summary>
    public static readonly TimeSpan KeepFor = TimeSpan.FromDays(7);

    public ScreenLoadLog(Func<IRaldalioApiClient> api, ISessionStorage session,
                         IScreenLoadStore? store = null, TimeProvider? clock = null,
                         Func<IConnectionState>? connection = null, string? appVersion = null,
                         string? app = null)
    {
        _api = api;
        _session = session;
        _store = store;
        _clock = clock ?? TimeProvider.System;
        _connection = connection;
        _appVersion = appVersion
            ?? typeof(ScreenLoadLog).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        App = AuditApps.Filter(app) ?? "desktop";

        // What was stored is restored before anything is pruned, so batches left by an earlier run
        // are still delivered or aged out.
        var saved = _store?.Read();
        if (saved is not null)
        {
            // One open batch per tenant; a duplicate tenant in the file keeps the last one read.
            foreach (var open in saved.Open) _open[open.TenantId] = open;
            _held.AddRange(saved.Held);
        }
        // Whatever aged out while nothing was running is given up at once, what came back that is
        // recent enough still goes.
        LetGoOfOld(Now);
    }

    /// <summary>What has been waited on and has not been sent yet, still being gathered</summary>
    public IReadOnlyList<OpenScreenLoads> Open
    {
        get { lock (_gate) return [.. _open.Values]; }
    }

    /// <summary>What has been waited on and was never sent, kept until it is</summary>
    public IReadOnlyList<HeldScreenLoads> Held
    {
        get { lock (_gate) return [.. _held]; }
    }

    private DateTime Now => _clock.GetUtcNow().UtcDateTime;

    /// <summary>A screen the signed-in user has opened and waited for</summary>
    /// <param name="screen">The screen</param>
    /// <param name="ms">How long the user waited</param>
    /// <param name="serverMs">The part of that wait the server was busy, at most the wait itself</param>
    /// <param name="calls">How many calls it took</param>
    /// <param name="leftEarly">Whether the user went again before this landed</param>
    public void Record(string screen, int ms, int serverMs, int calls, bool leftEarly)
    {
        // Nothing is recorded without both a session and a tenant, since batches are keyed by
        // tenant.
        if (_session.SessionId is not { } session || _session.TenantId is not { } tenant) return;
        if (string.IsNullOrWhiteSpace(screen)) return;

        var now = Now;
        bool old;
        lock (_gate)
        {
            var batch = _open.GetValueOrDefault(tenant)
                ?? new OpenScreenLoads(tenant, now, now, []);

            // Entries are immutable, so the list is copied and the changed entry replaced rather
            // than edited in place.
            var screens = batch.Screens.ToList();
            var found = screens.FindIndex(s => s.Screen == screen);
            var was = found >= 0
                ? screens[found]
                : new ScreenLoadEntry(screen, 0, 0, 0L, 0L, 0, 0, new int[ScreenLoadBands.Count]);
            // The bands are cloned so the entry already stored, and any copy handed out by Open,
            // keeps its own counts.
            var bands = (int[])was.Bands.Clone();
            bands[ScreenLoadBands.Of(ms)]++;

            var entry = new ScreenLoadEntry(
                screen,
                Opens: was.Opens + 1,
                LeftEarly: was.LeftEarly + (leftEarly ? 1 : 0),
                TotalMs: was.TotalMs + Math.Max(0, ms),
                ServerMs: was.ServerMs + Math.Clamp(serverMs, 0, Math.Max(0, ms)),
                Calls: was.Calls + Math.Max(0, calls),
                SlowestMs: Math.Max(was.SlowestMs, ms),
                Bands: bands);

            if (found >= 0) screens[found] = entry; else screens.Add(entry);

            batch = batch with { ToUtc = now, Screens = screens };
            _open[tenant] = batch;
            // A batch is sent once its first record is SendAfter old, e.g. first at 09:00 and
            // another at 13:05 triggers a send.
            old = now - batch.FromUtc >= SendAfter;
            // Written on every record, so a crash loses at most the record in flight.
            Persist();
        }
        // Fire and forget, outside the lock; SendAsync takes the lock itself and may await the
        // network.
        if (old) _ = SendAsync();
    }

    /// <summary>Closes what has been gathered for the tenant and delivers everything held for it</summary>
    public async Task SendAsync()
    {
        if (_session.SessionId is null || _session.TenantId is not { } tenant) return;
        // Skipped while the connection pauses polls; the open batch stays open and keeps
        // collecting.
        if (_connection?.Invoke()?.PausesPolls == true) return;   // held over, delivered on the next pass

        if (!await _sending.WaitAsync(0)) return;                 // already sending
        try
        {
            List<HeldScreenLoads> mine;
            lock (_gate)
            {
                LetGoOfOld(Now);

                // The open batch gets a fresh id only when it is closed into held, so a retried
                // held batch keeps the same id each time.
                if (_open.Remove(tenant, out var open) && open.Screens.Count > 0)
                {
                    _held.Add(new HeldScreenLoads(tenant, new ScreenLoadBatch(
                        BatchId: Guid.NewGuid(),
                        FromUtc: open.FromUtc,
                        ToUtc: open.ToUtc,
                        App: App,
                        AppVersion: _appVersion,
                        Screens: open.Screens)));
                }
                Persist();
                // A snapshot of this tenant's batches, sent outside the lock so Record is not
                // blocked by the network.
                mine = [.. _held.Where(h => h.TenantId == tenant)];
            }

            foreach (var held in mine)
            {
                // A batch the server will not take stays held, and the rest wait with it.
                bool ok;
                try { ok = await _api().SendScreenLoadsAsync(held.Batch); }
                catch { ok = false; }
                // Stops at the first failure so batches go in the order they were held.
                if (!ok) break;

                lock (_gate)
                {
                    _held.Remove(held);
                    Persist();
                }
            }
        }
        finally
        {
            _sending.Release();
        }
    }

    /// <summary>Gives up whatever has waited longer than <see cref="KeepFor"/></summary>
    private void LetGoOfOld(DateTime now)
    {
        lock (_gate)
        {
            // Held batches age by their last record, not their first; one exactly KeepFor old is
            // kept.
            var dropped = _held.RemoveAll(h => now - h.Batch.ToUtc > KeepFor);
            foreach (var open in _open.Values.Where(o => now - o.ToUtc > KeepFor).ToList())
            {
                _open.Remove(open.TenantId);
                dropped++;
            }
            if (dropped > 0) Persist();
        }
    }

    /// <summary>
    /// Called only with _gate held, so the file is written from a consistent view.
    /// </summary>
    private void Persist()
        => _store?.Write(new ScreenLoadFile([.. _open.Values], [.. _held]));
}
