namespace Raldalio.Client.Offline;

/// <summary>
/// Whether anything in this client reads from a profile other than this
/// machine's own.
/// </summary>
public interface IViewingAs
{
    bool IsViewingAs { get; }

    /// <summary>Raised when the profile being viewed changes or stops being one.</summary>
    event Action Changed;
}

/// <summary>
/// Always this machine's own account: the offline client's only answer.
/// </summary>
public sealed class NotViewingAs : IViewingAs
{
    /// <summary>
    /// The offline client only ever reads its own machine's profile.
    /// </summary>
    public bool IsViewingAs => false;

    /// <summary>
    /// Handlers are dropped because the value never changes, so Changed is never raised.
    /// </summary>
    public event Action Changed
    {
        add { }
        remove { }
    }
}
