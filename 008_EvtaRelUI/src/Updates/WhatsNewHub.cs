namespace EvtaRel.UI.Updates;

/// <summary>
/// One shared call that asks whoever owns a window to show the What's New
/// dialog, so every route into the app converges on it.
/// </summary>
public sealed class WhatsNewHub
{
    public event Func<Task>? ShowRequested;

    /// <summary>
    /// Raises <see cref="ShowRequested"/> if anyone is listening. Asking when no
    /// window is attached is the normal state for a client with none, so it is
    /// not a failure.
    /// </summary>
    public Task RequestAsync() => ShowRequested?.Invoke() ?? Task.CompletedTask;
}
