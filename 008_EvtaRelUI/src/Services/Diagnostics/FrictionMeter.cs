using Raldalio.Application.DTOs.Management;
using Raldalio.Client;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// Counts, per visit to a screen, where the person using it ran into
/// trouble: calls the server refused, changes taken back or saved again,
/// going back and forth between two screens, controls held up by missing
/// input, and what the page itself reported. The signal carries no
/// reference to who was using the screen.
/// </summary>
public sealed class FrictionMeter : ICallAnswers
{
    // The kinds of page signal that are counted for a visit.
    private static readonly HashSet<string> PageKinds = new(StringComparer.Ordinal)
    { "dead", "repeat", "error", "search", "press" };

    /// <summary>
    /// Cap on distinct (kind, item, detail) tuples per visit; once reached, new tuples are dropped
    /// while existing ones still grow.
    /// </summary>
    private const int MaxTuples = 400;
    /// <summary>
    /// Cap on page-seen labels kept per visit; further labels are ignored.
    /// </summary>
    private const int MaxShown = 600;
    private const int MaxKey = 160;
    private const int MaxDetail = 80;

    private readonly UiSignalLog _log;
    private readonly TimeProvider _clock;
    // Null between screens and while the person is away from the page.
    private Visit? _visit;
    // Where the visit was when it stopped, so that Back can resume it.
    private string? _awayFrom;
    /// <summary>
    /// Day whose seen-labels have been sent; a new UTC day clears _seenSent so each label goes out
    /// again once.
    /// </summary>
    private DateOnly _seenDay;
    private readonly object _gate = new();
    /// <summary>
    /// At most four recent arrivals, oldest first, used to spot A, B, A, B.
    /// </summary>
    private readonly List<(string Screen, DateTimeOffset At)> _trail = new();
    /// <summary>
    /// Recent writes still open to undo; entries older than UndoWithin are pruned on each answer.
    /// </summary>
    private readonly List<Write> _writes = new();
    private readonly HashSet<string> _seenSent = new(StringComparer.Ordinal);

    public FrictionMeter(UiSignalLog log, TimeProvider? clock = null)
    {
        _log = log;
        _clock = clock ?? TimeProvider.System;
    }

    public Func<bool, Task<PageSignals?>>? PagePull { get; set; }

    public string? Watching
    {
        get
        {
            lock (_gate)
            {
                return _visit?.Screen;
            }
        }
    }

    public void Arrived(string screen)
    {
        Visit? left;
        Visit visit;
        (string From, string To)? pair;
        lock (_gate)
        {
            // Arriving again at the screen already open keeps the same visit and its counts.
            if (_visit?.Screen == screen) return;
            // A real arrival cancels any pending Back, so an old screen is never resumed over the
            // new one.
            _awayFrom = null;
            left = _visit;
            _visit = visit = new Visit(screen);
            pair = Trail(screen, _clock.GetUtcNow());
        }

        // The pair is logged against the first screen with visit count 0, so it does not add a
        // visit.
        if (pair is { } p)
            Record(new UiSignalEntry(p.From, 0,
                [new UiSignalCount("pair", p.To, null, 1, 0, 0)],
                Array.Empty<string>()));

        var pull = PagePull;
        if (left is not null)
        {
            // Fire and forget: the old visit is counted only after its page answers, without
            // holding up the arrival.
            if (pull is not null) _ = CloseAfterPullAsync(left, pull);
            else Count(left);
        }
        // Not awaited; it checks the visit is still current before and after reading.
        if (pull is not null)
            _ = ListControlsSoonAsync(visit, pull);
    }

    public void Close()
    {
        Visit? left;
        lock (_gate)
        {
            left = _visit;
            _visit = null;
        }
        if (left is not null) Count(left);
    }

    /// <summary>
    /// Drops the open visit uncounted and forgets trail and writes, so nothing carries over to the
    /// next person.
    /// </summary>
    public void SignedOut()
    {
        lock (_gate)
        {
            _visit = null;
            _awayFrom = null;
            _trail.Clear();
            _writes.Clear();
        }
    }

    public async Task AwayAsync()
    {
        Visit? left;
        lock (_gate)
        {
            left = _visit;
            _visit = null;
            // If already away, the earlier screen is kept so a second Away does not lose it.
            _awayFrom = left?.Screen ?? _awayFrom;
        }
        if (left is null) return;

        var pull = PagePull;
        if (pull is not null) await CloseAfterPullAsync(left, pull);
        else Count(left);
    }

    /// <summary>
    /// Resumes as a fresh Visit: counts from before going away were already sent by AwayAsync.
    /// </summary>
    public void Back()
    {
        lock (_gate)
        {
            if (_visit is null && _awayFrom is { } screen)
                _visit = new Visit(screen);
            _awayFrom = null;
        }
    }

    public void Held(string control, IEnumerable<string> missing)
    {
        try
        {
            lock (_gate)
            {
                var visit = _visit;
                if (visit is null) return;
                // Each missing field counts once per call even if listed twice.
                foreach (var field in missing.Distinct(StringComparer.Ordinal))
                {
                    var item = UiSignalText.Clean(control + " · " + field, MaxKey);
                    if (item is not null) visit.Add("held", item, null, 1);
                }
            }
        }
        catch
        {
            // A reading must never stop work it is only reading.
        }
    }

    public void AddPage(PageSignals? page)
    {
        if (page is null) return;
        lock (_gate)
        {
            _visit?.AddPage(page);
        }
    }

    public void Answered(string method, string route, string path, int status, string? createdId)
    {
        var now = _clock.GetUtcNow();
        lock (_gate)
        {
            var visit = _visit;
            if (visit is null) return;

            // A 4xx is the server refusing, counted as an error on the screen.
            if (status >= 400 && status < 500)
            {
                visit.Add("error", RefusalOf(method, route, status), "server", 1);
                return;
            }

            string kind = KindOf(route);

            // Writes the screen makes on its own have no undo to be seen.
            if (SavesAsItGoesRoute(route))
                return;

            // Prune before matching so a delete or save after UndoWithin is not taken as undoing.
            _writes.RemoveAll(w => now - w.At > UndoWithin);

            string method0 = method.ToUpperInvariant();
            if (method0 == "POST")
            {
                _writes.Add(new(visit.Screen, kind, path, createdId, now, Created: true));
                return;
            }

            // Deleting a record this screen just created takes the change back.
            if (method0 == "DELETE")
            {
                // Only a created record from this same screen can be undone; the first match is
                // consumed.
                int at = _writes.FindIndex(w => w.Created
                    && w.Screen == visit.Screen && IsSameRecord(w, path));
                if (at >= 0)
                {
                    visit.Add("undone", _writes[at].Kind, "deleted", 1);
                    _writes.RemoveAt(at);
                }
                return;
            }

            if (method0 != "PUT" && method0 != "PATCH") return;

            // A second save to the same thing on the same screen is going back over it.
            int again = _writes.FindIndex(w => !w.Created
                && w.Screen == visit.Screen
                && string.Equals(w.Path, path, StringComparison.OrdinalIgnoreCase));
            if (again >= 0)
            {
                visit.Add("undone", kind, "saved again", 1);
                _writes[again] = _writes[again] with { At = now };
                return;
            }

            _writes.Add(new(visit.Screen, kind, path, null, now, Created: false));
        }
    }

    // The nouns of a route, without "api" and placeholders, joined in order.
    public static string KindOf(string route)
    {
        // Example: "/api/orders/{id}/lines" gives "orders › lines"; a route of only placeholders
        // gives "record".
        var parts = route.Split('/', System.StringSplitOptions.RemoveEmptyEntries)
            .Where(s => !s.Equals("api", System.StringComparison.OrdinalIgnoreCase)
                        && !s.Contains('{') && s != "…")
            .Select(s => s.ToLowerInvariant())
            .ToList();
        return parts.Count != 0 ? string.Join(" › ", parts) : "record";
    }

    // What a refused answer was, in words: the refusal, the verb and the kind.
    public static string RefusalOf(string method, string route, int status)
    {
        string refusal = status switch
        {
            400 => "not accepted",
            403 => "not allowed",
            409 => "conflict",
            410 => "gone",
            412 => "changed by someone else",
            422 => "not valid",
            429 => "too many at once",
            _ => "refused",
        };
        string verb = method.ToUpperInvariant() switch
        {
            "GET" => "read",
            "POST" => "add",
            "PUT" or "PATCH" => "save",
            "DELETE" => "delete",
            _ => "send",
        };
        return $"{refusal}: {verb} {KindOf(route)}";
    }

    // How long after a change taking it back still counts as undoing it.
    public static readonly System.TimeSpan UndoWithin = System.TimeSpan.FromMinutes(2);

    // How soon a screen pair has to be visited twice to count as back and forth.
    public static readonly System.TimeSpan BackAndForthWithin
        = System.TimeSpan.FromMinutes(3);

    // How long after arriving the open screen's page signals are read.
    public static readonly System.TimeSpan ListControlsAfter = System.TimeSpan.FromSeconds(2);

    // Route words for writes that save as the work goes and have no undo.
    private static readonly string[] SavesAsItGoes =
        ["draft", "autosave", "lock", "heartbeat", "preference", "read", "seen", "pin", "activity"];

    public static bool SavesAsItGoesRoute(string route)
        => route.Split('/', '-')
                .Any(word => SavesAsItGoes.Any(w =>
                    word.StartsWith(w, StringComparison.OrdinalIgnoreCase)));

    // A created record is the same one when its id is a segment of the
    // delete's path, or, without an id, when the delete is under the save's path.
    private static bool IsSameRecord(Write made, string deletePath)
    {
        // With an id, any path segment equal to it matches, case-insensitive; an empty id falls
        // back to the path prefix.
        if (made.Id is { Length: > 0 } id)
            return deletePath.Split('/')
                .Any(s => string.Equals(s, id, StringComparison.OrdinalIgnoreCase));
        // The trailing "/" keeps "/orders" from matching "/orders2/5".
        return deletePath.StartsWith(made.Path + "/", StringComparison.OrdinalIgnoreCase);
    }

    // The last four screens; A, B, A, B within the window is one back and forth.
    private (string From, string To)? Trail(string screen, DateTimeOffset now)
    {
        _trail.Add((screen, now));
        if (_trail.Count > 4) _trail.RemoveAt(0);
        // Fewer than four arrivals can never form a back and forth.
        if (_trail.Count < 4) return null;

        var first = _trail[0];
        var second = _trail[1];
        var third = _trail[2];
        var fourth = _trail[3];
        // The window runs from the first of the four arrivals; A, A patterns are excluded.
        if (first.Screen != third.Screen || second.Screen != fourth.Screen
            || first.Screen == second.Screen || now - first.At > BackAndForthWithin)
            return null;

        // Keeps only the last arrival, so A, B, A, B, A does not count twice but B, A from here
        // may start the next pair.
        _trail.RemoveRange(0, 3);
        return (first.Screen, second.Screen);
    }

    private async Task CloseAfterPullAsync(Visit left, Func<bool, Task<PageSignals?>> pull)
    {
        PageSignals? page = null;
        // Passing true asks for the closing read; a failed pull still lets the visit be counted.
        try { page = await pull(true); } catch { /* a page that did not answer is no signal */ }
        lock (_gate) { left.AddPage(page); }
        Count(left);
    }

    // Reads the open screen's page signals once, shortly after arriving,
    // and only while the visit is still the current one.
    private async Task ListControlsSoonAsync(Visit visit, Func<bool, Task<PageSignals?>> pull)
    {
        try
        {
            await Task.Delay(ListControlsAfter, _clock);
            // Skip the pull if the person has already moved on.
            lock (_gate) { if (!ReferenceEquals(_visit, visit)) return; }
            var page = await pull(false);
            // Checked again because the screen may have changed while the pull ran.
            lock (_gate) { if (ReferenceEquals(_visit, visit)) visit.AddPage(page); }
        }
        catch
        {
            // The listing must never lose the reading.
        }
    }

    private void Count(Visit visit)
    {
        try
        {
            UiSignalEntry entry;
            lock (_gate)
            {
                // What was seen on a screen is sent once a day.
                DateOnly day = DateOnly.FromDateTime(_clock.GetUtcNow().UtcDateTime);
                if (day != _seenDay) { _seenSent.Clear(); _seenDay = day; }
                var asked = visit.Seen.Where(s => _seenSent.Add(visit.Screen + "\u001F" + s)).ToList();
                entry = new UiSignalEntry(visit.Screen, 1, visit.Counts(), asked);
            }
            Record(entry);
        }
        catch
        {
            // A reading must never stop work it is only reading.
        }
    }

    private void Record(UiSignalEntry entry)
    {
        try
        {
            _log.Record(entry);
        }
        catch
        {
            // A reading must never stop work it is only reading.
        }
    }

    private sealed record Write(string Screen, string Kind, string Path, string? Id, DateTimeOffset At, bool Created);

    private sealed class Visit
    {
        private readonly Dictionary<(string, string, string?), (int A, int B, int C)> _counts = new();
        private readonly HashSet<string> _seen = new(StringComparer.Ordinal);

        public string Screen { get; }

        public IEnumerable<string> Seen => _seen;

        public Visit(string screen) => Screen = screen;

        public void Add(string kind, string item, string? detail, int hits, int empty = 0, int unpicked = 0)
        {
            // Zero or negative hits never create an entry, even with empty or unpicked values.
            if (hits <= 0) return;
            var key = (kind, item, detail);
            if (_counts.TryGetValue(key, out var was))
                _counts[key] = (was.A + hits, was.B + empty, was.C + unpicked);
            else if (_counts.Count < MaxTuples)
                _counts[key] = (hits, empty, unpicked);
        }

        public void AddPage(PageSignals? page)
        {
            if (page is null) return;
            foreach (var s in page.Items ?? new List<PageSignal>())
            {
                if (s is { } signal && PageKinds.Contains(signal.Kind) && signal.N > 0)
                {
                    var key = UiSignalText.Clean(signal.Key, MaxKey);
                    if (key is null) continue;
                    Add(signal.Kind, key, UiSignalText.Clean(signal.Detail, MaxDetail),
                        signal.N,
                        signal.Kind == "search" ? Math.Clamp(signal.Empty, 0, signal.N) : 0,
                        signal.Kind == "search" ? Math.Clamp(signal.Unpicked, 0, signal.N) : 0);
                }
            }
            foreach (var shown in page.Seen ?? new List<string>())
            {
                // Stops at the cap even mid-list; labels already kept stay.
                if (_seen.Count >= MaxShown) return;
                var cleaned = UiSignalText.Clean(shown, MaxKey);
                if (cleaned is not null) _seen.Add(cleaned);
            }
        }

        public IReadOnlyList<UiSignalCount> Counts()
        {
            var counts = new List<UiSignalCount>();
            counts.AddRange(_counts.Select(c =>
                new UiSignalCount(c.Key.Item1, c.Key.Item2, c.Key.Item3, c.Value.A, c.Value.B, c.Value.C)));
            return counts;
        }
    }
}
