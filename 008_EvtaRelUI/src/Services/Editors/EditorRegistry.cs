namespace EvtaRel.UI.Services.Editors;

/// <summary>
/// The forms each open window is still owed, so that navigating away or closing one of them can
/// say what is about to be lost.
/// </summary>
/// <remarks>
/// One per open window. A form registers when it opens and disposes the registration when it
/// closes. When a window token is handed in, the form is forgotten once that token is cancelled;
/// a token already cancelled makes the registration return forgotten rather than pinning a form
/// that will never be asked again.
///
/// No cap: a form the registry refused would be one whose edits navigation stops caring about.
/// </remarks>
public sealed class EditorRegistry
{
    private readonly Lock _gate = new();
    private readonly List<Tracked> _tracked = [];

    /// <summary>
    /// Records a form that is still open until it is disposed, or until its window goes.
    /// </summary>
    /// <remarks>
    /// <paramref name="unkept"/> is asked each time anything asks, so it says what the form holds
    /// at that moment rather than at registration.
    ///
    /// Disposing the returned registration is safe at any time and idempotent.
    /// </remarks>
    public IDisposable Track(Func<string?> unkept, CancellationToken windowClosed = default)
    {
        ArgumentNullException.ThrowIfNull(unkept);

        // Created before the cancellation check so the already-cancelled path can hand back a
        // registration that is disposed from the start.
        var tracked = new Tracked(this, unkept);
        if (windowClosed.IsCancellationRequested)
        {
            // The window is gone before it began. Adding this would pin the form for the rest of
            // the process, in exchange for an answer nothing is still able to ask for.
            return tracked.Forgotten();
        }

        // Added under the lock before the callback is registered, so a token cancelled in between
        // still finds the form to remove.
        using (_gate.EnterScope())
        {
            _tracked.Add(tracked);
        }

        // A closed window leaves no edits to guard. Its own Dispose follows for the normal route.
        if (windowClosed.CanBeCanceled)
        {
            // Register runs the callback inline when the token was cancelled after the check
            // above; Dispose is idempotent, so that race only removes the form early.
            tracked.EndsWith(windowClosed.Register(
                static form => ((Tracked)form!).Dispose(), tracked));
        }
        return tracked;
    }

    /// <summary>
    /// What the open forms are still owed, one name per form that holds unsaved work.
    /// </summary>
    /// <remarks>
    /// A form that throws, or answers <see langword="null"/>, is left out of the answer.
    /// </remarks>
    public IReadOnlyList<string> Unkept()
    {
        Tracked[] snapshot;
        using (_gate.EnterScope())
        {
            // Snapshot, so asking a form what it holds is never under this lock: a form's own
            // answer may take its own lock, and nesting the two is how lock-ordering deadlocks are
            // born.
            snapshot = [.. _tracked];
        }

        var names = new List<string>();
        foreach (var form in snapshot)
        {
            try
            {
                // Ask returns null once the form is disposed, so a form disposed after the
                // snapshot is left out.
                var name = form.Ask();
                if (name is not null)
                {
                    // A blank name still counts as unsaved work, under a generic label, rather
                    // than being dropped.
                    names.Add(string.IsNullOrWhiteSpace(name) ? "A form" : name.Trim());
                }
            }
            catch (Exception)
            {
                // Deliberately broad and silent: a failing form must never be the thing that
                // changes page.
            }
        }
        return names;
    }

    /// <summary>Raised when a form's work moves on: with null after a save was refused, with its words once it is kept.</summary>
    public event Action<string?>? Moved;

    /// <summary>Says that a form's work is still open after a save that did not land.</summary>
    public void Touch() => Moved?.Invoke(null);

    /// <summary>Says that a form's work was kept, in the words to show for it.</summary>
    public void Complete(string words) => Moved?.Invoke(words);

    /// <summary>
    /// The label for a form: its title, followed by what it is about when that is given.
    /// </summary>
    public static string Name(string title, string? about) =>
        about is { Length: > 0 } && !string.IsNullOrWhiteSpace(about)
            ? $"{title} ({about.Trim()})"
            : title;

    private void Forget(Tracked tracked)
    {
        using (_gate.EnterScope())
        {
            // Removes by reference; Tracked has no value equality, so only this registration goes.
            _tracked.Remove(tracked);
        }
    }

    private sealed class Tracked(EditorRegistry registry, Func<string?> unkept) : IDisposable
    {
        private int _disposed;

        // Registered once the form has a window to end with, and taken off at Dispose rather
        // than left to fire afterwards.
        private CancellationTokenRegistration _window;

        public string? Ask() => Volatile.Read(ref _disposed) != 0 ? null : unkept();

        public void EndsWith(CancellationTokenRegistration window)
        {
            _window = window;
            // Covers Dispose running between Track adding the form and this assignment: Dispose
            // would have unregistered a default registration, so this one must be taken off here.
            if (Volatile.Read(ref _disposed) != 0)
            {
                // Disposed while this was still being attached.
                window.Unregister();
            }
        }

        /// <summary>For a window that ended before the form was registered.</summary>
        public Tracked Forgotten()
        {
            Volatile.Write(ref _disposed, 1);
            return this;
        }

        public void Dispose()
        {
            // Exchange makes the first caller the only one that forgets and unregisters, whether
            // the window callback or the form gets there first.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            registry.Forget(this);
            // Unregistering a default registration does nothing, so this is harmless for a form
            // tracked without a window token.
            _window.Unregister();
        }
    }
}
