/*
 * Talks to the server's role and position routes: who administers a position, which band sees
 * which Explorable Record, one person's reach, band default Key Sets, position holders and
 * bundles. Most calls test IsSuccessStatusCode first and throw an HttpRequestException with the
 * server's message or fixed text, then unwrap the reply. Four reads and the band defaults save
 * replace a null unwrap result with an empty DTO or list, so their callers never receive null. The
 * bundle calls have no such default. The partial class declared here lists the interfaces the
 * client implements.
 */
using Raldalio.Client.Offline.Items;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Teams;
using System.Net.Http.Json;

namespace Raldalio.Client;

/// <summary>
/// Implementation of the Raldalio API client using HttpClient.
/// </summary>
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    /// <summary>
    /// Saves who administers a position. The reply body is not read, so any 2xx is taken as saved.
    /// </summary>
    public async Task UpdatePositionAdministersAsync(int roleId,
        UpdatePositionAdministersRequest updateRequest)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put,
            ApiEndpoints.Roles.Administers(roleId));

        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "Administers Raldalio was not saved"));
    }

    /// <summary>
    /// Every band's sight of every Explorable Record.
    /// </summary>
    public async Task<WhoSeesWhatDto> GetWhoSeesWhatAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get,
            ApiEndpoints.Roles.WhoSeesWhat);

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "Who sees what did not load"));

        // Should the unwrap yield null, a new WhoSeesWhatDto is returned instead.
        return await UnwrapApiResponseAsync<WhoSeesWhatDto>(response,
            "Who sees what did not load") ?? new WhoSeesWhatDto();
    }

    /// <summary>
    /// Save every band's sight of every Explorable Record.
    /// </summary>
    public async Task SaveWhoSeesWhatAsync(SaveWhoSeesWhatRequest saveRequest)
    {
        // The save goes to the same route as the read, with PUT, and nothing from the reply is
        // read beyond its status.
        var request = CreateAuthenticatedRequest(HttpMethod.Put,
            ApiEndpoints.Roles.WhoSeesWhat);

        request.Content = JsonContent.Create(saveRequest);

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "Who sees what was not saved"));
    }

    /// <summary>One person's reach - the bands over each Explorer their positions belong to.</summary>
    public async Task<WhoSeesWhatPersonDto> GetWhoSeesWhatPersonAsync(int userId)
    {
        // One person's reach is read by user id. A null unwrap result becomes an empty
        // WhoSeesWhatPersonDto.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.Roles.WhoSeesWhatPerson(userId));
        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "Their reach did not load"));

        return await UnwrapApiResponseAsync<WhoSeesWhatPersonDto>(response,
            "Their reach did not load") ?? new WhoSeesWhatPersonDto();
    }

    /// <summary>The people on the register - a search to find one by name, nothing at all to open the list.</summary>
    public async Task<WhoSeesWhatPeopleDto> GetWhoSeesWhatPeopleAsync(string? search = null)
    {
        // A null, empty or whitespace search asks for the register with no filter. Otherwise the
        // term is trimmed and escaped, so " ab cd " becomes ?search=ab%20cd.
        var path = string.IsNullOrWhiteSpace(search)
            ? ApiEndpoints.Roles.WhoSeesWhatPeople
            : $"{ApiEndpoints.Roles.WhoSeesWhatPeople}?search={Uri.EscapeDataString(search.Trim())}";

        var request = CreateAuthenticatedRequest(HttpMethod.Get, path);
        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The people did not load"));

        return await UnwrapApiResponseAsync<WhoSeesWhatPeopleDto>(response,
            "The people did not load") ?? new WhoSeesWhatPeopleDto();
    }

    /// <summary>The starter Key Set a level's positions share.</summary>
    public async Task<KeySetResultDto> UpdateBandDefaultsAsync(string authorityLevel,
        UpdateKeySetRequest updateRequest)
    {
        // The authority level string goes into the route builder as given. The reply is the saved
        // Key Set, or an empty KeySetResultDto if the unwrap yields null.
        var request = CreateAuthenticatedRequest(HttpMethod.Put,
            ApiEndpoints.Roles.BandDefaults(authorityLevel));

        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The band defaults were not saved"));

        return await UnwrapApiResponseAsync<KeySetResultDto>(response,
            "The band defaults were not saved") ?? new KeySetResultDto();
    }

    /// <summary>Keep a permission with the administrators.</summary>
    public async Task KeepPermissionWithAdministratorsAsync(string key)
    {
        // The permission key travels only in the route. The POST has no body, and no reply content
        // is read.
        var request = CreateAuthenticatedRequest(HttpMethod.Post,
            ApiEndpoints.Roles.KeepPermissionWithAdministrators(key));

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The permission was not kept"));
    }

    /// <summary>
    /// Holders come back as a list, with an empty list standing in for a null unwrap result.
    /// </summary>
    public async Task<List<PositionHolderDto>> GetPositionHoldersAsync(int roleId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get,
            ApiEndpoints.Roles.Holders(roleId));

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "The holders did not load"));

        return await UnwrapApiResponseAsync<List<PositionHolderDto>>(response,
            "The holders did not load") ?? new List<PositionHolderDto>();
    }

    /// <summary>
    /// The bundles - the named Key Sets behind Roles and Permissions.
    /// </summary>
    public async Task<PositionBundlesDto> GetPositionBundlesAsync(int roleId)
    {
        // Unlike the reads above, no status test comes first and no empty default follows.
        // Failures are handled only by UnwrapApiResponseAsync, and its result is returned as it
        // stands.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.Roles.Bundles(roleId));
        var response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<PositionBundlesDto>(response,
            "Failed to get the position's bundles");
    }

    /// <inheritdoc />
    public async Task<PositionBundlesDto> UpdatePositionBundlesAsync(int roleId,
        UpdatePositionBundlesRequest updateRequest)
    {
        // The save uses the same route as the read, with PUT, and the reply is unwrapped as the
        // position's bundles after saving.
        var request = CreateAuthenticatedRequest(HttpMethod.Put,
            ApiEndpoints.Roles.Bundles(roleId));

        request.Content = JsonContent.Create(updateRequest);

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response,
                "Failed to save the bundles"));

        return await UnwrapApiResponseAsync<PositionBundlesDto>(response,
            "Failed to save the bundles");
    }
}
