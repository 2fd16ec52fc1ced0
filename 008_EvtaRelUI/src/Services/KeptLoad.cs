using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Services;

/// <summary>
/// One screen's read through <see cref="KeptScreens"/>: the kept copy is shown first, marked
/// <see cref="Updating"/>, then the live read replaces it and is kept for next time.
/// </summary>
public sealed class KeptLoad
{
    private KeptLoad(KeptScreens? kept) => Kept = kept;

    /// <summary>The kept copies; null where the head registers none, and nothing is kept.</summary>
    public KeptScreens? Kept { get; }

    /// <summary>True while a kept copy is on screen and the live read has not come back.</summary>
    public bool Updating { get; private set; }

    /// <summary>True when the latest read put a kept copy on screen before the live one.</summary>
    public bool ShownKept { get; private set; }

    public static KeptLoad For(IServiceProvider provider) => new(provider.GetService<KeptScreens>());

    /// <summary>Counts the cancels, so a read begun before one neither applies nor keeps its answer.</summary>
    private int _run;

    /// <summary>Drops the answer of any read under way: it is neither shown nor kept.</summary>
    public void Cancel()
    {
        _run++;
        Updating = false;
    }

    public Task<bool> RunAsync<T>(string key, Func<Task<T>> fetch, Action<T> onLoaded, Action? onFail = null)
        => RunAsync(key, fetch, value => { onLoaded(value); return Task.CompletedTask; }, onFail);

    /// <summary>The same, with <paramref name="changed"/> (the redraw) after each copy is applied.</summary>
    public Task<bool> RunAsync<T>(string key, Func<Task<T>> fetch, Action<T> onLoaded, Action changed, Action? onFail)
        => RunAsync(key, fetch, value => { onLoaded(value); changed(); return Task.CompletedTask; }, onFail);

    /// <summary>The same with an awaited <paramref name="onLoaded"/>, <paramref name="changed"/> (the redraw) after each copy.</summary>
    public Task<bool> RunAsync<T>(string key, Func<Task<T>> fetch, Func<T, Task> onLoaded, Action changed, Action? onFail)
        => RunAsync(key, fetch, async value => { await onLoaded(value); changed(); }, onFail);

    /// <summary>Applies the kept copy, then the live one, redrawing after each; a failed live read
    /// with a copy on screen keeps the copy.</summary>
    public Task<bool> ShowAsync<T>(string key, Func<Task<T>> fetch, Action<T> apply, Action changed)
        => RunAsync(key, fetch, apply, changed, null);

    /// <summary>
    /// Hands the kept copy, if any, to <paramref name="onLoaded"/>, then the live one. True when
    /// the live read came back. A failed live read with a kept copy on screen leaves the copy and
    /// calls <paramref name="onFail"/>; without a copy the failure is thrown to the screen.
    /// </summary>
    public async Task<bool> RunAsync<T>(string key, Func<Task<T>> fetch, Func<T, Task> onLoaded, Action? onFail = null)
    {
        bool shown = false;
        int run = _run;
        ShownKept = false;
        if (Kept is not null && Kept.TryGet(key, out T held))
        {
            Updating = true;
            shown = true;
            ShownKept = true;
            await onLoaded(held);
        }
        T live;
        try
        {
            live = await fetch();
        }
        catch when (run != _run)
        {
            return false;
        }
        catch when (shown)
        {
            Updating = false;
            onFail?.Invoke();
            return false;
        }
        catch
        {
            Updating = false;
            throw;
        }
        if (run != _run) return false;
        Updating = false;
        Kept?.Keep(key, live);
        await onLoaded(live);
        return true;
    }
}

/// <summary>The named form of <see cref="KeptLoad.RunAsync{T}(string, Func{Task{T}}, Func{T, Task}, Action?)"/>
/// (load, use, done, paint), kept apart so that a null onFail still picks one overload.</summary>
public static class KeptLoadNamed
{
    /// <summary>The same, with <paramref name="use"/> for each copy, <paramref name="done"/> once a copy is on
    /// screen, and <paramref name="paint"/> for the live copy alone.</summary>
    public static Task<bool> RunAsync<T>(this KeptLoad kept, string key, Func<Task<T>> load, Action<T> use, Action done, Action<T> paint)
        => kept.RunAsync(key, load, value =>
        {
            bool live = !kept.Updating;
            use(value);
            done();
            if (live) paint(value);
            return Task.CompletedTask;
        });

    /// <summary>The same with an awaited <paramref name="apply"/>, and <paramref name="changed"/> (the redraw)
    /// after each copy is applied.</summary>
    public static Task<bool> RunAsync<T>(this KeptLoad kept, string key, Func<Task<T>> fetch, Func<T, Task> apply, Action changed)
        => kept.RunAsync(key, fetch, async value =>
        {
            await apply(value);
            changed();
        });
}
