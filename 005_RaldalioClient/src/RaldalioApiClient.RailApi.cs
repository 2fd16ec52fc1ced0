/*
 * Reads, replaces and clears the caller's saved layout, using one route and telling the three
 * actions apart by verb alone (GET, PUT, DELETE). Each call builds an authenticated request, sends
 * it and turns a non-success status into an ApiException.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Raldalio.Core.Rail;

namespace Raldalio.Client;

// Your rail: read, save and reset your own saved layout. DELETE is the Reset
// action.
public partial class RaldalioApiClient
{
    public async Task<RailLayout?> GetMyRailAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/me/rail");
        var response = await _httpClient.SendAsync(request);

        // No save yet.
        if (response.StatusCode is System.Net.HttpStatusCode.NoContent
            or System.Net.HttpStatusCode.NotFound)
        {
            // Both 204 and 404 mean there is no layout, so callers get null for either instead of
            // an exception.
            return null;
        }

        if (!response.IsSuccessStatusCode)
        {
            // The read failure uses fixed text, unlike save and reset, which first try the
            // server's error message.
            throw new ApiException("Your rail could not be read", null, response.StatusCode, false, null, null);
        }

        // A body holding the JSON literal null also comes back as null, the same as no save.
        return await response.Content.ReadFromJsonAsync<RailLayout>(_jsonOptions);
    }

    public async Task<RailLayout> SetMyRailAsync(RailLayout layout)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put, "api/me/rail");
        request.Content = JsonContent.Create(layout);
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException(
                await ExtractErrorMessageAsync(response, "Your rail was not saved"),
                null, response.StatusCode, false, null, null);
        }
        // The server echoes the save; without a body the sent layout stands.
        var body = await response.Content.ReadAsStringAsync();
        if (string.IsNullOrWhiteSpace(body))
        {
            return layout;
        }
        // A body that deserializes to null also falls back to the layout that was sent.
        return JsonSerializer.Deserialize<RailLayout>(body, _jsonOptions) ?? layout;
    }

    public async Task ResetMyRailAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete, "api/me/rail");
        var response = await _httpClient.SendAsync(request);
        if (!response.IsSuccessStatusCode)
        {
            throw new ApiException(
                await ExtractErrorMessageAsync(response, "Your rail was not put back"),
                null, response.StatusCode, false, null, null);
        }
    }
}
