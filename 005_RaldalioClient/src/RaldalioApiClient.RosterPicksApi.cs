using System.Net.Http.Json;
using Raldalio.Application.DTOs.Users;

namespace Raldalio.Client;

// Each screen's remembered roster views: this client reads and writes the
// record whole.
public partial class RaldalioApiClient
{
    /// <summary>Your remembered roster views; an empty record when there
    /// are none to read.</summary>
    public async Task<RosterPicksDto> GetRosterPicksAsync()
    {
        // Any non-success throws, including 404; only a null body gives the empty record.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/userpreferences/roster-picks");
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException("Your roster views could not be read", null, response.StatusCode, false, null, null);
        }
        return await response.Content.ReadFromJsonAsync<RosterPicksDto>(_jsonOptions)
            ?? new RosterPicksDto();
    }

    /// <summary>Remember your roster views and hand back what the server
    /// holds.</summary>
    public async Task<RosterPicksDto> SetRosterPicksAsync(RosterPicksDto picks)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/userpreferences/roster-picks");
        request.Content = JsonContent.Create(picks);
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException(
                await ExtractErrorMessageAsync(response, "Your roster views were not saved"),
                null, response.StatusCode, false, null, null);
        }
        // The server's copy is returned so the caller holds whatever the server kept.
        return await response.Content.ReadFromJsonAsync<RosterPicksDto>(_jsonOptions)
            ?? new RosterPicksDto();
    }
}
