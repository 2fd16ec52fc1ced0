/*
 * Wraps the server's reference-data, review and access endpoints as typed async calls: each method
 * builds a request through CreateAuthenticatedRequest, sends it on _httpClient, and then either
 * maps the status code straight to a bool or null, or passes the response to
 * UnwrapApiResponseAsync to read the payload. Request bodies are serialized with the same
 * _jsonOptions the optional-list decoder reads with. Most entity groups follow one pattern: list,
 * fetch by id (404 becomes null), create (non-2xx becomes null), and update and delete (status
 * only). The optional-list helpers turn every failure into an empty list plus a log entry. The
 * per-user access calls run ThrowIfAccessRefusedAsync on the response before any status test.
 */
namespace Raldalio.Client;

#region Using Directives
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

using Serilog;

using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Application.DTOs.Common;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;

using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Users;
#endregion

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
  #region "Disabilities"

    /// <summary>
    /// Get all disabilities, optionally including inactive ones
    /// </summary>
    public async Task<List<DisabilityDto>> GetDisabilitiesAsync(bool includeInactive = false)
    {
        // The request carries no filter, so the server's full list comes back and includeInactive
        // is applied only on this side. For example, with three disabilities of which one is
        // inactive, the default call returns two and includeInactive: true returns all three.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, "api/disabilities");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        // The status is not checked before this call, so any failure handling for the list is left
        // to UnwrapApiResponseAsync, which is given the message for a failed read.
        var list = await UnwrapApiResponseAsync<List<DisabilityDto>>(response, "Failed to retrieve disabilities");
        // Where plus ToList builds a new list holding only the active entries; with
        // includeInactive true the unwrapped list is returned unchanged.
        return includeInactive ? list : list.Where(d => d.IsActive).ToList();
    }

    /// <summary>
    /// Get disability by ID
    /// </summary>
    public async Task<DisabilityDto?> GetDisabilityByIdAsync(int id)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/disabilities/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);

        // Only 404 is mapped to null before unwrapping. Every other status, including other
        // failures, goes to UnwrapApiResponseAsync.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        return await UnwrapApiResponseAsync<DisabilityDto>(response, "Failed to retrieve disability");
    }

    /// <summary>
    /// Create a new disability
    /// </summary>
    public async Task<int?> CreateDisabilityAsync(CreateDisabilityRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/disabilities");
        // The body is serialized with _jsonOptions, the same options DecodeOptionalListAsync reads
        // with, so property naming is consistent in both directions.
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        // A non-2xx status returns null without reading the body, so the server's reason for
        // rejecting the input is not available from this method. On success, the int carried by
        // the response is unwrapped and returned.
        if (!response.IsSuccessStatusCode)
            return null;

        return await UnwrapApiResponseAsync<int>(response, "Failed to create disability");
    }

    /// <summary>
    /// Update existing disability
    /// </summary>
    public async Task<bool> UpdateDisabilityAsync(int id, UpdateDisabilityRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, $"api/disabilities/{id}");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        // Success is judged by the status code alone: the response body is never read, so any
        // message the server returns on failure is dropped.
        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Delete disability
    /// </summary>
    public async Task<bool> DeleteDisabilityAsync(int id)
    {
        // Returns true for any 2xx status; a missing id (404) and a refused delete both come back
        // as false.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/disabilities/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        return response.IsSuccessStatusCode;
    }

    #endregion



    #region "Regions"

    /// <summary>
    /// Get all Regions (reference data), with optional inactive filter.
    /// The default list drops inactive regions; pass includeInactive: true to get them too.
    /// </summary>
    public async Task<List<RegionReferenceDataDto>> GetRegionsReferenceDataAsync(bool includeInactive = false)
    {
        // The filter is applied locally here as well: api/regions receives no query parameter, so
        // inactive regions always travel over the wire and are removed only after unwrapping.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, "api/regions");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        var regions = await UnwrapApiResponseAsync<List<RegionReferenceDataDto>>(response, "Failed to retrieve regions");
        return includeInactive ? regions : regions.Where(r => r.IsActive).ToList();
    }

    /// <summary>
    /// Get a single Region by ID (reference data)
    /// </summary>
    public async Task<RegionReferenceDataDto?> GetRegionByIdAsync(int id)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/regions/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);

        // As with the other by-id reads, 404 short-circuits to null before any unwrapping.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        return await UnwrapApiResponseAsync<RegionReferenceDataDto>(response, "Failed to retrieve region");
    }

    /// <summary>
    /// Create a new Region (reference data)
    /// </summary>
    public async Task<int?> CreateRegionAsync(CreateRegionRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/regions");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        // Null on any non-2xx status; the created region's int is only read after a success
        // status.
        if (!response.IsSuccessStatusCode)
            return null;

        return await UnwrapApiResponseAsync<int>(response, "Failed to create region");
    }

    /// <summary>
    /// Update existing Region (reference data)
    /// </summary>
    public async Task<bool> UpdateRegionAsync(int id, UpdateRegionRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, $"api/regions/{id}");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        // True only for a 2xx status; the body is not read.
        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Delete Region (reference data)
    /// </summary>
    public async Task<bool> DeleteRegionAsync(int id)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/regions/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        return response.IsSuccessStatusCode;
    }

    #endregion



    #region "Districts"

    /// <summary>
    /// Get all Districts (reference data), with optional inactive filter
    /// </summary>
    public async Task<List<DistrictReferenceDataDto>> GetDistrictsReferenceDataAsync(bool includeInactive = false)
    {
        // The filter is client-side: api/districts gets no query parameter, so switching inactive
        // entries on or off costs no extra request once the list is cached by a caller.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, "api/districts");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        var districts = await UnwrapApiResponseAsync<List<DistrictReferenceDataDto>>(response, "Failed to retrieve districts");
        return includeInactive ? districts : districts.Where(d => d.IsActive).ToList();
    }

    /// <summary>
    /// Get a single District by ID (reference data)
    /// </summary>
    public async Task<DistrictReferenceDataDto?> GetDistrictByIdAsync(int id)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/districts/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);

        // A 404 gives null; other statuses are left to UnwrapApiResponseAsync.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        return await UnwrapApiResponseAsync<DistrictReferenceDataDto>(response, "Failed to retrieve district");
    }

    /// <summary>
    /// Create a new District (reference data)
    /// </summary>
    public async Task<int?> CreateDistrictAsync(CreateDistrictRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/districts");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        // Returns null for any non-2xx status without reading the body.
        if (!response.IsSuccessStatusCode)
            return null;

        return await UnwrapApiResponseAsync<int>(response, "Failed to create district");
    }

    /// <summary>
    /// Update existing District (reference data)
    /// </summary>
    public async Task<bool> UpdateDistrictAsync(int id, UpdateDistrictRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, $"api/districts/{id}");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        // Status-only result; the response body is ignored.
        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Delete District (reference data)
    /// </summary>
    public async Task<bool> DeleteDistrictAsync(int id)
    {
        // True for any 2xx status, false otherwise, including 404.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/districts/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        return response.IsSuccessStatusCode;
    }

    #endregion



    #region "Funders"

    /// <summary>
    /// Get all Funders (reference data)
    /// </summary>
    public async Task<List<FunderReferenceDataDto>> GetFundersReferenceDataAsync()
    {
        // Unlike regions and districts, this list has no includeInactive option and no IsActive
        // filter, so whatever the server returns is passed through unchanged.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, "api/funders");
        HttpResponseMessage response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<List<FunderReferenceDataDto>>(response, "Failed to retrieve funders");
    }

    /// <summary>
    /// Get a single Funder by ID (reference data)
    /// </summary>
    public async Task<FunderReferenceDataDto?> GetFunderByIdAsync(int id)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/funders/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);

        // A 404 becomes null before the unwrap; other statuses are left to UnwrapApiResponseAsync.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        return await UnwrapApiResponseAsync<FunderReferenceDataDto>(response, "Failed to retrieve funder");
    }

    /// <summary>
    /// Create a new Funder (reference data)
    /// </summary>
    public async Task<int?> CreateFunderAsync(CreateFunderRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/funders");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        // Returns null for any non-2xx status; otherwise it returns the int carried by the
        // response.
        if (!response.IsSuccessStatusCode)
            return null;

        return await UnwrapApiResponseAsync<int>(response, "Failed to create funder");
    }

    /// <summary>
    /// Update existing Funder (reference data)
    /// </summary>
    public async Task<bool> UpdateFunderAsync(int id, UpdateFunderRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, $"api/funders/{id}");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        // True for any 2xx status; the body is not read.
        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Delete Funder (reference data)
    /// </summary>
    public async Task<bool> DeleteFunderAsync(int id)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/funders/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        return response.IsSuccessStatusCode;
    }

    #endregion



    #region "NASCs"

    /// <summary>
    /// Get all NASCs (reference data)
    /// </summary>
    public async Task<List<NASCReferenceDataDto>> GetNASCsReferenceDataAsync()
    {
        // Passed through unfiltered, with no includeInactive option, like the funder list.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, "api/nascs");
        HttpResponseMessage response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<List<NASCReferenceDataDto>>(response, "Failed to retrieve NASCs");
    }

    /// <summary>
    /// Get a single NASC by ID (reference data)
    /// </summary>
    public async Task<NASCReferenceDataDto?> GetNASCByIdAsync(int id)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/nascs/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);

        // A 404 gives null; other statuses go to UnwrapApiResponseAsync.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        return await UnwrapApiResponseAsync<NASCReferenceDataDto>(response, "Failed to retrieve NASC");
    }

    /// <summary>
    /// Create a new NASC (reference data)
    /// </summary>
    public async Task<int?> CreateNASCAsync(CreateNASCRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/nascs");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        // Returns null for any non-2xx status without reading the body.
        if (!response.IsSuccessStatusCode)
            return null;

        return await UnwrapApiResponseAsync<int>(response, "Failed to create NASC");
    }

    /// <summary>
    /// Update existing NASC (reference data)
    /// </summary>
    public async Task<bool> UpdateNASCAsync(int id, UpdateNASCRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, $"api/nascs/{id}");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Delete NASC (reference data)
    /// </summary>
    public async Task<bool> DeleteNASCAsync(int id)
    {
        // True for any 2xx status, false otherwise.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/nascs/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        return response.IsSuccessStatusCode;
    }

    #endregion



    #region "Pay Codes"

    /// <summary>
    /// Get all Pay Codes (reference data)
    /// </summary>
    public async Task<List<PayrollCodeReferenceDataDto>> GetPayrollCodesReferenceDataAsync()
    {
        // The route is api/payrollcodes, and the list is passed through without any IsActive
        // filtering.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, "api/payrollcodes");
        HttpResponseMessage response = await _httpClient.SendAsync(request);

        return await UnwrapApiResponseAsync<List<PayrollCodeReferenceDataDto>>(response, "Failed to retrieve pay codes");
    }

    /// <summary>
    /// Get a single Pay Code by ID (reference data)
    /// </summary>
    public async Task<PayrollCodeReferenceDataDto?> GetPayrollCodeByIdAsync(int id)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/payrollcodes/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);

        // A 404 gives null before any unwrapping.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;

        return await UnwrapApiResponseAsync<PayrollCodeReferenceDataDto>(response, "Failed to retrieve pay code");
    }

    /// <summary>
    /// Create a new Pay Code (reference data)
    /// </summary>
    public async Task<int?> CreatePayrollCodeAsync(CreatePayrollCodeRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/payrollcodes");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        // Returns null for any non-2xx status; the int is read only after a success status.
        if (!response.IsSuccessStatusCode)
            return null;

        return await UnwrapApiResponseAsync<int>(response, "Failed to create pay code");
    }

    /// <summary>
    /// Update existing Pay Code (reference data)
    /// </summary>
    public async Task<bool> UpdatePayrollCodeAsync(int id, UpdatePayrollCodeRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, $"api/payrollcodes/{id}");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);

        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Delete Pay Code (reference data)
    /// </summary>
    public async Task<bool> DeletePayrollCodeAsync(int id)
    {
        // True for any 2xx status, false otherwise, including 404.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/payrollcodes/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        return response.IsSuccessStatusCode;
    }

    #endregion



    #region "Optional lists — degrade gracefully when a dependency is missing"

    /// <summary>
    /// Read an optional list endpoint that must never block the caller's own work.
    /// Any failure yields an empty list so the rest of the page still loads.
    /// Failures are logged instead of silently swallowed.
    /// </summary>
    /// <param name="enveloped">True when the endpoint wraps its list in ApiResponse{T}.</param>
    private async Task<List<T>> GetOptionalListAsync<T>(string url, bool enveloped)
    {
        // The outer guard catches exceptions from building or sending the request, such as a
        // transport failure or a timeout surfacing from SendAsync. It logs them at Warning and
        // returns an empty list. Because Exception is caught, a cancelled request also ends as an
        // empty list rather than an exception.
        try
        {
            HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            HttpResponseMessage response = await _httpClient.SendAsync(request);
            // Decoding has its own try/catch, so only request-building and send failures reach the
            // outer catch.
            return await DecodeOptionalListAsync<T>(response, url, enveloped);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "[ApiClient] {Url} failed — continuing without it", url);
            return new List<T>();
        }
    }

    /// <summary>
    /// Turns one response into a list without letting an exception escape: a non-2xx status, a body
    /// that fails to deserialize, or a null payload all give an empty list. As a result, callers
    /// cannot tell "no data" from "failed" by looking at the result.
    /// </summary>
    private async Task<List<T>> DecodeOptionalListAsync<T>(HttpResponseMessage response, string url, bool enveloped)
    {
        try
        {
            // A failed status is logged only at Debug, one level below the Warning used for
            // exceptions, and an empty list lets the caller carry on.
            if (!response.IsSuccessStatusCode)
            {
                Log.Debug("[ApiClient] {Url} returned {Status} — treating as no data", url, response.StatusCode);
                return new List<T>();
            }

            // enveloped selects the JSON shape. True expects an ApiResponse object whose Data
            // holds the array; false expects the array at the top level. Choosing the wrong one
            // makes deserialization throw, and the catch below turns that into an empty list.
            if (enveloped)
            {
                ApiResponse<List<T>>? wrapped = await response.Content.ReadFromJsonAsync<ApiResponse<List<T>>>(_jsonOptions);
                // A JSON null body or a null Data both fall back to a new empty list.
                return wrapped?.Data ?? new List<T>();
            }

            // A literal JSON null deserializes to null, which ?? replaces with an empty list.
            return await response.Content.ReadFromJsonAsync<List<T>>(_jsonOptions) ?? new List<T>();
        }
        catch (Exception ex)
        {
            // Malformed JSON and a body of the wrong shape both land here and are logged with the
            // URL.
            Log.Warning(ex, "[ApiClient] {Url} failed — continuing without it", url);
            return new List<T>();
        }
    }

    #endregion



    #region "Drill-down aggregations"

    /// <inheritdoc />
    public Task<List<Raldalio.Application.DTOs.StaffReviews.StaffReviewListDto>> GetStaffReviewsForUserAsync(int userId)
        => GetOptionalListAsync<Raldalio.Application.DTOs.StaffReviews.StaffReviewListDto>($"api/staffreviews/user/{userId}", enveloped: false);

    /// <summary>
    /// Like the staff review call above, this reads a bare JSON array through the optional-list
    /// helper, so a failed or missing endpoint yields an empty list instead of an exception.
    /// </summary>
    public Task<List<Raldalio.Application.DTOs.ClientReviews.ClientReviewListDto>> GetClientReviewsForClientAsync(int clientId)
        => GetOptionalListAsync<Raldalio.Application.DTOs.ClientReviews.ClientReviewListDto>($"api/clientreviews/client/{clientId}", enveloped: false);

    #endregion



    #region "Service types"

    /// <summary>
    /// Unlike the other filtered lists, this one sends includeInactive to the server in the query
    /// string and does no local filtering. A C# bool interpolates as True or False, so the default
    /// path is api/servicetypes?includeInactive=False.
    /// </summary>
    public async Task<List<ServiceTypeReferenceDataDto>> GetServiceTypesReferenceDataAsync(bool includeInactive = false)
    {
        string path = $"api/servicetypes?includeInactive={includeInactive}";
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, path);
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<ServiceTypeReferenceDataDto>>(response, "Failed to retrieve service types");
    }

    /// <summary>
    /// Fetches one service type; 404 gives null, and other statuses are left to
    /// UnwrapApiResponseAsync.
    /// </summary>
    public async Task<ServiceTypeReferenceDataDto?> GetServiceTypeByIdAsync(int id)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/servicetypes/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        if (response.StatusCode == HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<ServiceTypeReferenceDataDto>(response, "Failed to retrieve service type");
    }

    /// <summary>
    /// Returns null for any non-2xx status without reading the body; otherwise it returns the int
    /// the response carries.
    /// </summary>
    public async Task<int?> CreateServiceTypeAsync(CreateServiceTypeRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Post, "api/servicetypes");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);
        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        if (!response.IsSuccessStatusCode) return null;
        return await UnwrapApiResponseAsync<int>(response, "Failed to create service type");
    }

    /// <summary>
    /// True for any 2xx status; the body is not read.
    /// </summary>
    public async Task<bool> UpdateServiceTypeAsync(int id, UpdateServiceTypeRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, $"api/servicetypes/{id}");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);
        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// True for any 2xx status, false otherwise, including 404.
    /// </summary>
    public async Task<bool> DeleteServiceTypeAsync(int id)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/servicetypes/{id}");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        return response.IsSuccessStatusCode;
    }
    #endregion

    #region Access (Emails & security)

    /// <summary>The list the staff table joins against.</summary>
    public async Task<List<Raldalio.Application.DTOs.Access.AccessUserDto>> GetAccessUsersAsync()
    {
        // There is no ThrowIfAccessRefusedAsync call here, unlike the per-user access methods
        // below, so a refused request is handled only by UnwrapApiResponseAsync with its retrieval
        // message.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, "api/access/users");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Access.AccessUserDto>>(response, "Failed to retrieve access users");
    }

    /// <summary>Create or update a staff member's login. Throws when access is refused.</summary>
    public async Task<bool> UpdateAccessLoginAsync(int userId, Raldalio.Application.DTOs.Access.UpdateAccessLoginRequest request)
    {
        HttpRequestMessage httpRequest = CreateAuthenticatedRequest(HttpMethod.Put, $"api/access/users/{userId}/login");
        httpRequest.Content = JsonContent.Create(request, options: _jsonOptions);
        HttpResponseMessage response = await _httpClient.SendAsync(httpRequest);
        // This is awaited before any status test, so the refusal check sees every response first,
        // and the BadRequest handling below only runs once it returns.
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to change this login.");

        // On 400, the body is read as an ApiResponse and its Message becomes the exception text,
        // so the server's validation reason reaches the caller. A null body or missing Message
        // uses the fixed text instead, while a body that is not valid JSON makes ReadFromJsonAsync
        // throw.
        if (response.StatusCode == HttpStatusCode.BadRequest)
            throw new InvalidOperationException((await response.Content.ReadFromJsonAsync<ApiResponse>(_jsonOptions))?.Message ?? "Could not save login details.");

        // Any other status maps to a bool: true for 2xx, and false for the rest, such as 404 or
        // 500.
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Generate a temporary password for a staff member.
    /// </summary>
    public async Task<Raldalio.Application.DTOs.Access.ResetPasswordResultDto?> ResetAccessPasswordAsync(int userId)
    {
        // POST with no body; the temporary password comes back in the response and is read only on
        // success.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/access/users/{userId}/reset-password");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to reset this password.");
        // A non-2xx status that gets past the refusal check returns null without reading the body.
        return response.IsSuccessStatusCode
            ? await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Access.ResetPasswordResultDto>(response, "Failed to reset password")
            : null;
    }

    /// <summary>Send a password reset code over the chosen channel.</summary>
    public async Task<Raldalio.Application.DTOs.Auth.SendResetCodeResultDto?> SendAccessResetCodeAsync(
        int userId, Raldalio.Application.DTOs.Auth.PasswordResetChannel channel)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/access/users/{userId}/send-reset-code");
        // The channel travels in a SendResetCodeRequest body, serialized with the client's JSON
        // options.
        request.Content = JsonContent.Create(new Raldalio.Application.DTOs.Auth.SendResetCodeRequest { Channel = channel }, options: _jsonOptions);

        HttpResponseMessage response = await _httpClient.SendAsync(request);
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to reset this password.");

        // ?? binds tighter than ?:, so this reads cond ? (unwrapped ?? fallback) : fallback. A 2xx
        // with a null payload and any non-2xx status both give the same failed result with a retry
        // message, so neither branch yields null.
        return response.IsSuccessStatusCode
            ? await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Auth.SendResetCodeResultDto>(response, "Failed to send the code")
              ?? new Raldalio.Application.DTOs.Auth.SendResetCodeResultDto(false, "Raldalio could not send the code. Try again in a moment.")
            : new Raldalio.Application.DTOs.Auth.SendResetCodeResultDto(false, "Raldalio could not send the code. Try again in a moment.");
    }

    /// <summary>
    /// Read the invitation state for a staff member; null when the request fails.
    /// </summary>
    public async Task<Raldalio.Application.DTOs.Access.InvitationStateDto?> GetAccessInvitationAsync(int userId)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/access/users/{userId}/invitation");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        // Null from this method means the status was not 2xx after the refusal check; the body is
        // read only on success.
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to see logins.");
        return response.IsSuccessStatusCode
            ? await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Access.InvitationStateDto>(response, "Failed to read the invitation")
            : null;
    }

    /// <summary>
    /// Send a staff member an invitation to their first login over the given channel.
    /// </summary>
    public async Task<Raldalio.Application.DTOs.Access.SendInvitationResultDto?> SendAccessInvitationAsync(int userId, string channel)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/access/users/{userId}/invitation");
        // The channel is sent as a plain string inside SendInvitationRequest, and nothing on this
        // side checks which values are accepted.
        request.Content = JsonContent.Create(
            new Raldalio.Application.DTOs.Access.SendInvitationRequest(channel), options: _jsonOptions);

        HttpResponseMessage response = await _httpClient.SendAsync(request);
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to send invitations.");

        // Same fallback shape as the reset-code call: a null payload or a failed status both give
        // a failed result carrying the retry message and a null third value.
        return response.IsSuccessStatusCode
            ? await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Access.SendInvitationResultDto>(response, "Failed to send the invitation")
              ?? new Raldalio.Application.DTOs.Access.SendInvitationResultDto(false, "Raldalio could not send the invitation. Try again in a moment.", null)
            : new Raldalio.Application.DTOs.Access.SendInvitationResultDto(false, "Raldalio could not send the invitation. Try again in a moment.", null);
    }

    /// <summary>Cancel a staff member's pending invitation.</summary>
    public async Task<bool> CancelAccessInvitationAsync(int userId)
    {
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/access/users/{userId}/invitation");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        await ThrowIfAccessRefusedAsync(response, "You do not have permission to cancel invitations.");
        // && short-circuits, so the body is unwrapped only after a 2xx status. The result is true
        // only when the status succeeds and the server's bool is true; for example, a 200 carrying
        // false returns false.
        return response.IsSuccessStatusCode && await UnwrapApiResponseAsync<bool>(response, "Failed to cancel the invitation");
    }

    /// <summary>The mobile-session index.</summary>
    public async Task<List<Raldalio.Application.DTOs.Access.AccessMobileSessionDto>> GetAccessMobileSessionsAsync()
    {
        // Like GetAccessUsersAsync, this runs no refusal check before unwrapping, so any failure
        // handling is left to UnwrapApiResponseAsync.
        HttpRequestMessage request = CreateAuthenticatedRequest(HttpMethod.Get, "api/access/sessions");
        HttpResponseMessage response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Access.AccessMobileSessionDto>>(response, "Failed to retrieve mobile sessions");
    }

    #endregion

}
