/*
 * Wraps the server's record-access and access-request routes. Every method builds a request with
 * CreateAuthenticatedRequest, sends it on _httpClient, and turns the reply into a DTO or an
 * exception. Reads go straight to UnwrapApiResponseAsync with a fallback message. Writes first
 * test IsSuccessStatusCode and throw an HttpRequestException carrying the text
 * ExtractErrorMessageAsync pulls from the reply. Methods that return nothing end after that status
 * test, so any 2xx counts as done, and none of the methods keeps state of its own between calls.
 */
using Raldalio.Application.DTOs.Roles;
using System.Net.Http.Json;

namespace Raldalio.Client;

/// <summary>
/// Time-limited access Admin grants to Explorable records, and the queue that asks for them.
/// </summary>
public partial class RaldalioApiClient
{
    /// <summary>
    /// There is no status test here, so a failed read is left to UnwrapApiResponseAsync and the
    /// fallback text passed to it.
    /// </summary>
    public async Task<RecordAccessDto> GetRecordAccessAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.Roles.RecordAccess);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<RecordAccessDto>(response, "Failed to get record access");
    }

    /// <inheritdoc/>
    public async Task<RecordAccessDto> UpdateRecordAccessAsync(UpdateRecordAccessRequest updateRequest)
    {
        // The PUT goes to the same route the read uses, with the caller's request serialized to
        // JSON as the body.
        var request = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.Roles.RecordAccess);
        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);

        // A failed status throws here with the server's reason, or the fixed text when
        // ExtractErrorMessageAsync finds none, so the unwrap below only sees success replies.
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The record access changes were not saved"));

        return await UnwrapApiResponseAsync<RecordAccessDto>(response,
            "The record access changes were not saved");
    }

    /// <summary>
    /// One person's record access is read by user id, which ApiEndpoints.AccessRequests.ForPerson
    /// places in the path.
    /// </summary>
    public async Task<ProfileRecordAccessDto> GetProfileRecordAccessAsync(int userId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.AccessRequests.ForPerson(userId));
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<ProfileRecordAccessDto>(response, "Failed to read record access");
    }

    /// <summary>
    /// Ask for access.
    /// </summary>
    public async Task<ProfileRecordAccessDto> SendAccessRequestAsync(
        int userId, SendAccessRequestRequest sendRequest)
    {
        // The send route is keyed by the person the request is for, and the reply is read as that
        // person's ProfileRecordAccessDto, so a caller can redraw from it without a second read.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.AccessRequests.Send(userId));
        request.Content = JsonContent.Create(sendRequest);

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The request was not sent"));

        return await UnwrapApiResponseAsync<ProfileRecordAccessDto>(response, "The request was not sent");
    }

    /// <summary>
    /// Say why you want better access.
    /// </summary>
    public async Task<ProfileRecordAccessDto> GiveAccessReasonAsync(int userId, string reason)
    {
        // This route is interpolated from userId here rather than taken from ApiEndpoints. The
        // reason is wrapped in a GiveAccessReasonRequest so the body is a JSON object with a
        // Reason field.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{userId}/record-access/reason");

        request.Content = JsonContent.Create(new GiveAccessReasonRequest
        {
            Reason = reason
        });

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The reason was not saved"));

        return await UnwrapApiResponseAsync<ProfileRecordAccessDto>(response, "The reason was not saved");
    }

    /// <summary>
    /// The whole queue is read in one call, with no paging or filter parameters.
    /// </summary>
    public async Task<AccessRequestQueueDto> GetAccessRequestQueueAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.AccessRequests.Queue);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<AccessRequestQueueDto>(response, "Failed to read the access requests");
    }

    /// <summary>
    /// Weigh a request.
    /// </summary>
    public async Task DecideAccessRequestAsync(int requestId, DecideAccessRequestRequest decision)
    {
        // The decision is posted against the request's own id, not a person's. The reply body is
        // never read, so success rests on the status code alone.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.AccessRequests.Decide(requestId));
        request.Content = JsonContent.Create(decision);

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The decision was not saved"));
    }

    /// <summary>End a grant someone else gave.</summary>
    public async Task EndAccessRequestAsync(int requestId)
    {
        // End, withdraw and give back share one shape: a POST with no body to a route keyed by
        // request id, where only the status code decides success and the failure text differs.
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.AccessRequests.End(requestId));
        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The access was not ended"));
    }

    public async Task WithdrawAccessRequestAsync(int requestId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.AccessRequests.Withdraw(requestId));
        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The request was not withdrawn"));
    }

    /// <summary>Give access someone else granted back before it ran to the end.</summary>
    public async Task GiveBackAccessAsync(int requestId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.AccessRequests.GiveBack(requestId));
        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The access was not given back"));
    }
}
