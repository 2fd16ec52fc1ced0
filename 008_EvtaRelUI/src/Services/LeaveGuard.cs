using System.Linq;

namespace EvtaRel.UI.Services;

/// <summary>
/// Holds changed screens so they can be left a way that discards nothing.
///
/// A screen needs this only for its changes: it does not know that a new window has
/// opened, only that a request has arrived, and asking then would put a question
/// into a window of their own. This says to each window that its own screen has
/// unsaved work — from there a watcher in the shell that already concerns itself
/// with these things asks, when the person tries to leave, and leaving happens once
/// they have answered. Asking at the window itself would leave the screen behind
/// holding work no one could reach.
/// </summary>
public sealed class LeaveGuard
{
    /// <summary>
    /// Order matters: a later watch sits above earlier ones, and the lock guards every access.
    /// </summary>
    private readonly List<Watcher> _watches = new();

    /// <summary>Say that a window's screen has work in it.</summary>
    /// <returns>It finishes saying so when the screen is taken away, so a
    /// mixin can own a watch it did not create.</returns>
    public IDisposable Watch(IWindowHost window, Func<bool> unsaved, Action<Action> ask)
    {
        var watch = new Watcher(window, unsaved, ask);
        lock (_watches)
        {
            _watches.Add(watch);
        }
        // The returned release removes only this watch, and disposing it again does nothing.
        return new Release(() =>
        {
            lock (_watches)
            {
                _watches.Remove(watch);
            }
        });
    }

    /// <summary>
    /// The last window held, if it has something to discard, is asked whether to.
    ///
    /// The last one because one a person opened later has been put there, above the
    /// other; of the windows that have work in them it is the one at the front, and
    /// it is the one drawn over the top of the rest. Answering only for work in that
    /// one would let a close fall through to the next window down saying nothing.
    /// </summary>
    public bool Hold(IWindowHost window, Action close)
    {
        Watcher? watch;
        lock (_watches)
        {
            // The latest watch for this window that still reports unsaved work; a watch with
            // nothing unsaved lets the close go ahead.
            watch = _watches.LastOrDefault(w => ReferenceEquals(w.Window, window) && w.Unsaved());
        }
        if (watch is null)
        {
            return false;
        }
        // Ask gets the close action and decides whether to run it; true tells the caller the close
        // is held.
        watch.Ask(close);
        return true;
    }

    private sealed record Watcher(IWindowHost Window, Func<bool> Unsaved, Action<Action> Ask);

    private sealed class Release : IDisposable
    {
        private Action? _release;

        public Release(Action release) => _release = release;

        /// <summary>
        /// Exchange makes the release run at most once even if disposed from two threads.
        /// </summary>
        public void Dispose() => Interlocked.Exchange(ref _release, null)?.Invoke();
    }
}
