namespace Raldalio.Client;

/// <summary>
/// Holds requests to Raldalio while the <see cref="ReturnGate"/> is cut off or the request's
/// turn has not come yet. Without a gate every request goes through, as do requests allowed
/// while not connected and requests made during an offline sitting. A request whose wait ends
/// in a cut-off fails as not sent.
/// </summary>
public sealed class ReturnGateHandler(ReturnGate? gate = null,
    Raldalio.Client.Offline.Reading.OfflineSittingLink? offline = null) : DelegatingHandler
{
    private readonly ReturnGate? _gate = gate;

    private readonly Raldalio.Client.Offline.Reading.OfflineSittingLink? _offline = offline;

    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Stage is read outside any wait, so a gate that opens right after still lets the request
        // through here.
        if (_gate is null || _gate.Stage == ReturnStage.Open
            || SendRules.MaySendWhileNotConnected(request)
            || InSitting())
        {
            return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }

        if (!await _gate.WaitForTurnAsync(ReturnGate.TurnOf(request), cancellationToken).ConfigureAwait(false))
        {
            // A request released only into a cut-off fails as not sent, carrying whether it was a
            // read.
            throw new ConnectivityException(ConnectivityKind.NotSent, SendRules.IsRead(request), null, false);
        }

        return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
    }

    private bool InSitting()
    {
        try
        {
            Raldalio.Client.Offline.IOfflineSitting? sitting = _offline?.Sitting;
            // A failure reading the sitting counts as no sitting, so the gate still applies.
            return sitting is not null && sitting.Phase != default;
        }
        catch
        {
            return false;
        }
    }
}
