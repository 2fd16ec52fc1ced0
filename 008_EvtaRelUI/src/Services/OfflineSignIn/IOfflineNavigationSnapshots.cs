using Raldalio.Client.Offline;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Notes where each open page stands when an offline sitting locks or closes, while the copy is still
/// readable; cleared when the sitting opens again.
/// </summary>
public interface IOfflineNavigationSnapshots
{
    void CaptureAll(OfflineAccount account);

    void Clear();
}

/// <summary>The snapshots held in memory for this run of the program.</summary>
public sealed class MemoryNavigationSnapshots : IOfflineNavigationSnapshots
{
    private readonly object _gate = new();

    /// <summary>The account whose places were last noted, and when.</summary>
    public (OfflineAccount Account, DateTimeOffset At)? Last { get; private set; }

    public void CaptureAll(OfflineAccount account)
    {
        lock (_gate) Last = (account, DateTimeOffset.UtcNow);
    }

    public void Clear()
    {
        lock (_gate) Last = null;
    }
}
