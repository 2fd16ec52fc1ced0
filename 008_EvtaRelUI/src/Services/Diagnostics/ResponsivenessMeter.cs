using System.Threading;
using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// Where one screen stands: its freezes, the taps and keys that hung, and how
/// long it has been on screen.
/// </summary>
public sealed record ResponsivenessNow(
    string Screen, TimeSpan OnScreen,
    int PageFreezes, int HostFreezes, int FreezeLongestMs,
    int SlowClicks, int SlowKeys, int SlowPressLongestMs,
    IReadOnlyList<ScreenLagPart> Parts);

/// <summary>
/// Measures how responsive each screen is: the freezes and slow presses the page
/// reports, the stalls of the host's UI thread, and the renders of each component.
/// Every finished visit is recorded in the log.
/// </summary>
public sealed class ResponsivenessMeter
{
    public const int PageFreezeMs = 200;
    public const int HostFreezeMs = 500;
    /// <summary>
    /// A gap between two moments this long is a sleep, a backgrounded tab or a
    /// stopped debugger — not a timer that ran late.
    /// </summary>
    public const int HostGapIgnoredMs = 60_000;
    public const int SlowPressMs = 200;

    /// <summary>The longest time a single visit is counted on screen.</summary>
    public static readonly TimeSpan MaxVisit = TimeSpan.FromHours(12);

    private readonly ResponsivenessLog _log;
    private readonly TimeProvider _clock;
    private Visit? _visit;
    private readonly object _gate = new();

    // The screen left by AwayAsync; Back resumes a visit on it.
    private string? _awayFrom;

    public ResponsivenessMeter(ResponsivenessLog log, TimeProvider? clock = null)
    { _log = log; _clock = clock ?? TimeProvider.System; }

    /// <summary>The page's lags and freezes, asked when the visit ends.</summary>
    public Func<Task<PageLagCounts?>>? PagePull { get; set; }

    private long _freezesSoFar;
    private long _slowPressesSoFar;

    /// <summary>Freezes counted on this device so far, from every visit.</summary>
    public long FreezesSoFar => Interlocked.Read(ref _freezesSoFar);

    /// <summary>The taps and keys that hung the screen so far, from every visit.</summary>
    public long SlowPressesSoFar => Interlocked.Read(ref _slowPressesSoFar);

    public bool Overlay { get; set; }

    /// <summary>The screen of the open visit.</summary>
    public string? Watching
    {
        get { lock (_gate) return _visit?.Screen; }
    }

    public void Arrived(string screen)
    {
        Visit? left;
        lock (_gate)
        {
            // Arriving on the screen already watched keeps the open visit, so repeated navigation
            // events to one screen count as one visit.
            if (_visit?.Screen == screen) return;   // already on this screen
            _awayFrom = null;
            left = _visit;
            // The visit is ended under the lock so its render counters are read before the new
            // visit takes its own starting snapshot.
            left?.End(_clock.GetUtcNow());
            _visit = new Visit(screen, _clock.GetUtcNow());
        }
        if (left is { } closing)
        {
            // The page is asked first so its numbers and ours land in one record.
            var pull = PagePull;
            // The pull is not awaited, so navigation never waits on the page. The old visit is
            // counted later, after the new one has started.
            if (pull is not null) _ = CloseAfterPullAsync(closing, pull);
            else Count(closing);
        }
    }

    /// <summary>Ends the open visit without starting another.</summary>
    public void Close()
    {
        Visit? left;
        lock (_gate) { left = _visit; left?.End(_clock.GetUtcNow()); _visit = null; }
        if (left is not null) Count(left);
    }

    /// <summary>Signed out: the open visit is dropped uncounted and the next user starts clean.</summary>
    public void SignedOut()
    {
        lock (_gate) { _visit = null; _awayFrom = null; }
    }

    /// <summary>
    /// Ends the open visit and remembers its screen, so that <see cref="Back"/>
    /// can resume it.
    /// </summary>
    public async Task AwayAsync()
    {
        Visit? left;
        lock (_gate)
        {
            left = _visit;
            left?.End(_clock.GetUtcNow());
            _visit = null;
            // Going away with no open visit keeps the screen remembered from before, so two
            // AwayAsync calls in a row still let Back resume it.
            _awayFrom = left?.Screen ?? _awayFrom;
        }

        // The visit is counted now, with the page's numbers when it can give them.
        if (left is not null)
        {
            var pull = PagePull;
            if (pull is not null) await CloseAfterPullAsync(left, pull);
            else Count(left);
        }
    }

    /// <summary>The page is back on the screen it left through <see cref="AwayAsync"/>.</summary>
    public void Back()
    {
        lock (_gate)
        {
            // Only when nothing has arrived since: a visit means the user moved
            // on, and that screen is watched already.
            if (_visit is null)
                if (_awayFrom is { } screen)
                    _visit = new Visit(screen, _clock.GetUtcNow());
            // The remembered screen is cleared either way, so a second Back does nothing.
            _awayFrom = null;
        }
    }

    /// <summary>The UI thread failed to come back in time — a measured gap.</summary>
    public void HostFroze(int ms)
    {
        // Gaps under 500 ms are not freezes, and gaps of 60 s or more are sleeps, not freezes;
        // neither is counted.
        if (ms < HostFreezeMs || ms >= HostGapIgnoredMs) return;
        // The device total counts the freeze even when no visit is open.
        Interlocked.Increment(ref _freezesSoFar);
        lock (_gate) { if (_visit is Visit v) v.HostFroze(ms); }
    }

    /// <summary>
    /// Adds page counts to the open visit and the device totals. Counts that arrive with no visit
    /// open go only to the totals.
    /// </summary>
    public void AddPage(PageLagCounts? counts)
    {
        if (counts is null) return;
        SoFar(counts);
        lock (_gate) { if (_visit is Visit v) v.AddPage(counts); }
    }

    /// <summary>
    /// Where the open visit stands: its freezes, the presses that hung, and how
    /// long it has been on screen. <paramref name="notYetTaken"/> is the page's
    /// share not yet added: its freezes and presses are counted in as well.
    /// </summary>
    public ResponsivenessNow? Now(PageLagCounts? notYetTaken = null)
    {
        lock (_gate)
        {
            // The visit is not ended here; its renders are read against the counters as they stand
            // now.
            if (_visit is not { } v) return null;
            var entry = v.ToEntry(_clock.GetUtcNow(), notYetTaken);
            var worst = Math.Max(entry.PageFreezeLongestMs, entry.HostFreezeLongestMs);
            return new ResponsivenessNow(
                entry.Screen, TimeSpan.FromMilliseconds(entry.OnScreenMs),
                entry.PageFreezes, entry.HostFreezes, worst,
                entry.SlowClicks, entry.SlowKeys, entry.SlowPressLongestMs, entry.Parts);
        }
    }

    private async Task CloseAfterPullAsync(Visit left, Func<Task<PageLagCounts?>> pull)
    {
        PageLagCounts? page = null;
        // A failed or thrown pull still counts the visit, with only the host freezes and renders.
        try { page = await pull(); } catch { /* the record goes in without them */ }
        if (page is not null) SoFar(page);
        // The visit has already left _visit, but ToEntry on another thread may read it, so its
        // fields change only under the lock.
        lock (_gate) left.AddPage(page);
        Count(left);
    }

    private void SoFar(PageLagCounts counts)
    {
        // Negative counts from the page are floored at zero so the totals never go down.
        Interlocked.Add(ref _freezesSoFar, Math.Max(0, counts.Freezes));
        Interlocked.Add(ref _slowPressesSoFar,
            Math.Max(0, counts.SlowClicks) + Math.Max(0, counts.SlowKeys));
    }

    private void Count(Visit visit)
    {
        try
        {
            ScreenLagEntry entry;
            // An ended visit is measured up to its end time. One never ended is measured up to
            // now.
            lock (_gate) entry = visit.ToEntry(visit.EndedAt ?? _clock.GetUtcNow(), null);
            _log.Record(entry);
        }
        // Measuring must never add to what it measures.
        catch { }
    }

    /// <summary>One visit being walked: opens with the render counters, closes with their deltas.</summary>
    private sealed class Visit
    {
        private int _pageFreezes, _pageFreezeLongest, _hostFreezes, _hostFreezeLongest;
        private long _pageFreezeMs, _hostFreezeMs;
        private int _slowClicks, _slowKeys, _pressLongest;
        private long[]? _rendersAtEnd, _slowAtEnd;
        private int[]? _slowestAtEnd;
        /// <summary>
        /// Snapshots of the running render counters, one slot per component. The visit's renders
        /// are the difference between end and start.
        /// </summary>
        private readonly long[] _rendersAtStart = new long[RenderAudit.Parts];
        private readonly long[] _slowAtStart = new long[RenderAudit.Parts];
        // By band, for freezes and for presses.
        private readonly int[] _freezeBands = new int[ScreenLoadBands.Count];
        private readonly int[] _pressBands = new int[ScreenLoadBands.Count];

        public Visit(string screen, DateTimeOffset since)
        {
            Screen = screen; Since = since;
            RenderAudit.Read(_rendersAtStart, _slowAtStart);
            // Slowest times are taken and reset here, so the slowest times read at End belong to
            // this visit alone.
            RenderAudit.TakeSlowest();   // drop what came before this visit
        }

        public string Screen { get; }
        public DateTimeOffset Since { get; }
        public DateTimeOffset? EndedAt { get; private set; }

        public void End(DateTimeOffset at)
        {
            // Only the first End counts, so a later call cannot move the end time or retake the
            // counters.
            if (EndedAt is not null) return;
            EndedAt = at;
            _rendersAtEnd = new long[RenderAudit.Parts];
            _slowAtEnd = new long[RenderAudit.Parts];
            RenderAudit.Read(_rendersAtEnd, _slowAtEnd);
            _slowestAtEnd = RenderAudit.TakeSlowest();
        }

        // Called under the meter's lock.
        public void HostFroze(int ms)
        {
            _hostFreezes++;
            _hostFreezeMs += ms;
            _hostFreezeLongest = Math.Max(_hostFreezeLongest, ms);
            _freezeBands[ScreenLoadBands.Of(ms)]++;
        }

        public void AddPage(PageLagCounts? c)
        {
            if (c is null) return;
            _pageFreezes += Math.Max(0, c.Freezes);
            _pageFreezeMs += Math.Max(0, c.FreezeMs);
            _pageFreezeLongest = Math.Max(_pageFreezeLongest, c.FreezeLongestMs);
            _slowClicks += Math.Max(0, c.SlowClicks);
            _slowKeys += Math.Max(0, c.SlowKeys);
            _pressLongest = Math.Max(_pressLongest, c.PressLongestMs);
            AddBands(_freezeBands, c.FreezeBands);
            AddBands(_pressBands, c.PressBands);
        }

        private static void AddBands(int[] into, int[]? from)
        {
            if (from is null) return;
            for (var band = 0; band < into.Length && band < from.Length; band++)
                into[band] += Math.Max(0, from[band]);
        }

        public ScreenLagEntry ToEntry(DateTimeOffset at, PageLagCounts? extra)
        {
            // A visit still open is counted against the render counters as they stand now.
            var at2 = _rendersAtEnd;
            var slow2 = _slowAtEnd;
            if (at2 is null || slow2 is null)
            {
                at2 = new long[RenderAudit.Parts];
                slow2 = new long[RenderAudit.Parts];
                RenderAudit.Read(at2, slow2);
            }
            // An open visit has not taken its slowest times yet, so it reports 0 for each.
            var slowest = _slowestAtEnd ?? new int[RenderAudit.Parts];

            var parts = new List<ScreenLagPart>(RenderAudit.Parts);
            int renders = 0, slow = 0, worst = 0;
            for (var part = 0; part < RenderAudit.Parts; part++)
            {
                // A counter that went backwards gives zero instead of a negative count. Components
                // with no renders are left out of the entry.
                var drew = (int)Math.Clamp(at2[part] - _rendersAtStart[part], 0, int.MaxValue);
                if (drew == 0) continue;

                // Slow renders are capped at the renders, so a part never reports more slow
                // renders than renders. For example, 5 renders with a slow delta of 7 give 5.
                var late = (int)Math.Clamp(slow2[part] - _slowAtStart[part], 0, drew);
                parts.Add(new ScreenLagPart(RenderAudit.Names[part], drew, late, slowest[part]));
                renders += drew;
                slow += late;
                worst = Math.Max(worst, slowest[part]);
            }

            var freezeBands = (int[])_freezeBands.Clone();
            var pressBands = (int[])_pressBands.Clone();
            // The extra counts are added to copies, so previewing with Now leaves the visit
            // unchanged.
            AddBands(freezeBands, extra?.FreezeBands);
            AddBands(pressBands, extra?.PressBands);

            var onScreen = at - Since;
            // A clock that went back gives zero time on screen. More than twelve hours is capped
            // at MaxVisit.
            if (onScreen < TimeSpan.Zero) onScreen = TimeSpan.Zero;
            if (onScreen > MaxVisit) onScreen = MaxVisit;

            return new ScreenLagEntry(
                Screen, 1, (long)onScreen.TotalMilliseconds,
                _pageFreezes + (extra?.Freezes ?? 0),
                _pageFreezeMs + (extra?.FreezeMs ?? 0),
                Math.Max(_pageFreezeLongest, extra?.FreezeLongestMs ?? 0),
                _hostFreezes, _hostFreezeMs, _hostFreezeLongest, freezeBands,
                _slowClicks + (extra?.SlowClicks ?? 0), _slowKeys + (extra?.SlowKeys ?? 0),
                Math.Max(_pressLongest, extra?.PressLongestMs ?? 0), pressBands,
                renders, slow, worst,
                parts);
        }
    }
}
