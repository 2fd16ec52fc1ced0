/*
 * Extension methods on IRaldalioApiClient that wrap the residential DSS comment-sheet endpoints.
 * Each one is a single SendJsonAsync call that passes an HTTP method, a path under the dss-sheets
 * route, an optional body and a failure message. The daily sheet is read, generated and refreshed,
 * and its items are added, updated and deleted. The regional sheet is addressed by region, month
 * and year in the query string, with the region enum sent as its integer value. The methods share
 * no state, and each returns the task from SendJsonAsync.
 */
using Raldalio.Client.Residential;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Core.Enums;
using System.Net.Http.Json;

namespace Raldalio.Client.Residential;

/// <summary>DSS comment sheets: the daily sheet, its items, and the regional one.</summary>
public static class DssSheetsApi
{
    /// <summary>
    /// Route prefix for the calls that build their paths by interpolation. GenerateDssSheetAsync
    /// and the regional POST calls spell the same prefix out in full, so changing it here leaves
    /// those paths as they are.
    /// </summary>
    private const string Base = "api/residential/dss-sheets";
    // GET /api/residential/dss-sheets/{id}.
    public static Task<DssCommentSheetDetailDto?> GetDssSheetAsync(this IRaldalioApiClient api, int id) =>
        api.SendJsonAsync<DssCommentSheetDetailDto?>(HttpMethod.Get, $"{Base}/{id}", null, "The DSS comment sheet did not load");
    /// <summary>
    /// Posts the request to the generate route and returns the int that the response is
    /// deserialised into.
    /// </summary>
    public static Task<int> GenerateDssSheetAsync(this IRaldalioApiClient api, GenerateDssCommentSheetRequest request) =>
        api.SendJsonAsync<int>(HttpMethod.Post, "api/residential/dss-sheets/generate", request, "The sheet could not be generated");
    /// <summary>
    /// Passes an empty anonymous object as the body where the GET and DELETE calls pass null, so
    /// the POST still carries a body. For id 5, the path is api/residential/dss-sheets/5/refresh.
    /// </summary>
    public static Task<int> RefreshDssSheetAsync(this IRaldalioApiClient api, int id) =>
        api.SendJsonAsync<int>(HttpMethod.Post, $"{Base}/{id}/refresh", new { }, "The sheet could not be refreshed");
    /// <summary>
    /// Reads the response as an int, but the declared return type is the plain Task, so callers can
    /// await completion and cannot read that value.
    /// </summary>
    public static Task AddDssSheetItemAsync(this IRaldalioApiClient api, int sheetId, AddDssCommentSheetItemRequest request) =>
        api.SendJsonAsync<int>(HttpMethod.Post, $"{Base}/{sheetId}/items", request, "The item could not be added");
    /// <summary>
    /// Items are addressed by their own id under items/, not under their sheet. This uses the
    /// SendJsonAsync overload that names no response type.
    /// </summary>
    public static Task UpdateDssSheetItemAsync(this IRaldalioApiClient api, int itemId, UpdateDssCommentSheetItemRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{Base}/items/{itemId}", request, "The item could not be saved");
    /// <summary>
    /// Uses the same items/{itemId} path as the update, so itemId 7 becomes
    /// api/residential/dss-sheets/items/7, and no body is sent.
    /// </summary>
    public static Task DeleteDssSheetItemAsync(this IRaldalioApiClient api, int itemId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{Base}/items/{itemId}", null, "The item could not be deleted");

    // ---- The regional DSS comment sheet, per region and month.
    //
    // GET /api/residential/dss-sheets/region?region={r}&month={m}&year={y}.
    public static Task<RegionalDssSheetDto?> GetRegionalDssSheetAsync(this IRaldalioApiClient api, ResidentialRegion region, int month, int year) =>
        api.SendJsonAsync<RegionalDssSheetDto?>(HttpMethod.Get, $"{Base}/region?region={(int)region}&month={month}&year={year}", null, "The regional sheet did not load");
    // The residents a free entry under the sheet may name.
    public static Task<List<DssResidentDto>?> GetAreaDssResidentsAsync(this IRaldalioApiClient api, ResidentialRegion region, int month, int year) =>
        api.SendJsonAsync<List<DssResidentDto>?>(HttpMethod.Get, $"{Base}/region/residents?region={(int)region}&month={month}&year={year}", null, "The residents did not load");
    // POST /api/residential/dss-sheets/region/items.
    public static Task<int> AddAreaDssItemAsync(this IRaldalioApiClient api, AddAreaDssItemRequest request) =>
        api.SendJsonAsync<int>(HttpMethod.Post, "api/residential/dss-sheets/region/items", request, "The item could not be added");
    // POST /api/residential/dss-sheets/region/generate - refreshes the regional data, then returns the picture.
    public static Task<RegionalDssSheetDto?> GenerateRegionalDssSheetsAsync(this IRaldalioApiClient api, GenerateRegionalDssRequest request) =>
        api.SendJsonAsync<RegionalDssSheetDto?>(HttpMethod.Post, "api/residential/dss-sheets/region/generate", request, "The regional sheets could not be generated");
    // POST /api/residential/dss-sheets/region/submit.
    public static Task<RegionalDssSheetDto?> SubmitRegionalDssSheetsAsync(this IRaldalioApiClient api, GenerateRegionalDssRequest request) =>
        api.SendJsonAsync<RegionalDssSheetDto?>(HttpMethod.Post, "api/residential/dss-sheets/region/submit", request, "The regional sheets could not be submitted");
    // POST /api/residential/dss-sheets/region/payment.
    public static Task<RecordDssPaymentResult?> RecordDssPaymentAsync(this IRaldalioApiClient api, RecordDssPaymentRequest request) =>
        api.SendJsonAsync<RecordDssPaymentResult?>(HttpMethod.Post, "api/residential/dss-sheets/region/payment", request, "The payment notification could not be recorded");
    // POST /api/residential/dss-sheets/region/payment/contributions.
    public static Task<RegionalDssSheetDto?> UseDssContributionsAsync(this IRaldalioApiClient api, UseDssContributionsRequest request) =>
        api.SendJsonAsync<RegionalDssSheetDto?>(HttpMethod.Post, "api/residential/dss-sheets/region/payment/contributions", request, "The contributions were not saved");
}
