using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;

namespace EvtaRel.UI.Appointments.Grid;

/// <summary>
/// A short-lived cache of each visit's acts, fetched behind the screen in
/// batches. One kept row per card at most, keyed to the card and the client
/// it is asked for.
/// </summary>
public sealed class RosterActsKept
{
    public const int Batch = 100;

    public static readonly TimeSpan KeptFor = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Bumped only by Forget; warm-ups compare it to tell whether the roster changed under them.
    /// </summary>
    private int _seq;

    /// <summary>The kept acts, while they are still fresh.</summary>
    public ApptActsDto? Get(string key, int? asClientId, DateTime? now = null)
        => _kept.TryGetValue((key, asClientId), out var row)
            && (now ?? DateTime.UtcNow) - row.At < KeptFor
                ? row.Acts : null;

    public void Keep(string key, int? asClientId, ApptActsDto acts, DateTime? now = null)
        => _kept[(key, asClientId)] = (acts, now ?? DateTime.UtcNow);

    public void Drop(string key, int? asClientId) => _kept.Remove((key, asClientId));

    /// <summary>A new roster: everything kept or being asked for is dropped.</summary>
    public void Forget() { _seq++; _kept.Clear(); _asking.Clear(); }

    /// <summary>
    /// The cards still to ask for: not already being asked for, and either not
    /// kept, kept under another <c>Version</c>, or kept too long.
    /// </summary>
    public IReadOnlyList<string> Wanted(IEnumerable<(string Key, int Version)> cards,
                                        int? asClientId, DateTime? now = null)
    {
        var at = now ?? DateTime.UtcNow;
        var out_ = new List<string>();
        foreach (var (key, version) in cards)
        {
            if (_asking.Contains((key, asClientId))) continue;
            // A row is stale from exactly KeptFor onward. A row kept 5 minutes ago is re-asked
            // for, while one kept at 4:59 is not.
            if (!_kept.TryGetValue((key, asClientId), out var row) || row.Acts.Version != version
                || at - row.At >= KeptFor)
            {
                // Nothing we have for this one is a reliable answer any more.
                _kept.Remove((key, asClientId));
                out_.Add(key);
            }
        }
        // Distinct guards against duplicate keys in the cards. Each key is still asked for only
        // once per warm-up.
        return out_.Distinct().ToList();
    }

    /// <summary>
    /// Fetches the wanted cards behind the screen; any failure simply stops
    /// the warm-up and leaves what was kept as it is.
    /// </summary>
    public async Task WarmAsync(IRaldalioApiClient api,
                                IEnumerable<(string Key, int Version)> cards, int? asClientId)
    {
        using var behind = BehindTheScreen.Begin();
        var seq = _seq;
        var wanted = Wanted(cards, asClientId);
        foreach (var key in wanted) _asking.Add((key, asClientId));
        // A card being asked for is not asked for twice. Put back only ours:
        // after a Forget the new roster's keys are left alone.
        try
        {
            for (var i = 0; i < wanted.Count; i += Batch)
            {
                var batch = wanted.Skip(i).Take(Batch).ToList();
                Dictionary<string, ApptActsDto> got;
                try { got = await api.GetVisitActsManyAsync(batch, asClientId); }
                catch (Exception) { return; }
                // A Forget during the await bumps _seq. This batch then belongs to an old roster,
                // so nothing from it is kept.
                if (seq != _seq) return;
                var when = DateTime.UtcNow;
                foreach (var (key, acts) in got) _kept[(key, asClientId)] = (acts, when);
                // Removing each batch as it lands lets those keys be wanted again later, even if a
                // later batch fails.
                foreach (var key in batch) _asking.Remove((key, asClientId));
            }
        }
        finally
        {
            // After a Forget, _asking already holds only the new roster's keys. Removing ours then
            // could clear a key another warm-up is still asking for.
            if (seq == _seq) foreach (var key in wanted) _asking.Remove((key, asClientId));
        }
    }

    private readonly Dictionary<(string Key, int? AsClientId), (ApptActsDto Acts, DateTime At)>
        _kept = new();
    private readonly HashSet<(string Key, int? AsClientId)> _asking = new();
}
