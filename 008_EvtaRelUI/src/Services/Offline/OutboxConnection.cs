using Raldalio.Client.Offline.Items;
using EvtaRel.UI.Services.Connectivity;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// The outbox's reading of network reach: online when the connection state says so.
/// </summary>
public sealed class OutboxConnection : IOutboxConnection
{
    private readonly IConnectionState _state;

    public OutboxConnection(IConnectionState state) =>
        _state = state ?? throw new ArgumentNullException(nameof(state));

    /// <summary>
    /// Any status but Online, including one still connecting, counts as offline to the outbox.
    /// </summary>
    public bool IsOnline => _state.Status == ConnectionStatus.Online;
}
