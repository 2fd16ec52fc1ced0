namespace EvtaRel.UI.Services;

/// What kind of name a trail entry shows.
public enum TrailKind { Place, Doing, Person, Page = Place, Record = Person }

/// One opening the session has made. Key names "the same page again": an entry with the key
/// of one already on the trail replaces it. Route is the full relative URL.
public sealed record TrailEntry(
    string Key,
    string Name,
    TrailKind Kind,
    string Centre,
    string? Section,
    string? PersonType,
    DateTimeOffset At,
    string Route)
{
    /// The places seen under this entry, most recent first.
    public IReadOnlyList<TrailStop> Stops { get; init; } = Array.Empty<TrailStop>();
}

/// One place seen under a trail entry, and the route to it.
public sealed record TrailStop(string Section, string Route, DateTimeOffset At);

/// What has been opened this session, in order. There is no server behind it.
///
/// An entry opened again replaces the one it had, so it moves to the top each time.
public sealed class SessionTrail
{
    public const int RailRows = 5;

    private readonly List<TrailEntry> _entries = new();
    private List<TrailEntry>? _ownWhileViewing;

    public event Action? Changed;
    public bool Viewing => _ownWhileViewing is not null;

    /// Every entry, most recent first.
    public IReadOnlyList<TrailEntry> Since(string? currentRoute = null)
        => _entries.OrderByDescending(e => e.At).ToList();

    public void Record(TrailEntry entry)
    {
        // A place whose section is blank has nothing of its own to show; skip it rather
        // than replacing the place already on the rail.
        if (entry.Kind == TrailKind.Place && string.IsNullOrEmpty(entry.Section))
        {
            return;
        }

        // Keys are compared with plain string equality, so keys differing only in case make two
        // entries.
        TrailEntry? previous = _entries.Find(e => e.Key == entry.Key);
        List<TrailStop> stops = entry.Section is { } place
            ? [new TrailStop(place, entry.Route, entry.At)]
            : [];
        if (previous is not null)
        {
            // The new stop leads, then earlier stops for other routes; a repeat visit to a route
            // drops its older stop instead of doubling it.
            stops.AddRange(previous.Stops.Where(s => s.Route != entry.Route));
        }
        // RemoveAll then Add keeps at most one entry per key; order comes from At in Since, not
        // list position.
        _entries.RemoveAll(e => e.Key == entry.Key);
        _entries.Add(entry with { Stops = stops });
        Changed?.Invoke();
    }

    public void Clear()
    {
        // Clearing also drops the set-aside own trail, so ending a view afterwards restores
        // nothing.
        _ownWhileViewing = null;
        if (_entries.Count == 0)
        {
            return;
        }

        _entries.Clear();
        Changed?.Invoke();
    }

    /// While viewing someone else's screen the reader's own trail is set aside, and it comes
    /// back the moment viewing ends.
    public void FollowView(bool viewing)
    {
        // A repeated call with the same state does nothing and raises no Changed.
        if (viewing == Viewing)
        {
            return;
        }

        if (viewing)
        {
            // The own trail is copied before the live list is emptied, so viewing never writes
            // into it.
            _ownWhileViewing = _entries.ToList();
            _entries.Clear();
        }
        else
        {
            _entries.Clear();
            _entries.AddRange(_ownWhileViewing!);
            _ownWhileViewing = null;
        }
        Changed?.Invoke();
    }

    /// How long ago, for an entry that keeps its time.
    public static string When(DateTimeOffset at, DateTimeOffset now)
    {
        TimeSpan ago = now - at;
        if (ago < TimeSpan.FromMinutes(1))
        {
            return "just now";
        }
        if (ago < TimeSpan.FromHours(1))
        {
            return $"{(int)ago.TotalMinutes} min ago";
        }
        // Past an hour the value is whole hours truncated: 119 minutes reads "1 hr ago". A future
        // time reads "just now".
        return $"{(int)ago.TotalHours} hr ago";
    }
}
