using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Screens;
using Raldalio.Application.DTOs.Users;

namespace Raldalio.Client;

public partial class RaldalioApiClient
{
    /// <summary>The people screen in one envelope, or null when the ask is
    /// too long to fit in one address.</summary>
    public Task<ScreenBundle?> GetPeopleScreenAsync(PeopleScreenRequest request)
    {
        // The whole ask is JSON, then escaped, into a single query value; length is checked on the
        // escaped form.
        var url = "api/screens/people?q="
            + Uri.EscapeDataString(JsonSerializer.Serialize(request, AskJson));
        // Null tells the caller to load the screen part by part instead.
        if (url.Length <= LongestPeopleAsk)
        {
            return ScreenAsync("api/screens/people", url);
        }
        return Task.FromResult<ScreenBundle?>(null);
    }

    /// <summary>A person's profile page in one envelope.</summary>
    public Task<ScreenBundle?> GetProfileScreenAsync(int userId)
        => ScreenAsync("api/screens/profile/{0}",
            string.Format(CultureInfo.InvariantCulture, "api/screens/profile/{0}", userId));

    /// <summary>The opening screen with the parts asked for.</summary>
    public Task<ScreenBundle?> GetOpeningScreenAsync(IReadOnlyCollection<string> parts)
        => ScreenAsync("api/screens/opening", "api/screens/opening"
            + (parts.Count == 0
                ? ""
                : "?" + string.Join("&", parts.Select(p => "parts=" + Uri.EscapeDataString(p)))));

    /// <summary>
    /// The template, not the url, keys the absence so every profile id shares one entry.
    /// </summary>
    private async Task<ScreenBundle?> ScreenAsync(string template, string url)
    {
        // A route the server does not serve answers an empty 404; that
        // absence is remembered per endpoint for a while.
        var key = (_httpClient.BaseAddress?.ToString() ?? string.Empty) + "|" + template;
        // Within AbsentFor of a marked 404 the server is not asked again.
        if (AbsentRoutes.TryGetValue(key, out var markedAt))
        {
            if (DateTime.UtcNow - markedAt < AbsentFor)
            {
                return null;
            }
            // The stale mark is dropped and the route tried afresh.
            _ = AbsentRoutes.TryRemove(key, out _);
        }

        var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
        var response = await _httpClient.SendAsync(request);
        // Only an empty 404 marks the route absent; a 404 with a body goes on to the normal error
        // path.
        if (response.StatusCode == HttpStatusCode.NotFound
            && (await response.Content.ReadAsByteArrayAsync()).Length == 0)
        {
            AbsentRoutes[key] = DateTime.UtcNow;
            return null;
        }
        var dto = await this.UnwrapApiResponseAsync<ScreenBundleDto>(
            response, "The screen did not load");
        // The parts are kept as sent; each is decoded later by its own route reader.
        return new ScreenBundle(this, dto.Parts, string.Empty);
    }

    // A part handed back as a response, so the route's own reader takes it
    internal HttpResponseMessage AsResponse(ScreenPartDto part)
    {
        Uri? baseAddress = _httpClient.BaseAddress;
        // With no base address the part route stands on its own, so a relative route stays
        // relative.
        Uri route = baseAddress is not null
            ? new Uri(baseAddress, part.Route)
            : new Uri(part.Route, UriKind.RelativeOrAbsolute);
        // The part's status is cast straight over, so a failed part fails only when it is read.
        var response = new HttpResponseMessage((HttpStatusCode)part.Status)
        {
            Content = new StringContent(
                part.Body?.GetRawText() ?? string.Empty, Encoding.UTF8, "application/json"),
            RequestMessage = new HttpRequestMessage(HttpMethod.Get, route),
        };
        return response;
    }
}
