namespace EvtaRel.UI.Shell;

/// <summary>
/// Routes "put that popover away" to whoever subscribed. It serves
/// components that cannot reach the popover's owner as a typed field.
/// </summary>
public sealed class PutAwaySignal
{
    public event Action? PutAway;
    /// <summary>
    /// Handlers run synchronously on the raising thread; with no subscriber, nothing happens.
    /// </summary>
    public void Raise() => PutAway?.Invoke();
}
