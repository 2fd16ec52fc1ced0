/*
 * Serves two groups of calls. The service line funding writes send directly and check the answer
 * with ValidateApiResponseAsync, returning nothing. The Reference Catalog rate-limit calls go
 * through SendJsonAsync, and save and remove hand back the same RateLimitsDto table that the read
 * returns. Every route with an id is built with RateAt.
 */
using System.Globalization;
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Client;

// Service line rate funding and the Reference Catalog rate limits.
public partial class RaldalioApiClient
{
    // Routes are formatted with the invariant culture.
    private static string RateAt(string format, params object[] args)
        => string.Format(CultureInfo.InvariantCulture, format, args);

    /// <summary>
    /// The route carries only the service line id, and the rates travel in the PUT body.
    /// </summary>
    public async Task SetServiceLineRatesAsync(int serviceLineId, SetRatesRequest body)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Put,
            RateAt("api/servicelines/{0}/funding/rates", serviceLineId));
        request.Content = JsonContent.Create(body);
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "The rates were not saved");
    }

    /// <summary>
    /// Needs both ids, because an administration percentage entry is addressed beneath its service
    /// line.
    /// </summary>
    public async Task DeleteAdminPercentageAsync(int serviceLineId, int entryId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Delete,
            RateAt("api/servicelines/{0}/funding/admin-percentage/{1}",
                serviceLineId, entryId));
        var response = await _httpClient.SendAsync(request);
        await ValidateApiResponseAsync(response, "The administration percentage was not deleted");
    }

    /// <summary>
    /// Reads the full table, with no id in the route.
    /// </summary>
    public Task<RateLimitsDto> GetRateLimitsAsync() => SendJsonAsync<RateLimitsDto>(
        HttpMethod.Get, "api/reference-catalog/servicetype/rate-limits", null,
        "Failed to read the rate limits");

    /// <summary>
    /// What the service lines hold for one service type and limit type.
    /// </summary>
    public Task<RateLimitValuesDto> GetRateLimitValuesAsync(
        int serviceTypeId, ServiceLimitType limitType) =>
        SendJsonAsync<RateLimitValuesDto>(
            HttpMethod.Get,
            RateAt("api/reference-catalog/servicetype/rate-limits/{0}/{1}/values",
                serviceTypeId, limitType), null,
            "Failed to read what the lines hold");

    /// <summary>
    /// The limit type goes into the route through string.Format, so the enum's member name is sent,
    /// not its number. With serviceTypeId 7 the route reads rate-limits/7/ followed by that name.
    /// </summary>
    public Task<RateLimitsDto> SaveRateLimitAsync(
        int serviceTypeId, ServiceLimitType limitType, SaveRateLimitRequest body) =>
        SendJsonAsync<RateLimitsDto>(
            HttpMethod.Put,
            RateAt("api/reference-catalog/servicetype/rate-limits/{0}/{1}",
                serviceTypeId, limitType), body,
            "The limit was not saved");

    /// <summary>
    /// Returns the table as it stands after the removal, so a caller can replace its copy with the
    /// answer.
    /// </summary>
    public Task<RateLimitsDto> RemoveRateLimitAsync(
        int serviceTypeId, ServiceLimitType limitType) =>
        SendJsonAsync<RateLimitsDto>(
            HttpMethod.Delete,
            RateAt("api/reference-catalog/servicetype/rate-limits/{0}/{1}",
                serviceTypeId, limitType), null,
            "The limit was not removed");
}
