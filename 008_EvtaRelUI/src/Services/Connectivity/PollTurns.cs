using EvtaRel.UI.Comms;
using EvtaRel.UI.Shell;
using Raldalio.Client;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// One turn of a poll that the shell and the pages run on a timer: nothing is asked while the
/// connection is down, and a turn that fails is only a turn missed, never an error on the page.
/// </summary>
public static partial class PollTurns
{
    /// <summary>Whether a turn may ask the server now.</summary>
    private static bool MayAsk(IConnectionState connection) => connection.Status != ConnectionStatus.NotConnected;

    /// <summary>Reads the notification feed again.</summary>
    public static async Task NotificationsAsync(IConnectionState connection, NotificationFeed feed, IRaldalioApiClient api)
    {
        if (!MayAsk(connection)) return;
        try { await feed.RefreshAsync(api); }
        catch (Exception) { /* the next turn asks again */ }
    }

    /// <summary>Reads the broadcasts again.</summary>
    public static async Task BroadcastsAsync(IConnectionState connection, BroadcastFeed feed, IRaldalioApiClient api)
    {
        if (!MayAsk(connection)) return;
        try { await feed.LoadAsync(api); }
        catch (Exception) { /* the next turn asks again */ }
    }
}
