namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// A network that cannot be read: availability is never known and no change is ever raised.
/// </summary>
public sealed class NoWindowsNetwork : IWindowsNetwork
{
    /// <summary>
    /// Null means unknown, never false, so nothing reads this as a network being down.
    /// </summary>
    public bool? IsAvailable => null;
    /// <summary>
    /// Empty accessors drop subscribers, since no change will ever be raised.
    /// </summary>
    public event Action? Changed { add { } remove { } }
}
