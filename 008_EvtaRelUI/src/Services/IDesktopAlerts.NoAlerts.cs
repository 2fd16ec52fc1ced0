namespace EvtaRel.UI.Services;

/// A posting that would not show: every call does nothing.
public sealed class NoDesktopAlerts : IDesktopAlerts
{
    /// <summary>
    /// Used where posting cannot show. The Opened event keeps no handlers, so it never fires.
    /// </summary>
    public void Show(DesktopAlert alert) { }
    public void Withdraw(string key) { }
    public void Clear() { }

    /// Nothing is here to register.
    public event Action<string> Opened { add { } remove { } }
}

/// One notice the way the desktop files it: a stable key, the two lines the notice
/// carries ("Title"/"Text") and the route it opens.
public sealed record DesktopAlert(string Key, string Title, string Text, string? Route)
{
    public bool Silent { get; init; }

    public bool WhenAway { get; init; }
}
