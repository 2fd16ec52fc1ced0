using System.Net.Http.Json;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.Interfaces;
using Raldalio.Application.DTOs.Common;

namespace Raldalio.Client;

public partial class RaldalioApiClient
{
    /// <summary>
    /// Ends an access session. A refusal is raised with a readable message rather than returned as false.
    /// </summary>
    public async Task<bool> RevokeAccessSessionAsync(Guid sessionId, RevokeSessionRequest request)
    {
        // The session id goes into the path, and the request body carries only what the revoke
        // needs besides it.
        var httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, $"api/access/sessions/{sessionId}/revoke");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(httpRequest);

        // A 403 is checked before the status is read, so a refusal always throws with its message;
        // every other failure comes back as false.
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to end this session.");
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// A refusal here is the one a person is meant to hear, so it says what was kept rather than that something broke. The licence and the error code travel the same way the sign-in refusals do.
    /// </summary>
    private async Task ThrowIfAccessRefusedAsync(HttpResponseMessage response, string fallbackMessage)
    {
        // Only a 403 counts as a refusal here; any other status, including other failures, returns
        // quietly and is left to the caller.
        if (response.StatusCode != System.Net.HttpStatusCode.Forbidden)
        {
            return;
        }

        ApiResponse? body = null;
        try
        {
            // A 403 body that is missing, empty or not our envelope throws while it is read, and
            // is swallowed below so the refusal is still raised.
            body = await response.Content.ReadFromJsonAsync<ApiResponse>(_jsonOptions);
        }
        catch
        {
            // A refusal that did not carry a readable body is still a refusal; the fallback covers it.
        }

        // This always throws for a 403. Each part the body lacks is passed as null, and the
        // fallback message stands in for a missing readable message.
        throw BuildApiException(
            response,
            body?.Message,
            body?.CorrelationId,
            fallbackMessage,
            body?.ErrorCode,
            module: null);
    }

    /// <summary>
    /// What the platform console lists as having changed: creations, status changes, edits and removals across every
    /// person, packet and task.
    /// </summary>
    public async Task<List<object>> GetRecentAuditActivityAsync(int count = 10)
    {
        // The count is sent as the caller gives it, so any limit on it is the server's to apply.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/audit/recent?count={count}");
        var response = await _httpClient.SendAsync(request);
        // Items come back as untyped objects, so the console has to read each entry's shape for
        // itself.
        return await UnwrapApiResponseAsync<List<object>>(response, "Failed to retrieve audit activity");
    }

    /// <summary>
    /// Lists the archived rows that are what each registered person in this database has signed in and out of as, for
    /// the console's user-audit view.
    /// </summary>
    public async Task<List<UserAuditDto>> GetUserAuditHistoryAsync(int limit = 100)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/audit?limit={limit}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<UserAuditDto>>(response, "Failed to retrieve user audit history");
    }

    /// <summary>
    /// Reads the one log that carries both what the people did and what they did it to, so the console can put them in
    /// order.
    /// </summary>
    public async Task<PeopleLogDto> GetPeopleLogAsync(int limit = 500)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/audit/people?limit={limit}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PeopleLogDto>(response, "Failed to retrieve the People log");
    }

    /// <summary>
    /// The same log, held to one person by the database's id for that person.
    /// </summary>
    public async Task<PeopleLogDto> GetPersonLogAsync(int userId, int limit = 500)
    {
        // This is the same endpoint as the whole People log, only narrowed by userId, so both
        // return the same shape.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/audit/people?limit={limit}&userId={userId}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PeopleLogDto>(response, "Failed to retrieve this person's history");
    }

    /// <summary>
    /// What one person has been part of: what they signed in and out as, what they did themselves, and what was done to
    /// them.
    /// </summary>
    public async Task<PersonHistoryDto> GetPersonHistoryAsync(int userId, int limit = 500)
    {
        // This is a different route from GetPersonLogAsync, so the two can return different sets
        // for the same person.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/{userId}/audit?limit={limit}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<PersonHistoryDto>(response, "Failed to retrieve this person's history");
    }
}
