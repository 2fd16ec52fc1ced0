using Raldalio.Client;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// What is being kept until the signal comes back, so the shell can say so on the
/// connection line.
///
/// This is only the registry and the publication; it records where things are, and
/// nothing reads an entry to act on it. Every entry is stamped with the owner that held
/// it, and only the owner in force now sees or frees its entries.
/// </summary>
public sealed class HeldWorkLedger
{
    /// <summary>
    /// Who is writing, in the form <see cref="SignedIn"/> returns. Read when something is
    /// published, so an owner that is not known yet at construction time is still the
    /// right one by then.
    /// </summary>
    private readonly Func<string?> _owner;

    /// <summary>
    /// With no owner source every entry is stamped with the empty string, so holds and reads all
    /// share that single owner.
    /// </summary>
    public HeldWorkLedger()
        : this(() => string.Empty)
    {
    }

    public HeldWorkLedger(Func<string?> owner)
    {
        _owner = owner;
    }

    private readonly Lock _gate = new();
    private readonly Dictionary<string, (HeldWorkEntry Entry, string Owner)> _entries = new(StringComparer.Ordinal);

    /// <summary>
    /// Raised after the held list has changed, so the shell can draw its line again.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// The entries of the owner in force now, oldest first. Empty when no owner can be read.
    /// </summary>
    public IReadOnlyList<HeldWorkEntry> Entries
    {
        get
        {
            var owner = Owner();
            if (owner is null)
            {
                return Array.Empty<HeldWorkEntry>();
            }

            lock (_gate)
            {
                // The list is copied under the gate, so callers can walk it while holds and
                // releases go on elsewhere. Entries kept at the same moment are ordered by id,
                // ordinal, so the order stays the same between reads.
                return [.. _entries.Values.Where(e => e.Owner == owner).Select(e => e.Entry).OrderBy(e => e.KeptAtUtc).ThenBy(e => e.Id, StringComparer.Ordinal)];
            }
        }
    }

    /// <summary>
    /// The owner in force now, or null when it cannot be read.
    /// </summary>
    public string? SignedInNow => Owner();

    /// <summary>
    /// Record something that is being held, replacing what was held before under the same
    /// id, and dropping every entry another owner left behind. Does nothing unless
    /// <paramref name="heldFor"/> is the owner in force now.
    /// </summary>
    public void Hold(HeldWorkEntry entry, string? heldFor)
    {
        if (heldFor is null)
        {
            return;
        }

        var owner = Owner();
        if (owner is null || !string.Equals(owner, heldFor, StringComparison.Ordinal))
        {
            return;
        }

        lock (_gate)
        {
            // Entries another owner left behind are dropped here, on the first hold after the
            // owner changes, so a new sign-in never inherits them and the map cannot grow across
            // owners.
            foreach (var stale in _entries.Where(e => e.Value.Owner != owner).Select(e => e.Key).ToList())
            {
                _entries.Remove(stale);
            }

            _entries[entry.Id] = (entry, owner);
        }
        // Raised outside the gate so a handler that reads Entries straight away does not run while
        // the lock is held.
        Changed?.Invoke();
    }

    /// <summary>
    /// The entry is no longer held. Only removed while it is still held for
    /// <paramref name="heldFor"/>.
    /// </summary>
    public void Release(string id, string? heldFor)
    {
        bool removed;
        lock (_gate)
        {
            // Removal only happens when the caller's owner matches the stamp, so a late release
            // from a previous sign-in cannot free the current owner's entry with the same id.
            removed = HeldFor(id, heldFor) && _entries.Remove(id);
        }

        if (removed)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// The entry stops being labelled as sending itself. It stays in the list. Only
    /// changed while it is still held for <paramref name="heldFor"/>.
    /// </summary>
    public void StopsSendingItself(string id, string? heldFor)
    {
        bool changed;
        lock (_gate)
        {
            // The indexer is only reached after HeldFor has found the id under the gate, so it
            // cannot throw for a missing key; an entry already not sending itself counts as no
            // change and raises nothing.
            changed = HeldFor(id, heldFor) && _entries[id].Entry.SendsItself;
            if (changed)
            {
                _entries[id] = _entries[id] with { Entry = _entries[id].Entry with { SendsItself = false } };
            }
        }

        if (changed)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// <paramref name="id"/> is still here and it is <paramref name="heldFor"/>'s.
    /// </summary>
    private bool HeldFor(string id, string? heldFor)
        => heldFor is not null && _entries.TryGetValue(id, out var e) && string.Equals(e.Owner, heldFor, StringComparison.Ordinal);

    /// <summary>
    /// Drops every entry, whoever held it.
    /// </summary>
    public void Clear()
    {
        var had = false;
        lock (_gate)
        {
            // Changed is raised only when something was actually dropped, so clearing an empty
            // ledger does not make the shell redraw.
            had = _entries.Count > 0;
            _entries.Clear();
        }

        if (had)
        {
            Changed?.Invoke();
        }
    }

    /// <summary>
    /// Who has signed in, as "account/tenant". When there is an auth flow, its account is
    /// the one used, and the tenant is taken from the session only when the session holds
    /// that same account; otherwise the tenant part is empty. Without an auth flow the
    /// session's own account and tenant are used. Null when no account is known.
    /// </summary>
    public static string? SignedIn(AuthFlow? auth, ISessionStorage? session)
    {
        if (auth is not null)
        {
            if (auth.UserAccountId is not { } worker)
            {
                return null;
            }

            // The session's tenant is only trusted when it names the same account as the auth
            // flow; a session left from another account gives "worker/" with an empty tenant
            // rather than a wrong pairing.
            Guid? tenant = session is not null && session.UserAccountId == worker ? session.TenantId : null;
            // A null Guid formats as empty, so an account with no tenant still yields a key, e.g.
            // "3f2a.../" followed by nothing.
            return $"{worker:N}/{tenant:N}";
        }

        return session?.UserAccountId is { } account ? $"{account:N}/{session.TenantId:N}" : null;
    }

    /// <summary>
    /// The owner in force now. A source that throws counts as nobody signed in.
    /// </summary>
    private string? Owner()
    {
        try
        {
            // The source may throw before sign-in has finished; treating that as nobody means
            // reads return empty and writes are skipped instead of failing.
            return _owner();
        }
        catch
        {
            return null;
        }
    }
}

/// <summary>
/// One held item's lines: whose it is, what it is, and an optional first line.
/// </summary>
public sealed record HeldItemLines(
    Guid ItemId,
    string Whose,
    string Detail,
    string FirstLine);

/// <summary>
/// One line on the held form's Changes stage: what the person has held, carrying the
/// pieces the page needs to say it in a sentence.
/// </summary>
/// <param name="Key">The ledger key (<see cref="HeldWorkEntry.Id"/>).</param>
/// <param name="KeptAtUtc">When it was kept.</param>
/// <param name="Head">The heading of the line.</param>
/// <param name="When">The time text of the line.</param>
/// <param name="Typed">The text saying what kind of held work this is.</param>
/// <param name="Item">The item the line is about.</param>
/// <param name="Old">Ended by a replay that has gone through.</param>
/// <param name="Sending">A replay is running for it right now.</param>
/// <param name="Ended">The attempt has ended.</param>
/// <param name="CanSend">Whether the command button for it is enabled.</param>
public sealed record WaitingRow(
    string Key,
    DateTime KeptAtUtc,
    string Head,
    string When,
    string Typed,
    Guid? Item = null,
    bool Old = false,
    bool Sending = false,
    bool Ended = false,
    bool CanSend = false);
