using Raldalio.Client.Offline.Items;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// Sends kept notes when the connection comes back. The edge is taken from Online with a
/// previous value that was not Online.
/// </summary>
public sealed class OutboxRecovery : IDisposable
{
    private readonly IConnectionState _state;
    private readonly Outbox _outbox;
    /// <summary>
    /// 0 until Start runs, then 1; exchanged so Start subscribes only once.
    /// </summary>
    private int _started;
    /// <summary>
    /// -1 matches no status, but Start overwrites it before any event can arrive.
    /// </summary>
    private int _last = -1;

    public OutboxRecovery(IConnectionState state, Outbox outbox)
    {
        _state = state ?? throw new ArgumentNullException(nameof(state));
        _outbox = outbox ?? throw new ArgumentNullException(nameof(outbox));
    }

    public void Start()
    {
        if (Interlocked.Exchange(ref _started, 1) == 1) { return; }
        // The status as it is now is the baseline.
        Volatile.Write(ref _last, (int)_state.Status);
        _state.Changed += OnChanged;
    }

    public void Dispose()
    {
        // Unsubscribes only if Start subscribed; a second Dispose removes a handler already gone,
        // which does nothing.
        if (Volatile.Read(ref _started) == 1) { _state.Changed -= OnChanged; }
    }

    private void OnChanged()
    {
        var status = _state.Status;
        // Exchange reads and stores in one step, so two changes racing cannot both see the same
        // previous value and send twice for one edge.
        var previous = (ConnectionStatus)Interlocked.Exchange(ref _last, (int)status);
        // Online, and the previous reading was not; skipped while an ended session is held.
        if (status == ConnectionStatus.Online && previous != ConnectionStatus.Online
            && !_state.HoldsEndedSession)
        {
            // Only the edge into Online sends; repeated Online events after it do not.
            _outbox.SendAfterRecovery();
        }
    }
}
