using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
namespace EvtaRel.UI.Meetings;
/// <summary>
/// One open meeting's live connection: it joins the meeting's group
/// and says whenever the meeting's state changes.
/// </summary>
public sealed class MeetingLiveFeed : IAsyncDisposable
{
    private HubConnection _hub;
    private string _code;

    public static string HubUrl(string apiBase) =>
        apiBase.TrimEnd('/') + "/hubs/meetings";

    /// <summary>Whether this feed is open now.</summary>
    public bool Connected => _hub?.State == HubConnectionState.Connected;

    /// <summary>The meeting moved to the state this value names.</summary>
    public event Action<int> Changed;

    /// <summary>Open the feed, register the events and join the
    /// meeting's group.</summary>
    public async Task StartAsync(string apiBase, string roomCode, CancellationToken ct)
    {
        // A second start is ignored, even after a failed first one, since _hub stays set; dispose
        // before starting again.
        if (_hub != null)
            return;
        // The reconnect handler reads _code, so it must be set before the connection can
        // reconnect.
        _code = roomCode;

        var hub = new HubConnectionBuilder()
            .WithUrl(HubUrl(apiBase))
            .WithAutomaticReconnect()
            .Build();

        // Changed is raised on the connection's callback thread; subscribers that render must move
        // to their own context.
        hub.On<int>("StateChanged", v => Changed?.Invoke(v));

        // A connection that comes back is back in nobody's group, so
        // joining again is what keeps it receiving events.
        hub.Reconnected += async _ =>
        {
            try
            {
                await hub.InvokeAsync("Join", _code);
            }
            catch
            {
            }
        };

        // Stored before starting so that a dispose during start still reaches the connection.
        _hub = hub;
        try
        {
            await hub.StartAsync(ct);
            await hub.InvokeAsync("Join", roomCode, ct);
        }
        // A feed that cannot open is not a failure the caller sees.
        catch (Exception) when (!ct.IsCancellationRequested) { }
    }

    public async ValueTask DisposeAsync()
    {
        var hub = _hub;
        if (hub == null)
            return;
        // Cleared before awaiting so a second dispose returns at once.
        _hub = null;
        try
        {
            await hub.DisposeAsync();
        }
        catch
        {
        }
    }
}
