using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Raldalio.Application.DTOs.Management;
using Raldalio.Client;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// Keeps, across a restart, the day's screen counts tenant by tenant, in two forms:
/// <b>open</b> (still counting) and <b>held</b> (closed into a batch, not yet taken by the server).
/// </summary>
public interface IScreenCountStore<TEntry, TBatch>
    where TEntry : class
    where TBatch : class
{
    /// <summary>
    /// Null means nothing was saved or nothing could be read; the constructor then starts with no
    /// open and no held counts.
    /// </summary>
    ScreenCountFile<TEntry, TBatch>? Read();
    /// <summary>
    /// Always receives the whole file, both forms, so each write replaces what was stored before.
    /// </summary>
    void Write(ScreenCountFile<TEntry, TBatch> file);

    /// <summary>
    /// Fire-and-forget keep-alive of the day's counts at app close.
    /// </summary>
    void KeepAlive(ScreenCountFile<TEntry, TBatch> file);
}

/// <summary>The stored open and held forms.</summary>
public sealed record ScreenCountFile<TEntry, TBatch>(
    IReadOnlyList<OpenScreenCounts<TEntry>> Open,
    IReadOnlyList<HeldScreenCounts<TBatch>> Held)
    where TEntry : class
    where TBatch : class;

/// <summary>A tenant's <b>open</b> form — the counts they're producing today, from the first
/// count at <paramref name="FromUtc"/> to the latest at <paramref name="ToUtc"/>.</summary>
public sealed record OpenScreenCounts<TEntry>(
    Guid TenantId,
    DateTime FromUtc,
    DateTime ToUtc,
    IReadOnlyList<TEntry> Screens);

/// <summary>A tenant's <b>held</b> form — counts closed into a batch and carried intact until
/// a send takes them.</summary>
public sealed record HeldScreenCounts<TBatch>(Guid TenantId, TBatch Batch);

/// <summary>Keeps the client's open and held screen counts and sends them up.</summary>
public abstract class ScreenCountLog<TEntry, TBatch>
    where TEntry : class
    where TBatch : class
{
    /// <summary>The wait before a tenant's open counts are closed and sent — see <see cref="ScreenLoadLog.SendAfter"/>.</summary>
    public static readonly TimeSpan SendAfter = ScreenLoadLog.SendAfter;

    /// <summary>How long counts are carried forward — see <see cref="ScreenLoadLog.KeepFor"/>.</summary>
    public static readonly TimeSpan KeepFor = ScreenLoadLog.KeepFor;

    /// <summary>
    /// Guards both _open and _held. Every read or change of either, and every Persist, happens
    /// under it.
    /// </summary>
    private readonly object _gate = new();

    /// <summary>One send at a time, or two sends could hand the server the same batch twice.</summary>
    private readonly SemaphoreSlim _sending = new(1, 1);

    /// <summary>
    /// A tenant has at most one open form; a new count for that tenant merges into it.
    /// </summary>
    private readonly Dictionary<Guid, OpenScreenCounts<TEntry>> _open = [];
    /// <summary>
    /// Kept in the order batches were closed, and SendAsync sends them in this order.
    /// </summary>
    private readonly List<HeldScreenCounts<TBatch>> _held = [];

    private readonly Func<IRaldalioApiClient> _api;
    private readonly ISessionStorage _session;
    private readonly IScreenCountStore<TEntry, TBatch>? _store;
    private readonly TimeProvider _clock;
    private readonly Func<Connectivity.IConnectionState?>? _connection;

    protected ScreenCountLog(
        Func<IRaldalioApiClient> api,
        ISessionStorage session,
        IScreenCountStore<TEntry, TBatch>? store,
        TimeProvider? clock,
        Func<Connectivity.IConnectionState?>? connection,
        string? appVersion,
        string? app = null)
    {
        _api = api;
        _session = session;
        _store = store;
        _clock = clock ?? TimeProvider.System;

        _connection = connection;
        AppVersion = appVersion ?? GetType().Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        App = AuditApps.Filter(app) ?? "desktop";

        // Restore what was saved, then drop whatever has grown too old.
        var saved = _store?.Read();
        if (saved is not null)
        {
            foreach (var open in saved.Open)
            {
                _open[open.TenantId] = open;
            }

            _held.AddRange(saved.Held);
        }

        // A restored file can hold counts older than KeepFor, so they are dropped before anything
        // is counted or sent.
        LetGoOfOld(Now);
    }

    /// <summary>
    /// The client's version.
    /// </summary>
    protected string AppVersion { get; }

    /// <summary>This surface's name — see <see cref="AuditApps"/>; defaults to <c>desktop</c>.</summary>
    public string App { get; }

    /// <summary>
    /// What's being counted now, tenant by tenant.
    /// </summary>
    public IReadOnlyList<OpenScreenCounts<TEntry>> Open
    {
        get
        {
            lock (_gate)
            {
                // Returns a copy taken under the lock, so callers can enumerate it while counting
                // goes on.
                return [.. _open.Values];
            }
        }
    }

    /// <summary>
    /// Counts closed into a batch and waiting for the server to take them.
    /// </summary>
    public IReadOnlyList<HeldScreenCounts<TBatch>> Held
    {
        get
        {
            lock (_gate)
            {
                return [.. _held];
            }
        }
    }

    private DateTime Now => _clock.GetUtcNow().UtcDateTime;

    #region Syntax

    /// <summary>
    /// A screen just opened — merged into the tenant's open counts at once, and the file
    /// re-written. Once the open form is <see cref="SendAfter"/> old, a send is started.
    /// Nothing is counted without a session, a tenant and a screen.
    /// </summary>
    protected void Count(TEntry entry)
    {
        var screen = ScreenOf(entry);
        var identity = _session.SessionId;
        var tenant = _session.TenantId;
        // A missing session or tenant, or a blank screen name, leaves the counts and the file
        // untouched.
        if (identity is null || tenant is null || string.IsNullOrWhiteSpace(screen))
        {
            return;
        }

        var now = Now;
        bool flush;
        lock (_gate)
        {
            // A first count starts the open form with FromUtc and ToUtc both set to now.
            var open = _open.GetValueOrDefault(tenant.Value)
                ?? new OpenScreenCounts<TEntry>(tenant.Value, FromUtc: now, now, []);

            var screens = open.Screens.ToList();
            // Screens match by exact string equality, so each screen has one entry in the open
            // form.
            var at = screens.FindIndex(s => ScreenOf(s) == screen);
            if (at >= 0)
            {
                screens[at] = Merge(screens[at], entry);
            }
            else
            {
                screens.Add(entry);
            }

            // Only ToUtc moves forward. FromUtc stays at the first count, so the form's age keeps
            // growing.
            open = open with {ToUtc = now, Screens = screens};
            _open[tenant.Value] = open;

            // Measured from the first count. With a 24-hour SendAfter, a form started at 09:00
            // triggers a send on the first count at or after 09:00 the next day.
            flush = now - open.FromUtc >= SendAfter;
            // Written inside the lock, so the file matches memory at the moment of each change.
            Persist();
        }

        if (flush)
        {
            // Not awaited, so counting never waits on the network.
            _ = SendAsync();
        }
    }

    /// <summary>
    /// Closes the tenant's open counts into a held batch, then sends every held batch for the
    /// tenant, in order, until one doesn't take. An unreachable server is not an error: the
    /// batches stay held for the next send.
    /// </summary>
    public async Task SendAsync()
    {
        // No session or tenant, nothing to send.
        if (_session.SessionId is null || _session.TenantId is not { } tenant)
        {
            return;
        }

        // A paused connection sends nothing; what's held stays held.
        var connection = _connection?.Invoke();
        if (connection?.PausesPolls == true)
        {
            return;
        }

        // Does not wait. If a send is already running, this call returns at once, and what it
        // would have closed stays open for a later call.
        if (!await _sending.WaitAsync(0))
            return;
        try
        {
            List<HeldScreenCounts<TBatch>> due;
            lock (_gate)
            {
                LetGoOfOld(Now);

                // An open form with no screens is discarded rather than held.
                if (_open.Remove(tenant, out var open) && open.Screens.Count > 0)
                {
                    _held.Add(new HeldScreenCounts<TBatch>(
                        tenant,
                        Close(Guid.NewGuid(), open.FromUtc, open.ToUtc, open.Screens)));
                }

                // Saved before any network call, so the newly closed batch survives a restart
                // mid-send.
                Persist();

                // A snapshot, so other code can change _held while the sends are awaited.
                due = [.. _held.Where(h => h.TenantId == tenant)];
            }

            // In order, until one doesn't take: the ones behind wait for it.
            foreach (var held in due)
            {
                bool taken;

                // A throw from the transport counts as not taken.
                try
                {
                    taken = await SendBatchAsync(_api(), held.Batch);
                }
                catch
                {
                    taken = false;
                }

                // Stopping here keeps order: later batches are never sent ahead of one that wasn't
                // taken.
                if (!taken)
                {
                    // A refused send is treated like an unreachable one: held and tried again later.
                    break;
                }

                lock (_gate)
                {
                    // Removed only after the server took it. A crash before this line leaves it
                    // held, so it is sent again.
                    _held.Remove(held);
                    Persist();
                }
            }
        }
        finally
        {
            // Always released, or the client would never send again.
            _sending.Release();
        }
    }

    #endregion

    /// <summary>
    /// Drops anything whose latest count is more than KeepFor before now. An item exactly KeepFor
    /// old stays.
    /// </summary>
    private void LetGoOfOld(DateTime now)
    {
        lock (_gate)
        {
            var moved = _held.RemoveAll(h => now - ToUtcOf(h.Batch) > KeepFor);
            // ToList is needed because removing from the dictionary while enumerating it would
            // throw.
            foreach (var open in _open.Values.Where(o => now - o.ToUtc > KeepFor).ToList())
            {
                _open.Remove(open.TenantId);
                moved++;
            }

            // Writes only when something was dropped, which avoids a write on every send.
            if (moved > 0)
            {
                Persist();
            }
        }
    }

    /// <summary>
    /// Copies both collections, so the store never sees later changes. Callers hold _gate.
    /// </summary>
    private void Persist() => _store?.Write(new ScreenCountFile<TEntry, TBatch>([.. _open.Values], [.. _held]));

    #region Subclass hooks

    protected abstract string ScreenOf(TEntry entry);

    /// <summary>Folds a repeat of a screen into the entry already counted for it.</summary>
    protected abstract TEntry Merge(TEntry was, TEntry add);

    /// <summary>
    /// SendAsync passes a fresh Guid each time a batch is closed.
    /// </summary>
    protected abstract TBatch Close(Guid batchId, DateTime fromUtc, DateTime toUtc, IReadOnlyList<TEntry> screens);

    protected abstract DateTime ToUtcOf(TBatch batch);

    /// <summary>
    /// True means the server took the batch; false or a throw leaves it held.
    /// </summary>
    protected abstract Task<bool> SendBatchAsync(IRaldalioApiClient api, TBatch batch);

    #endregion
}
