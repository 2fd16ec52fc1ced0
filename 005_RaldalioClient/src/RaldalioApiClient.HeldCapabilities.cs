using System.Net;
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Client.Offline.Items;

namespace Raldalio.Client;

// Held work: what the server takes now, read for the outbox's gate.
public partial class RaldalioApiClient
{
    /// <inheritdoc />
    public async Task<HeldCapabilitiesRead> ReadHeldWorkCapabilitiesAsync(CancellationToken cancellationToken = default)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/offline/capabilities");
        HttpResponseMessage response;
        try
        {
            response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (HeldLost(ex) is not null)
        {
            // The server was not reached, or not heard: the outbox waits and asks again.
            return HeldCapabilitiesRead.Not(HeldCapabilitiesOutcome.Unreachable);
        }

        using (response)
        {
            // The server's clock travels with every answer, refusals included, as the held sends read it.
            var serverUtc = response.Headers.Date?.UtcDateTime;
            if (response.StatusCode == HttpStatusCode.NotFound)
                return HeldCapabilitiesRead.Not(HeldCapabilitiesOutcome.NotFound, serverUtc);
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                return HeldCapabilitiesRead.Not(HeldCapabilitiesOutcome.SignedOut, serverUtc);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    var answer = await response.Content.ReadFromJsonAsync<ApiResponse<OfflineCapabilitiesDto>>(
                        _jsonOptions, cancellationToken).ConfigureAwait(false);
                    if (answer is { IsSuccess: true, Data: { } data })
                        return HeldCapabilitiesRead.Of(data, serverUtc);
                }
                catch (Exception e) when (e is System.Text.Json.JsonException or NotSupportedException)
                {
                    // A page that is not the envelope is an answer that could not be read.
                }
            }
            return HeldCapabilitiesRead.Not(HeldCapabilitiesOutcome.Failed, serverUtc);
        }
    }
}
