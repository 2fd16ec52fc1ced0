namespace Raldalio.Client;

/// <summary>
/// The statement that a request continues something already explained. Whoever explained it
/// opens the window, and every request sent inside it counts as a continuation, as does one
/// marked with <see cref="HttpConfig.ContinuationOption"/>.
///
/// <para>
/// The marker flows with the calling async context, so it reaches everything that task
/// awaits and not what runs beside it. Opening the window saves the previous value and
/// disposing restores it; disposing twice changes nothing.
/// </para>
/// </summary>
public static class Continuation
{
    /// <summary>
    /// AsyncLocal changes made inside an awaited async method do not flow back to its caller, so
    /// opening the window inside a helper does not mark the caller.
    /// </summary>
    private static readonly AsyncLocal<bool> Marked = new();

    /// <summary>Whether a request sent now is the explained one's continuation.</summary>
    public static bool IsActive => Marked.Value;

    /// <summary>Opens the window; its end is the disposal.</summary>
    public static IDisposable Begin()
    {
        // Saving the old value lets nested windows work: disposing the inner one leaves the outer
        // one still open.
        var was = Marked.Value;
        Marked.Value = true;
        return new Scope(was);
    }

    private sealed class Scope : IDisposable
    {
        private readonly bool _was;
        private bool _disposed;

        public Scope(bool was) => _was = was;

        public void Dispose()
        {
            // Disposing twice must not restore an older value over a window opened since.
            if (_disposed) return;
            _disposed = true;
            Marked.Value = _was;
        }
    }
}
