/*
 * Drives the leave-cover board: one call reads the board, one lists who can cover a date range,
 * and the ask, accept, decline and end actions all pass through LeaveCoverActAsync. Every action's
 * reply is unwrapped as the whole LeaveCoverBoardDto, so a caller can replace its copy of the
 * board from the reply instead of reading it again.
 */
using Raldalio.Application.DTOs.Teams;
using System.Net.Http.Json;

namespace Raldalio.Client;

/// <summary>
/// Taking tasks to cover leave or a secondment. The board asks for covers, answers asks,
/// and ends the ones that have run their course.
/// </summary>
public partial class RaldalioApiClient
{
    public async Task<LeaveCoverBoardDto> GetLeaveCoverBoardAsync()
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Get, ApiEndpoints.LeaveCover.Board);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<LeaveCoverBoardDto>(response, "Failed to get leave cover");
    }

    /// <summary>Who's free to cover a stretch of leave.</summary>
    public async Task<LeaveCoverAskOptionsDto> GetLeaveCoverAskOptionsAsync(
        int? managerUserId, DateTime from, DateTime to)
    {
        var query = System.Web.HttpUtility.ParseQueryString(string.Empty);

        // The pattern is false for null, zero and negative ids, so a manager goes in the query
        // only when a positive id is given; for example, null or 0 leaves just from and to.
        if (managerUserId is > 0)
            query["managerUserId"] = managerUserId.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);

        // Dates are written as yyyy-MM-dd in the invariant culture, so the time of day is dropped
        // and the text does not follow the machine's culture. The collection URL-encodes its
        // values when it is turned into the query string below.
        query["from"] = from.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
        query["to"] = to.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

        var request = CreateAuthenticatedRequest(HttpMethod.Get, $"{ApiEndpoints.LeaveCover.AskOptions}?{query}");
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<LeaveCoverAskOptionsDto>(response, "Failed to get who can cover");
    }

    /// <summary>
    /// An ask, decline or end sends a body record, while accept passes null and so sends none.
    /// </summary>
    public Task<LeaveCoverBoardDto> AskForLeaveCoverAsync(LeaveCoverAskRequest askRequest) =>
        LeaveCoverActAsync(HttpMethod.Post, ApiEndpoints.LeaveCover.Ask, askRequest, "The ask was not sent");

    public Task<LeaveCoverBoardDto> AcceptLeaveCoverAsync(int id) =>
        LeaveCoverActAsync(HttpMethod.Post, ApiEndpoints.LeaveCover.Accept(id), null, "The cover was not accepted");

    public Task<LeaveCoverBoardDto> DeclineLeaveCoverAsync(int id, string? reason) =>
        LeaveCoverActAsync(HttpMethod.Post, ApiEndpoints.LeaveCover.Decline(id),
            new LeaveCoverDeclineRequest(reason), "The cover was not declined");

    public Task<LeaveCoverBoardDto> EndLeaveCoverAsync(int id, DateTime? endAfter) =>
        LeaveCoverActAsync(HttpMethod.Post, ApiEndpoints.LeaveCover.End(id),
            new LeaveCoverEndRequest(endAfter), "The cover was not ended");

    /// <summary>
    /// This is the shared body of the cover actions. A null body sends the POST with no content,
    /// and any other body is serialized by its runtime type. A failed status throws with the
    /// server's reason or the given failure text, which the unwrap also uses as its fallback.
    /// </summary>
    private async Task<LeaveCoverBoardDto> LeaveCoverActAsync(
        HttpMethod method, string url, object? body, string failure)
    {
        var request = CreateAuthenticatedRequest(method, url);

        if (body != null)
            request.Content = JsonContent.Create(body, body.GetType());

        var response = await _httpClient.SendAsync(request);

        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ExtractErrorMessageAsync(response, failure));

        return await UnwrapApiResponseAsync<LeaveCoverBoardDto>(response, failure);
    }
}
