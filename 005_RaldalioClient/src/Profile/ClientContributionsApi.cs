/*
 * Extension methods that read, add and remove one client's contributions through the API client,
 * each expecting a list of contributions back.
 */
using System.Net.Http.Json;

using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
namespace Raldalio.Client.Profile;

public static class ClientContributionsApi
{
    /// <summary>
    /// Every call builds its address from this route, so changing it moves all three.
    /// </summary>
    private static string Base(int clientId) => $"api/clients/{clientId}/contributions";

    public static Task<List<ClientContributionDto>> GetClientContributionsAsync(this IRaldalioApiClient api, int clientId)
        => api.SendJsonAsync<List<ClientContributionDto>>(HttpMethod.Get, Base(clientId), null, "The contributions did not load");

    public static Task<List<ClientContributionDto>> AddClientContributionAsync(this IRaldalioApiClient api, int clientId, AddClientContributionRequest request)
        => api.SendJsonAsync<List<ClientContributionDto>>(HttpMethod.Post, Base(clientId), request, "The contribution was not saved");

    /// <summary>
    /// Delete sends no body; the contribution's id is added to the path under that route.
    /// </summary>
    public static Task<List<ClientContributionDto>> DeleteClientContributionAsync(this IRaldalioApiClient api, int clientId, int id)
        => api.SendJsonAsync<List<ClientContributionDto>>(HttpMethod.Delete, $"{Base(clientId)}/{id}", null, "The contribution was not removed");
}
