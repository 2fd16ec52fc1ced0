/*
 * Tracks when each registered page source last loaded and refreshes them all together. A page
 * registers a refresh callback, calls Loaded on the returned source after each load, and disposes
 * it to unregister. Every change goes through Notify to raise Changed. Oldest and FirstLoadsIn
 * summarise the sources, and RefreshAllAsync runs the invalidate action before awaiting each
 * refresh in turn.
 */
namespace EvtaRel.UI.Services;

public sealed class FreshnessTracker
{
    private readonly Action? _invalidate;
    private readonly List<FreshnessSource> _sources = [];

    public FreshnessTracker(Action? invalidate = null) => _invalidate = invalidate;

    public bool Refreshing { get; private set; }

    public DateTime? Oldest
    {
        get
        {
            // Skips sources that have not loaded yet, so the result is null until at least one has
            // loaded.
            DateTime? oldest = null;
            foreach (FreshnessSource source in _sources)
                if (source.LoadedAt is { } made &&
                    (oldest is null || made < oldest))
                    oldest = made;
            return oldest;
        }
    }

    /// <summary>
    /// False with no sources, so an empty tracker never reads as loaded.
    /// </summary>
    public bool FirstLoadsIn => _sources.Count > 0 &&
        _sources.TrueForAll(source => source.LoadedAt is not null);

    public async Task WhenFirstLoadedAsync(TimeSpan limit,
        TimeSpan noPane, TimeSpan? poll = null)
    {
        TimeSpan step = poll ?? TimeSpan.FromMilliseconds(50);
        System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
        bool inBefore = false;
        // Returns once FirstLoadsIn holds on two polls in a row, or after noPane passes with no
        // sources registered. Otherwise it stops quietly at limit.
        while (watch.Elapsed < limit)
        {
            if (_sources.Count == 0 && watch.Elapsed >= noPane) return;
            bool inNow = FirstLoadsIn;
            if (inNow && inBefore) return;
            inBefore = inNow;
            await Task.Delay(step);
        }
    }

    public event Action? Changed;

    public FreshnessSource Register(Func<Task> refresh)
    {
        FreshnessSource source = new(this, refresh);
        _sources.Add(source);
        Notify();
        return source;
    }

    public async Task RefreshAllAsync()
    {
        // A call made during a refresh returns at once instead of overlapping.
        if (Refreshing) return;

        Refreshing = true;
        Notify();
        try
        {
            _invalidate?.Invoke();
            // Iterates a copy, so sources that unregister mid-refresh cannot break the loop.
            foreach (FreshnessSource source in _sources.ToList())
                try { await source.RefreshAsync(); }
                catch { /* a source that fails reads as it did; not fatal */ }
        }
        finally
        {
            Refreshing = false;
            Notify();
        }
    }

    internal void Remove(FreshnessSource source)
    {
        _sources.Remove(source);
        Notify();
    }

    internal void Notify() => Changed?.Invoke();
}

public sealed class FreshnessSource : IDisposable
{
    private readonly FreshnessTracker _owner;
    private readonly Func<Task> _refresh;

    internal FreshnessSource(FreshnessTracker owner, Func<Task> refresh)
    {
        _owner = owner;
        _refresh = refresh;
    }

    /// <summary>
    /// No source: what a page holds until it registers one, so <c>??=</c> still registers it.
    /// </summary>
    public static FreshnessSource? NotWatching => null;

    public DateTime? LoadedAt { get; private set; }

    public void Loaded()
    {
        LoadedAt = DateTime.Now;
        _owner.Notify();
    }

    internal Task RefreshAsync() => _refresh();

    public void Dispose() => _owner.Remove(this);
}

public static class FreshnessRules
{
    /// <summary>
    /// Renders 12-hour time: 00:05 gives 12:05am and 13:07 gives 1:07pm.
    /// </summary>
    public static string Stamp(DateTime local)
        => $"Updated {(local.Hour % 12 is 0 ? 12 : local.Hour % 12)}:{local.Minute:00}{(local.Hour < 12 ? "am" : "pm")}";

    public static string Action(bool refreshing)
        => refreshing ? "Refreshing…" : "Refresh";
}
