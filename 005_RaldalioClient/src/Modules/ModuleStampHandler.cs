using System.Linq;
using System.Net.Http;

namespace Raldalio.Client.Modules;

/// <summary>Reads the switched-on set's stamp off every answer from the Raldalio API, so a switch is heard at the next request.</summary>
/// <remarks>
/// Gateway pages are skipped: they carry no stamp of the API's own.
/// </remarks>
public sealed class ModuleStampHandler : DelegatingHandler
{
    private readonly ModuleStampWatch _watch;

    /// <summary>Makes the handler, reporting to <paramref name="watch"/>.</summary>
    public ModuleStampHandler(ModuleStampWatch watch)
    {
        _watch = watch ?? throw new ArgumentNullException(nameof(watch));
    }

    /// <summary>Sends the request and reports the answer's stamp; a stamp that cannot be read is ignored.</summary>
    protected override async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The stamp is read only after the whole answer has arrived, and nothing is reported for a
        // request that threw.
        var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
        try
        {
            // Faults in the watch are swallowed too, so a watch that throws never loses the caller
            // the response.
            if (!ConnectivityHandler.IsGatewayPage(response)) _watch.SawHeader(StampOf(response));
        }
        catch
        {
            // A stamp that cannot be read is not worth losing the answer over.
        }

        return response;
    }

    /// <summary>The stamp on an answer, or null when there is none to read.</summary>
    public static string? StampOf(HttpResponseMessage response)
    {
        ArgumentNullException.ThrowIfNull(response);
        // When a header is repeated, only its first value is used.
        return response.Headers.TryGetValues("X-Raldalio-Modules", out var values)
            ? values.FirstOrDefault()
            : null;
    }
}
