using System.Collections.Concurrent;
using System.Text.Json;
using Raldalio.Client;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Drafts;

/// <summary>
/// Holds drafts, keyed by account and organisation, and writes them to an
/// <see cref="IDraftFile"/> shortly after each change. When the file cannot keep
/// them they stay in memory, and <see cref="WhyNotKept"/> says why.
/// </summary>
public sealed class DraftStore : IDraftStore, IDraftInventory, IDisposable
{
    /// <summary>
    /// The timer is one-shot and restarted on every save, so a burst of edits gives one write two
    /// seconds after the last of them.
    /// </summary>
    private static readonly TimeSpan WriteDelay = TimeSpan.FromSeconds(2);
    private readonly ISessionStorage session;
    private readonly IDraftFile file;
    private readonly ILogger<DraftStore> logger;
    /// <summary>Where this account's drafts really live; used only for the organisation
    /// check in <see cref="MayTakeOldDrafts"/>.</summary>
    private readonly IDraftHome? home;
    private readonly ConcurrentDictionary<string, Held> drafts = new();
    /// <summary>
    /// Guards reading and writing the file, so a flush and a first load never use it at once.
    /// </summary>
    private readonly System.Threading.Lock gate = new();
    /// <summary>
    /// Guards the dictionary together with version and dirty, so a count of versions always matches
    /// what a flush copies.
    /// </summary>
    private readonly System.Threading.Lock state = new();
    private readonly System.Timers.Timer writeTimer;
    /// <summary>
    /// Goes up on every change; a flush remembers the value it copied so that drafts made after the
    /// copy keep their state.
    /// </summary>
    private long version;
    private bool dirty;
    private bool loaded;
    private string? loadedFor;
    private DraftNotKept? whyNotKept;

    public DraftStore(ISessionStorage session, IDraftFile file, ILogger<DraftStore> logger, IDraftHome? home = null)
    {
        this.home = home;
        this.session = session;
        this.file = file;
        this.logger = logger;
        writeTimer = new System.Timers.Timer(WriteDelay.TotalMilliseconds) { AutoReset = false };
        writeTimer.Elapsed += (_, _) => Flush();
    }

    /// <summary>Somewhere has drafted, or cleared one. The Account screen listens.</summary>
    public event Action? Changed;

    /// <summary>
    /// With both an account and an organisation the key is the account id and the organisation in
    /// "N" form, such as an account id, an underscore and 32 hex digits; otherwise it is the
    /// account key alone.
    /// </summary>
    private string FileKey => session.UserAccountId is { } u && session.TenantId is { } t
        ? $"{u}_{t:N}"
        : AccountKey;

    /// <summary>
    /// Every session with no account shares the key "anonymous".
    /// </summary>
    private string AccountKey => $"{session.UserAccountId?.ToString() ?? "anonymous"}";

    // Old drafts are carried over only in a place recognisable as an organisation
    // (<see cref="KnownOrganisations"/>), and only when it is the account's home
    // organisation where that is known. Otherwise the new key starts empty.
    private bool MayTakeOldDrafts()
    {
        if (session.TenantId is not { } host || !KnownOrganisations.IsReal(host)) return false;
        // With no home known, any recognised organisation may take the old drafts.
        return home is null || home.HomeTenantId == host;
    }

    public string? WritesFor => FileKey;

    // --- the store's contents ---------------------------------------------------

    public IReadOnlyList<DraftEntry> Current
    {
        get
        {
            EnsureLoaded();
            return drafts.Values
                .OrderByDescending(d => d.SavedAtUtc)
                .Select(d => new DraftEntry(d.Summary, d.State, d.Scope, d.SavedAtUtc))
                .ToList();
        }
    }

    public Task FlushAsync(CancellationToken cancellationToken = default)
    {
        Flush();
        return Task.CompletedTask;
    }

    // --- IDraftStore ------------------------------------------------------------

    public void Save<T>(DraftScope scope, T data, string summary)
    {
        EnsureLoaded();
        try
        {
            var draft = new Held(scope, JsonSerializer.Serialize(data), summary, DateTime.UtcNow,
                DraftSaveState.Saving);
            using (state.EnterScope())
            {
                // A new version is stamped under the lock, so a flush that copied an earlier
                // version does not mark this draft Saved.
                drafts[scope.CompositeKey] = draft with { Version = ++version };
                dirty = true;
            }
            // Pushes the write back to two seconds after this change.
            Restart();
            Announce();
        }
        catch (Exception ex) { logger.LogWarning(ex, "Could not hold a draft for {Scope}", scope.CompositeKey); }
    }

    public T? Load<T>(DraftScope scope)
    {
        EnsureLoaded();
        if (!drafts.TryGetValue(scope.CompositeKey, out var held)) return default;
        try { return JsonSerializer.Deserialize<T>(held.Json); }
        catch (Exception ex)
        {
            // The format may have changed since it was written; either way the
            // draft cannot be used.
            logger.LogInformation(ex, "Discarding an unreadable draft for {Scope}", scope.CompositeKey);
            // Clear also writes at once, so the unreadable draft is gone from the file as well.
            Clear(scope);
            return default;
        }
    }

    public bool Has(DraftScope scope)
    {
        EnsureLoaded();
        return drafts.ContainsKey(scope.CompositeKey);
    }

    public IReadOnlyList<DraftScope> ScopesOf(string scopeType)
    {
        EnsureLoaded();
        return drafts.Values.Where(d => d.Scope.ScopeType == scopeType).Select(d => d.Scope).ToList();
    }

    public DraftSaveState? StateOf(DraftScope scope)
    {
        EnsureLoaded();
        return drafts.TryGetValue(scope.CompositeKey, out var held) ? held.State : null;
    }

    public DraftNotKept? WhyNotKept => whyNotKept;

    public void Clear(DraftScope scope)
    {
        EnsureLoaded();
        using (state.EnterScope())
        {
            // Removing a scope that is not held changes nothing and writes nothing.
            if (!drafts.TryRemove(scope.CompositeKey, out _)) return;
            version++;
            dirty = true;
        }
        Flush();
    }

    /// <summary>Lets go of every draft this account holds, including unsaved ones.</summary>
    public void ClearAll()
    {
        using (state.EnterScope())
        {
            drafts.Clear();
            version++;
            dirty = true;
        }
        Flush();
        // The file may hold the same id under another key that nothing in this
        // session has read, so look again next time.
        loaded = false;
        loadedFor = null;
    }

    /// <summary>Lets go of each held draft whose scope <paramref name="drop"/> names —
    /// and returns how many. A scope for which <paramref name="drop"/> throws is kept.
    /// One write for the lot.</summary>
    public int ClearWhere(Func<DraftScope, bool> drop)
    {
        EnsureLoaded();
        var doomed = new List<string>();
        // The filter runs on a copy and outside the lock, so it may be slow or call back into the
        // store.
        foreach (var (key, held) in drafts.ToArray())
        {
            bool shed;
            try { shed = drop(held.Scope); }
            catch { shed = false; }
            if (shed) doomed.Add(key);
        }
        var removed = 0;
        using (state.EnterScope())
        {
            foreach (var key in doomed)
                if (drafts.TryRemove(key, out _)) removed++;
            // When nothing matched there is no write and no announcement.
            if (removed == 0) return 0;
            version++;
            dirty = true;
        }
        Flush();
        return removed;
    }

    private void Restart()
    {
        writeTimer.Stop();
        writeTimer.Start();
    }

    // --- the held file -------------------------------------------------------------

    private void EnsureLoaded()
    {
        // A change of account or organisation makes the next use reload from that key's file.
        if (loaded && loadedFor == FileKey) return;
        // Drafts held for the previous key are dropped without being written.
        using var _ = gate.EnterScope();
        using (state.EnterScope())
        {
            drafts.Clear();
            dirty = false;
        }
        loadedFor = FileKey;
        // Marked loaded before reading, so a read that fails is not tried again for this key and
        // the store starts empty.
        loaded = true;

        try
        {
            // This account's own file. Failing that, its pre-organisation file,
            // ONCE, and only while in a recognised organisation
            // (<see cref="MayTakeOldDrafts"/>).
            var text = file.Read(FileKey);
            // A value that is empty or null counts as nothing held; the old per-account file is
            // tried only when the two keys differ.
            if (string.IsNullOrEmpty(text) && FileKey != AccountKey && MayTakeOldDrafts())
            {
                var old = file.Read(AccountKey);
                // A file holding only "[]" has already been carried over, so it is not taken
                // again.
                if (!string.IsNullOrEmpty(old) && old.Trim() != "[]")
                {
                    text = old;
                    // Written to the new file first and the OLD one emptied only
                    // once that is kept, so the drafts are never lost; at worst
                    // they are held in both.
                    if (file.WriteKept(FileKey, old).IsKept) file.WriteKept(AccountKey, "[]");
                }
            }
            if (string.IsNullOrEmpty(text)) return;
            foreach (var d in JsonSerializer.Deserialize<List<StoredDraft>>(text) ?? [])
                drafts[d.Key] = new Held(new DraftScope(d.ScopeType, d.ScopeKey), d.Json, d.Summary, d.SavedAtUtc, DraftSaveState.Saved);
        }
        catch (Exception ex) { logger.LogWarning(ex, "Could not read held drafts; starting empty"); }
    }

    /// <summary>Writes the held drafts unless they have not changed since. Called by
    /// the timer, by <see cref="FlushAsync"/>, and directly when a draft is cleared
    /// rather than saved.</summary>
    private void Flush()
    {
        writeTimer.Stop();
        // Repeated calls do nothing. <see cref="dirty"/> stays set when the write is
        // not kept, so a later flush tries again.
        using (state.EnterScope()) { if (!dirty) return; }

        try
        {
            bool kept;
            long wroteUpTo;
            bool changed;
            lock (gate)
            {
                List<StoredDraft> rows;
                DraftWrite done;
                using (state.EnterScope())
                {
                    if (!dirty) return;
                    wroteUpTo = version;
                    rows = drafts.Select(kv => new StoredDraft(kv.Key, kv.Value.Scope.ScopeType, kv.Value.Scope.ScopeKey, kv.Value.Json, kv.Value.Summary, kv.Value.SavedAtUtc)).ToList();
                }
                // The state lock is not held across the write, so a draft made
                // meanwhile need not wait for the disk.
                done = file.WriteKept(loadedFor ?? FileKey, JsonSerializer.Serialize(rows));
                kept = done.IsKept;
                // A write that is not kept and gives no reason is reported as NotWritten.
                whyNotKept = kept ? null : done.Why ?? DraftNotKept.NotWritten;
            }

            using (state.EnterScope())
            {
                // Only drafts whose version is at or below the copied one change state. For
                // example, with the copy taken at version 5, a draft saved during the write at
                // version 6 stays Saving.
                Promote(kept ? DraftSaveState.Saved : DraftSaveState.Held, wroteUpTo);
                // A draft made while the write was going keeps its state until the
                // next write.
                changed = kept && version != wroteUpTo;
                if (kept && !changed) dirty = false;
            }
            // A draft made while this write was going gets a write of its own.
            if (changed) Restart();
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not write held drafts");
            // <see cref="dirty"/> stays: the held file is now behind what is held.
            whyNotKept = DraftNotKept.NotWritten;
            // long.MaxValue marks every held draft Failed, including ones made during the write.
            using (state.EnterScope()) { Promote(DraftSaveState.Failed, long.MaxValue); }
        }
        // Runs on every flush that gets past the dirty check, whether it failed or not, so the
        // screen always sees the newest state.
        Announce();
    }

    private void Promote(DraftSaveState state, long upTo)
    {
        foreach (var key in drafts.Keys.ToList())
            if (drafts.TryGetValue(key, out var held) && held.Version <= upTo && held.State != state)
                drafts[key] = held with { State = state };
    }

    private void Announce() => Changed?.Invoke();

    public void Dispose()
    {
        // Writes any pending drafts before the timer stops, so the last two seconds of edits are
        // not lost.
        Flush();
        writeTimer.Stop();
        writeTimer.Dispose();
    }

    private sealed record Held(
        DraftScope Scope,
        string Json,
        string Summary,
        DateTime SavedAtUtc,
        DraftSaveState State,
        long Version = 0);

    private sealed record StoredDraft(
        string Key,
        string ScopeType,
        string ScopeKey,
        string Json,
        string Summary,
        DateTime SavedAtUtc);
}
